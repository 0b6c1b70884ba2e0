/*
 * Maps the upload reply; "data" holds the new feedback id, read from the lowercase key
 * "feedbackid".
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackUploadResponse : ResponseBase
    {
        [JsonProperty("data")]
        public FeedBackUpload Data { get; set; }

    }
    public class FeedBackUpload
    {
        [JsonProperty("feedbackid")]
        public string FeedBackId { get; set; }
    }
}
