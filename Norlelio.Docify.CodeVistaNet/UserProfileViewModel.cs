/*
 * Wraps one settable UserInfoModel so a view can bind to it.
 */
using Norlelio.Docify.Domain.Users.Model;

namespace Norlelio.Docify.CodeVistaNet
{
    public class UserProfileViewModel
    {
        public UserInfoModel UserProfile { get; set; }
    }
}
