/*
 * Body for sending a chat message: SendMessageRequest holds the model, user, conversation and
 * message ids and option flags, and nests a Content with the message text, page content, source
 * and file or node lists. The constructor gives every member a non-null default, so a request
 * serialized before the caller sets anything still writes empty strings and empty arrays rather
 * than nulls. ToJson writes the request with Converter.Settings.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Norlelio.Docify.Application.Data.Entity.SendMessage
{
    public class SendMessageRequest
    {
        /// <summary>
        /// Assigning a new Content object later drops these defaults, and any of its lists or
        /// strings left unset then serialize as null.
        /// </summary>
        public SendMessageRequest()
        {
            Content = new Content
            {
                FilePaths = new List<string>(),
                Files = new List<string>(),
                HumanMessage = string.Empty,
                NodeId = new List<string>(),
                PageContent = string.Empty,
                SemanticSearch = false,
                Source = string.Empty,

            };
            ModelType = string.Empty;
            UserId = string.Empty;
            IncludeHistory = false;
            IsSearchBefore = false;
            // This is the only flag that starts true; the other two start false.
            IsTrueLayerWithLLAMA = true;
            ConvId = string.Empty;
            MessageId = string.Empty;
        }

        [JsonProperty("content")]
        public Content Content { get; set; }

        [JsonProperty("modelType")]
        public string ModelType { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("includeHistory")]
        public bool IncludeHistory { get; set; }

        [JsonProperty("isSearchBefore")]
        public bool IsSearchBefore { get; set; }


        /// <summary>
        /// The key keeps the "LLAMA" capitals exactly; renaming the property alone does not change
        /// the JSON.
        /// </summary>
        [JsonProperty("isTrueLayerWithLLAMA")]
        public bool IsTrueLayerWithLLAMA { get; set; }

        [JsonProperty("convId")]
        public string ConvId { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }

    public class Content
    {
        /// <summary>
        /// These keys are snake_case while the outer request uses camelCase, so each needs its own
        /// JsonProperty.
        /// </summary>
        [JsonProperty("human_message")]
        public string HumanMessage { get; set; }

        [JsonProperty("semantic_search")]
        public bool SemanticSearch { get; set; }

        [JsonProperty("page_content")]
        public string PageContent { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("file_paths")]
        public List<string> FilePaths { get; set; }

        [JsonProperty("node_id")]
        public List<string> NodeId { get; set; }

        [JsonProperty("files")]
        public List<string> Files { get; set; }
    }
    public static class Serialize
    {
        public static string ToJson(this SendMessageRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
