/*
 * Builds an inline chat request whose constructor fills every field with empty strings, false
 * flags and IsInline set to true, so a fresh request serializes with no nulls. ToJson writes it
 * with shared Newtonsoft settings that ignore metadata properties, leave date strings unparsed and
 * handle ISO dates as UTC. None of these request fields is a DateTime, so the date converter does
 * not change this type's output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Globalization;

namespace Norlelio.Docify.Application.Data.Entity.InlineChat
{
    public class InlineChatRequest
    {
        public InlineChatRequest()
        {
            UserId = string.Empty;
            IncludeHistory = false;
            IsSearchBefore = false;
            MessageId = string.Empty;
            // Content is built here so callers can set HumanMessage and the other fields directly
            // without a null check.
            Content = new Content()
            {
                HumanMessage = string.Empty,
                SemanticSearch = false,
                PageContent = string.Empty,
                Source = string.Empty,
                IsInline = true
            };
        }

        [JsonProperty("content")]
        public Content Content { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("includeHistory")]
        public bool IncludeHistory { get; set; }

        [JsonProperty("isSearchBefore")]
        public bool IsSearchBefore { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }

    }
    public class Content
    {
        [JsonProperty("human_message")]
        public string HumanMessage { get; set; }

        [JsonProperty("semantic_search")]
        public bool SemanticSearch { get; set; }

        [JsonProperty("page_content")]
        public string PageContent { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        /// <summary>
        /// Set to true by the InlineChatRequest constructor; a Content built elsewhere starts at
        /// false.
        /// </summary>
        [JsonProperty("is_inline")]
        public bool IsInline { get; set; }
    }

    public static class Serialize
    {
        public static string ToJson(this InlineChatRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Static and readonly, so every ToJson call shares one settings instance.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }
}
