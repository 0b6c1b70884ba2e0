/*
 * Maps the completion reply, whose "data" object holds the returned text, a stop reason and a rule
 * id, all as strings.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.Completions
{
    public class CompletionResponse : ResponseBase
    {
        [JsonProperty("data")]
        public CompletionData Data { get; set; }
    }

    public class CompletionData
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("stop_reason")] 
        public string StopReason { get; set; }

        [JsonProperty("rule_id")] public string RuleId { get; set; }
    }
}
