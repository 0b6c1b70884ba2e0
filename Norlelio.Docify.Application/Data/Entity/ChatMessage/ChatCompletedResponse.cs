/*
 * Binds a finished chat reply's "_id" and "payload" fields; these attributes take effect only
 * under System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace Norlelio.Docify.Application.Data.Entity.ChatMessage
{
    public class ChatCompletedResponse
    {
        [JsonPropertyName("_id")]
        public string Id { get; set; }

        [JsonPropertyName("payload")]
        public Payload Payload { get; set; }
    }
}
