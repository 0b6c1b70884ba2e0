using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.NewConversation.Model;

namespace Norlelio.Docify.Domain.NewConversation.UseCase
{
    public interface INewConversationUseCase
    {
        Task<List<NewConversationModel>> GetMultiConversation();
        Task<List<NewConversationModel>> SearchMultiConversation(string conversation);
        Task<NewConversationModel> InitNewConversation();
        Task<ConversationResult> RenameConversation(string conversationId, string nameConversation);
        Task<ConversationResult> DeleteConversation(string conversationId);
    }

    /// <summary>
    /// Outcome of a rename or delete, with the conversation as the service returned it.
    /// </summary>
    public class ConversationResult
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public NewConversationModel Conversation { get; set; }
    }

    /// <summary>
    /// A rename or delete asked for by a history row.
    /// </summary>
    public class HistoryConversationRequestModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
