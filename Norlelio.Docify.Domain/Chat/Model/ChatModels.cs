/*
 * Data shapes for chat: pages of messages, the conversation last open for a profile, suggested
 * questions and a completed reply. Alongside them, IChatUserCase declares the operations that read
 * history and suggestions and get, change or save the current conversation id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Chat.Model;

namespace Norlelio.Docify.Domain.Chat.Model
{
    /// <summary>
    /// One page of a conversation's messages.
    /// </summary>
    public class ChatHistoryModel
    {
        /// <summary>
        /// Starts as an empty list, so a page with no messages can be iterated without a null
        /// check.
        /// </summary>
        public List<ChatHistoryItem> Data { get; set; } = new List<ChatHistoryItem>();
    }

    public class ChatHistoryItem
    {
        public string Id { get; set; }
        public string ConvId { get; set; }
        public string Role { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public DateTimeOffset CreatedAt { get; set; }
        /// <summary>
        /// Left untyped, so citations of any shape deserialize here and consumers must cast them.
        /// </summary>
        public List<object> Citations { get; set; }
    }

    /// <summary>
    /// The conversation last open for a profile.
    /// </summary>
    public class ChatHistoryInfoModel
    {
        public string ProfileId { get; set; }
        /// <summary>
        /// Pairs with ProfileId to record which conversation to reopen when that profile is used.
        /// </summary>
        public string ConverId { get; set; }
    }

    public class ChatSuggestQuestionModel
    {
        public List<string> ListQuestion { get; set; }
    }

    public class ChatCompletedMessageModel
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// Values of ChatHistoryItem.Type and the names given to message blocks.
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// These string constants are compared with ChatHistoryItem.Type, so they must match the
        /// stored values exactly.
        /// </summary>
        public const string HumanMessage = "HumanMessage";
        public const string Citation = "Citation";
    }
}

namespace Norlelio.Docify.Domain.Chat.Repository
{
    public interface IChatUserCase
    {
        Task<ChatHistoryModel> GetChatHistory(double createdAt, string convId);
        Task<ChatHistoryModel> InitHistory();
        Task<ChatSuggestQuestionModel> GetChatSuggestQuestion(string question);
        Task<string> GetMessageIdAsync(string convId);
        Task<string> GetConversationIdAsync();
        Task<bool> ChangeConversationIdAsync(string converId);
        Task<bool> SaveConversationIdAsync();
    }
}
