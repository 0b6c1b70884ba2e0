/*
 * Carries one feedback entry as six strings: the feedback type, the user and AI messages, the
 * feedback text, an error and a feedback id.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackRequest
    {
        /// <summary>
        /// Leaves every field null until it is set.
        /// </summary>
        public FeedBackRequest()
        {
        }
        /// <summary>
        /// All six parameters are strings, so passing them in the wrong order still compiles and
        /// sends the values under the wrong JSON keys.
        /// </summary>
        public FeedBackRequest(string feedBackType, string userMsg, string aiMsg, string messageFeedBack, string error, string feedbackId)
        {
            FeedbackType = feedBackType;
            UserMsg = userMsg;
            AiMsg = aiMsg;
            MessageFeedback = messageFeedBack;
            Error = error;
            FeedBackId = feedbackId;
        }

        [JsonProperty("feedbackType")]
        public string FeedbackType { get; set; }

        [JsonProperty("userMsg")] 
        public string UserMsg { get; set; }

        [JsonProperty("aiMsg")] 
        public string AiMsg { get; set; }

        [JsonProperty("messageFeedback")] 
        public string MessageFeedback { get; set; }

        [JsonProperty("error")] 
        public string Error { get; set; }
        
        [JsonProperty("feedbackId")]
        public string FeedBackId { get; set; }
    }
}
