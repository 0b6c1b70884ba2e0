/*
 * Fills the history panel's list from INewConversationUseCase, either all conversations or a
 * search, and hooks each row's rename and delete events. Deleting takes two steps. A row's request
 * stores the conversation's id and name and shows the confirmation panel. The Delete command then
 * hides the panel, asks the service to delete that id and drops the row only on success.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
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
        /// <summary>
        /// Holds the id between a row's delete request and the Delete button. A later request
        /// overwrites it, so only the most recent one is acted on.
        /// </summary>
        private string _deleteConversationId;
        private string _deleteConversationName;
        private Visibility _deleteConversationVisibility = Visibility.Collapsed;

        public ObservableCollection<NewConversationModel> Conversations { get; } = new ObservableCollection<NewConversationModel>();

        /// <summary>
        /// Set by HistoryConversationWindow to show its search box hint again.
        /// </summary>
        public Action AddPlaceholderAction { get; set; }

        /// <summary>
        /// The conversation a row asked to delete, shown until the panel's Delete or Cancel button.
        /// </summary>
        public string DeleteConversationName
        {
            get => _deleteConversationName;
            set => SetProperty(ref _deleteConversationName, value);
        }

        public Visibility DeleteConversationVisibility
        {
            get => _deleteConversationVisibility;
            set => SetProperty(ref _deleteConversationVisibility, value);
        }

        public HistoryConversationViewModel()
        {
            _newConversationService = ServiceLocator.Resolve<INewConversationUseCase>();
        }

        /// <summary>
        /// The search hint is restored first. The load is not awaited, so the list fills in after
        /// the command has returned.
        /// </summary>
        public ICommand ActionLoadHistoryConversation => new DelegateCommand(() =>
        {
            AddPlaceholderAction?.Invoke();
            LoadHistoryConversationAsync();
        });

        public ICommand ActionDeleteConversation => new DelegateCommand(() => DeleteConversationAsync());

        /// <summary>
        /// Cancel only hides the panel. The stored id and name stay until the next delete request
        /// replaces them.
        /// </summary>
        public ICommand ActionCancelDeleteConversation => new DelegateCommand(() => DeleteConversationVisibility = Visibility.Collapsed);

        /// <summary>
        /// Replaces the list with the user's conversations, or with those matching searchText when
        /// it is not empty. Each row's rename and delete requests are handled here.
        /// </summary>
        public async Task LoadHistoryConversationAsync(string searchText = null)
        {
            var conversations = string.IsNullOrEmpty(searchText)
                ? await _newConversationService.GetMultiConversation()
                : await _newConversationService.SearchMultiConversation(searchText);
            // Clearing first makes a search replace the list rather than append to it.
            Conversations.Clear();
            foreach (var conversation in conversations)
            {
                conversation.SetOriginalState();
                // A rename goes straight to the service. The list is not reloaded, so the row
                // keeps whatever name it already shows.
                conversation.RenameRequested += request => _newConversationService.RenameConversation(request.Id, request.Name);
                conversation.DeleteRequested += RequestDeleteConversation;
                Conversations.Add(conversation);
            }
        }

        private void RequestDeleteConversation(string conversationId, string conversationName)
        {
            _deleteConversationId = conversationId;
            DeleteConversationName = conversationName;
            DeleteConversationVisibility = Visibility.Visible;
        }

        private async Task DeleteConversationAsync()
        {
            // The panel is hidden before the call, whatever its outcome. On failure the row simply
            // stays in the list.
            DeleteConversationVisibility = Visibility.Collapsed;
            ConversationResult result = await _newConversationService.DeleteConversation(_deleteConversationId);
            if (result.IsSuccess)
            {
                // If no row has the id, FirstOrDefault yields null and Remove returns false,
                // leaving the list unchanged.
                Conversations.Remove(Conversations.FirstOrDefault(p => p.Id == _deleteConversationId));
            }
        }
    }
}
