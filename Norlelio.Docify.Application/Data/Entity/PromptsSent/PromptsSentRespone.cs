/*
 * Response adding one top-level "total" integer to ResponseBase; a missing key reads as zero.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.PromptsSent
{
    public class PromptsSentRespone : ResponseBase
    {
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
