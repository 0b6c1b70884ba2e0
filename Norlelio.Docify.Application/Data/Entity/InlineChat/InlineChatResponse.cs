/*
 * Maps an inline chat reply using System.Text.Json attributes, so these JSON names apply only when
 * that serializer reads it; Content here is plain text, not an object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norlelio.Docify.Application.Data.Entity.InlineChat
{
    public class InlineChatResponse
    {
        [JsonPropertyName("userId")]
        public string UserId { get; set; }

        [JsonPropertyName("messageId")]
        public string MessageId { get; set; }

        [JsonPropertyName("offset")]
        public long Offset { get; set; }

        [JsonPropertyName("content")]
        public string Content { get; set; }

    }
}
