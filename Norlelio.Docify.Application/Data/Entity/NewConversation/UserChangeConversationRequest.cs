/*
 * Body for changing conversations, holding the selected and current conversation ids plus the user
 * id, written by a ToJson extension through the shared Converter.Settings.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation
{
    public class UserChangeConversationRequest
    {
        [JsonProperty("selectedConvId")]
        public string SelectedConvId { get; set; }

        [JsonProperty("convId")]
        public string ConvId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }
    }

    public static class Serialize
    {
        public static string ToJson(this UserChangeConversationRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Ignore stops reading of $id, $ref and $type metadata, None keeps date-like strings as
        /// strings, and the ISO converter treats DateTime text without an offset as UTC.
        /// </summary>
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
