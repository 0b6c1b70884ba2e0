/*
 * Shapes for sending feedback and uploading an attachment. The feedback request can carry an image
 * as a FileInfo, and the upload request names a file by its name and full path. The upload reply
 * returns a FeedBackId, the same property the feedback request carries, while the feedback reply
 * gives only the feedback quota.
 */
using System.IO;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.FeedBack.Model;

namespace Norlelio.Docify.Domain.FeedBack.Model
{
    public class FeedBackRequestModel
    {
        public string FeedbackType { get; set; }
        public string UserMsg { get; set; }
        public string AiMsg { get; set; }
        public string MessageFeedback { get; set; }
        public string Error { get; set; }
        public string FeedBackId { get; set; }
        /// <summary>
        /// A FileInfo is a handle to a path on disk, so the image's bytes are not held in the
        /// model.
        /// </summary>
        public FileInfo ImageFile { get; set; }
    }

    public class FeedBackUploadRequestModel
    {
        public string FileName { get; set; }
        public string FullFilePath { get; set; }
    }

    public class FeedBackModel
    {
        public int QuotaFeedback { get; set; }
    }

    public class FeedBackUploadModel
    {
        public string FeedBackId { get; set; }
    }

    /// <summary>
    /// One entry of the feedback command list: the slash command and what it is for.
    /// </summary>
    public class FeedBackMockModel
    {
        public string Command { get; set; }
        public string Description { get; set; }
    }
}

namespace Norlelio.Docify.Domain.FeedBack.UseCase
{
    public interface IFeedBackUseCase
    {
        Task<FeedBackModel> FeedBack(FeedBackRequestModel request);
        Task<FeedBackUploadModel> FeedBackUploadFile(FeedBackUploadRequestModel request);
    }
}
