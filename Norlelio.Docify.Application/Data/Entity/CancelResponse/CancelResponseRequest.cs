/*
 * Request body for cancelling a streamed answer, with a ToJson extension that serializes it
 * through Newtonsoft using Converter.Settings.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CancelResponse
{
    /// <summary>
    /// Asks the server to stop streaming the answer to messageId.
    /// </summary>
    public class CancelResponseRequest
    {
        /// <summary>
        /// Both ids are stored as given, with no null check.
        /// </summary>
        public CancelResponseRequest(string userId, string messageId)
        {
            UserId = userId;
            MessageId = messageId;
        }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }

    public static class Serialize
    {
        /// <summary>
        /// As an extension method it is called as request.ToJson().
        /// </summary>
        public static string ToJson(this CancelResponseRequest self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }
}
