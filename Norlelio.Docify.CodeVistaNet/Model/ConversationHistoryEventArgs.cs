/*
 * Carries one conversation-history action to event subscribers: the conversation id, its creation
 * time, the selected conversation id and which of the four ConversationHistoryType actions
 * occurred, all fixed at construction.
 */
using System;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    public class ConversationHistoryEventArgs : EventArgs
    {
        public string conversationId { get; }
        public string selectedConvId { get;  }
        public double createdAt { get; }
        public ConversationHistoryType EventType { get; }

        /// <summary>
        /// selectedConvId comes last here although it is declared second.
        /// </summary>
        public ConversationHistoryEventArgs(string conversationId, double createdAt, ConversationHistoryType eventType,string selectedConvId)
        {
            this.conversationId = conversationId;
            this.createdAt = createdAt;
            EventType = eventType;
            this.selectedConvId = selectedConvId;
        }

        public enum ConversationHistoryType
        {
            LoadHistoryConversation,
            CloseHistoryConversation,
            NewConversation,
            DeleteConversationActive
        }
    }
}
