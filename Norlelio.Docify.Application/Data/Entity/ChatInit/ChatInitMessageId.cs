/*
 * Request, header and response for getting the next message id of a conversation. The body holds
 * convId, the header holds the profile id and a bearer token, and the response returns the id
 * under data.messageId.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ChatInit
{
    /// <summary>
    /// Asks for the id of the next message in a conversation.
    /// </summary>
    public class ChatInitMessageIdRequest
    {
        public ChatInitMessageIdRequest(string convId)
        {
            ConvId = convId;
        }

        [JsonProperty("convId")]
        public string ConvId { get; set; }
    }

    public class ChatInitMessageIdHeader : HeaderBase
    {
        /// <summary>
        /// Builds the same two headers as the chat history and completion headers, with the token
        /// captured once, at construction.
        /// </summary>
        public ChatInitMessageIdHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }
    }

    public class ChatInitMessageIdResponse : ResponseBase
    {
        [JsonProperty("data")]
        public ChatInitMessageIdData Data { get; set; }
    }

    public class ChatInitMessageIdData
    {
        [JsonProperty("messageId")]
        public string MessageId { get; set; }
    }
}
