/*
 * Body carrying one question under the "human_message" key, the same key SendMessage's Content
 * uses.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.SuggestQuestion
{
    public class SuggestQuestionRequest
    {
        public SuggestQuestionRequest(string question)
        {
            Question = question;
        }

        [JsonProperty("human_message")]
        public string Question { get; set; }
    }
}
