/*
 * Declares an empty class and a view model wrapping one UserInfoModel.
 */
namespace Norlelio.Docify.Application.Data.ViewModel
{
    public class Class1
    {
        public Class1() { }
    }

    public class UserProfileViewModel
    {
        public Domain.Users.Model.UserInfoModel UserProfile { get; set; }
    }
}
