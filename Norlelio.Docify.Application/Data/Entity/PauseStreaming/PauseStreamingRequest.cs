/*
 * Body that names one message by id, set through its constructor and written by a ToJson extension
 * using this namespace's own Converter.Settings, which match those of the other request
 * namespaces.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Norlelio.Docify.Application.Data.Entity.PauseStreaming
{
    public class PauseStreamingRequest
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }

        /// <summary>
        /// With no parameterless constructor, Newtonsoft reading this type passes the "messageId"
        /// value into this constructor by parameter name.
        /// </summary>
        public PauseStreamingRequest(string messageId)
        {
            MessageId = messageId;
        }
    }

    public static class Serialize
    {
        public static string ToJson(this PauseStreamingRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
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
