/*
 * Request, header and response shapes for reading a conversation's messages page by page. The
 * request names the conversation, the page size and a createdAt cursor. The header carries the
 * profile id and a bearer token taken from the credentials, and the response nests the message
 * list under data.data.
 */
using System;
using System.Collections.Generic;
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ChatHistory
{
    /// <summary>
    /// One page of a conversation: createdAt 0 asks for the newest messages, any other value (ms
    /// since the epoch) for those older than it.
    /// </summary>
    public class ChatHistoryRequest
    {
        /// <summary>
        /// Returned messages carry a DateTimeOffset, while this cursor is a double of ms since the
        /// epoch, so a message's time has to be converted before it can serve as the next cursor.
        /// </summary>
        public ChatHistoryRequest(double createdAt, int size, string convId)
        {
            CreatedAt = createdAt;
            Size = size;
            ConvId = convId;
        }

        [JsonProperty("createdAt")]
        public double CreatedAt { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("convId")]
        public string ConvId { get; set; }
    }

    public class ChatHistoryHeader : HeaderBase
    {
        /// <summary>
        /// The token is copied into the header text at construction, so a header built before a
        /// token refresh keeps the old token. Null credentials throw a NullReferenceException here.
        /// </summary>
        public ChatHistoryHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }
    }

    public class ChatHistoryResponse : ResponseBase
    {
        [JsonProperty("data")]
        public ChatHistoryData Data { get; set; }
    }

    public class ChatHistoryData
    {
        [JsonProperty("data")]
        public List<ChatHistoryMessage> Data { get; set; }
    }

    public class ChatHistoryMessage
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("convId")]
        public string ConvId { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("createdAt")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("citations")]
        public List<object> Citations { get; set; }
    }

    /// <summary>
    /// Builds the same two headers, in the same way, as ChatHistoryHeader.
    /// </summary>
    public class CompletionHeader : HeaderBase
    {
        public CompletionHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }
    }
}
