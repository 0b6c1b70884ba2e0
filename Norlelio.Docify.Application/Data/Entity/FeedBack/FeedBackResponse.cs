/*
 * Maps the feedback reply; "data" holds the remaining feedback quota as an int.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackResponse : ResponseBase
    {
        [JsonProperty("data")]
        public FeedBack Data { get; set; }

    }
    public class FeedBack
    {
        [JsonProperty("quotaFeedback")]
        public int QuotaFeedback { get; set; }
    }
}
