/*
 * Maps the cross-check reply as nested types under the response: a data object with citations, a
 * search flag, a message and a quota. Each citation holds timestamps and a list of search results,
 * and each result has a title, link, display link and snippet.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.CrossCheck
{
    public class CrossCheckResponse : ResponseBase
    {
        [JsonProperty("data")]
        public CrossCheckData Data { get; set; }

        public class CrossCheckData
        {
            [JsonProperty("citations")] 
            public List<Citation> Citations { get; set; }

            [JsonProperty("can_search")]
            public bool CanSearch { get; set; }

            [JsonProperty("message")] 
            public string Message { get; set; }

            /// <summary>
            /// Bound as a non-nullable int, so a missing "quota" leaves it at 0.
            /// </summary>
            [JsonProperty("quota")] public int Quota { get; set; }
        }
        public class Citation
        {
            [JsonProperty("message_id")]
            public string MessageId { get; set; }

            [JsonProperty("summary")]
            public string Summary { get; set; }

            /// <summary>
            /// The JSON key "_id" binds to Id here and in CrossCheckResult.
            /// </summary>
            [JsonProperty("_id")] 
            public string Id { get; set; }

            /// <summary>
            /// Non-nullable DateTime, so if "createdAt" or "updatedAt" is absent the value stays
            /// default(DateTime).
            /// </summary>
            [JsonProperty("createdAt")]
            public DateTime CreatedAt { get; set; }

            [JsonProperty("updatedAt")]
            public DateTime UpdatedAt { get; set; }

            /// <summary>
            /// Null when the JSON has no "results" array, so check it before looping.
            /// </summary>
            [JsonProperty("results")]
            public List<CrossCheckResult> Results { get; set; }
        }

        public class CrossCheckResult
        {
            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("link")]
            public string Link { get; set; }

            [JsonProperty("displayLink")]
            public string DisplayLink { get; set; }

            [JsonProperty("snippet")]
            public string Snippet { get; set; }

            [JsonProperty("_id")] 
            public string Id { get; set; }
        }
       
    }
}
