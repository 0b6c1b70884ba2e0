using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.VisualStudio.PlatformUI;
using Norlelio.Docify.Domain.NewConversation.Model;
using Norlelio.Docify.Domain.NewConversation.UseCase;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// The conversation list of the history panel.
    /// </summary>
    public class HistoryConversationViewModel : ObservableObject
    {
        private readonly INewConversationUseCase _newConversationService;

        public ObservableCollection<NewConversationModel> Conversations { get; } = new ObservableCollection<NewConversationModel>();

        /// <summary>
        /// Set by HistoryConversationWindow to show its search box hint again.
        /// </summary>
        public Action AddPlaceholderAction { get; set; }

        public HistoryConversationViewModel()
        {
            _newConversationService = ServiceLocator.Resolve<INewConversationUseCase>();
        }

        public ICommand ActionLoadHistoryConversation => new DelegateCommand(() => LoadHistoryConversationAsync());

        /// <summary>
        /// Replaces the list with the user's conversations.
        /// </summary>
        private async Task LoadHistoryConversationAsync()
        {
            var conversations = await _newConversationService.GetMultiConversation();
            Conversations.Clear();
            foreach (var conversation in conversations)
            {
                Conversations.Add(conversation);
            }
        }
    }
}
