/*
 * Shapes of streamed chat pieces and of an error message, named with System.Text.Json attributes
 * rather than the Newtonsoft ones the other entities use.
 */
using System.Text.Json.Serialization;

namespace Norlelio.Docify.Application.Data.Entity.ChatMessage
{
    public class Payload
    {
        [JsonPropertyName("content")]
        public string Content { get; set; }
    }

    /// <summary>
    /// One streamed piece of an answer.
    /// </summary>
    public class ChatMessageResponse
    {
        [JsonPropertyName("content")]
        public string Content { get; set; }
    }

    public class ChatErorrMessageResponse
    {
        [JsonPropertyName("error")]
        public string Error { get; set; }
    }
}
