/*
 * Has no members, so an instance carries no data of its own.
 */
namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackUploadRequest
    {
        public FeedBackUploadRequest()
        {
        }
    }
}
