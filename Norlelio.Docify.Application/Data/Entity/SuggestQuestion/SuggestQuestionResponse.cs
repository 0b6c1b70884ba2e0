/*
 * Response whose "data" holds a "list_question" string list; a missing list stays null, not empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.SuggestQuestion
{
    public class SuggestQuestionResponse : ResponseBase
    {
        [JsonProperty("data")]
        public SuggestQuestionData Data { get; set; }
    }

    public class SuggestQuestionData
    {
        [JsonProperty("list_question")]
        public List<string> ListQuestion { get; set; }
    }
}
