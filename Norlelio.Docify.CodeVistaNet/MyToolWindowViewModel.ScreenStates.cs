/*
 * Drives which panel of the tool window is showing by setting Visibility and IsEnabled properties
 * that raise change notifications, and adds the "@" code-context search, tracking of marked labels
 * in a message, and a file watcher that re-checks login state. The SetActive* methods act as a
 * screen switcher: each full-screen true branch first hides the competing screens through their
 * false branches, then assigns its own values last, so its values win over anything those hide
 * calls changed. Every false branch, and SetActiveProfile, only assigns properties and calls no
 * other SetActive* method, so the mutual calls cannot recurse. SearchCodeContext and OnChanged
 * both debounce by cancelling a stored CancellationTokenSource before waiting, so a call still in
 * its wait is dropped when a newer one arrives. Whether the plain or SSO login and profile panels
 * are used is decided on every call by comparing the configured socket endpoint with one fixed
 * address.
 */
using Microsoft.VisualStudio.PlatformUI;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using EnvDTE;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows;
using Newtonsoft.Json;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using TextSelection = EnvDTE.TextSelection;
using Expression = System.Linq.Expressions.Expression;
using Microsoft.VisualStudio.Text;
using Color = System.Windows.Media.Color;
using Task = System.Threading.Tasks.Task;
using Thread = System.Threading.Thread;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using static Microsoft.VisualStudio.Threading.AsyncReaderWriterLock;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.CodeContext.Model;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Shell;
using Norlelio.Docify.Application.Configuration;
using Microsoft.VisualStudio.Imaging;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Shown instead of the plain login panel when the configured socket endpoint differs from
        /// the fixed address; SetActiveLoginScreen sets and clears it. Like the other properties
        /// here, the setter raises PropertyChanged only when the value really changes, so the many
        /// repeated hide calls from the screen switcher do not flood the bindings.
        /// </summary>
        public Visibility StkLoginSSOVisibility
        {
            get { return stkLoginSSOVisibility; }
            set
            {
                if (stkLoginSSOVisibility != value)
                {
                    stkLoginSSOVisibility = value;
                    OnPropertyChanged(nameof(StkLoginSSOVisibility));
                }
            }
        }

        public Visibility AutoSyncVisibility
        {
            get { return autoSyncVisibility; }
            set
            {
                if (autoSyncVisibility != value)
                {
                    autoSyncVisibility = value;
                    OnPropertyChanged(nameof(AutoSyncVisibility));
                }
            }
        }

        /// <summary>
        /// Made Visible only by SetActiveChatScreen(true). Its false branch collapses it, and most
        /// other full screens call that false branch when they take over.
        /// </summary>
        public Visibility StkChatVisibility
        {
            get { return stkChatVisibility; }
            set
            {
                if (stkChatVisibility != value)
                {
                    stkChatVisibility = value;
                    OnPropertyChanged(nameof(StkChatVisibility));
                }
            }
        }

        /// <summary>
        /// The message input area. The chat and new-chat screens show it,
        /// SetActiveChatScreen(false) and SetActiveWorkspaceStatus(true) collapse it, and
        /// SetActiveWorkspaceStatus(false) shows it again.
        /// </summary>
        public Visibility StkSendMessageVisibility
        {
            get { return stkSendMessageVisibility; }
            set
            {
                if (stkSendMessageVisibility != value)
                {
                    stkSendMessageVisibility = value;
                    OnPropertyChanged(nameof(StkSendMessageVisibility));
                }
            }
        }

        public bool IsOpenPopupProfile
        {
            get => isOpenPopupProfile;
            set
            {
                if (isOpenPopupProfile != value)
                {
                    isOpenPopupProfile = value;
                    OnPropertyChanged(nameof(IsOpenPopupProfile));
                }
            }
        }

        /// <summary>
        /// SyncStateToAnyInstance reads this as the window's last known login state and compares it
        /// with the login service's current answer.
        /// </summary>
        public bool IsLogined
        {
            get => isLogined;
            set
            {
                if (isLogined != value)
                {
                    isLogined = value;
                    OnPropertyChanged(nameof(IsLogined));
                }
            }
        }

        public Visibility IsShowProcessing
        {
            get => isShowProcessing;
            set
            {
                if (isShowProcessing != value)
                {
                    isShowProcessing = value;
                    OnPropertyChanged(nameof(IsShowProcessing));
                }
            }
        }
        /// <summary>
        /// Private auto-property used as storage for LoadingScreenVisibility. Until something
        /// assigns it, it holds default(Visibility), which is Visible.
        /// </summary>
        private Visibility loadingScreenVisibility { get; set; }

        public Visibility LoadingScreenVisibility
        {
            get { return loadingScreenVisibility; }
            set
            {
                if (loadingScreenVisibility != value)
                {
                    loadingScreenVisibility = value;
                    OnPropertyChanged(nameof(LoadingScreenVisibility));
                }
            }
        }


        /// <summary>
        /// Shown by SetActiveNewChatScreen(true) and collapsed by its false branch.
        /// SetActiveConfirmNewConversation reads it to decide whether IsEnabledStkStartNewChat
        /// should follow the dialog.
        /// </summary>
        public Visibility PromptSuggestionTheFist
        {
            get { return promptSuggestionTheFist; }
            set
            {
                if (promptSuggestionTheFist != value)
                {
                    promptSuggestionTheFist = value;
                    OnPropertyChanged(nameof(PromptSuggestionTheFist));
                }
            }
        }
        /// <summary>
        /// Panel switched by SetActiveCodeContextScreen. Many other screens collapse it through
        /// that method's false branch.
        /// </summary>
        public Visibility CodeContextVisibility
        {
            get { return codeContextVisibility; }
            set
            {
                if (codeContextVisibility != value)
                {
                    codeContextVisibility = value;
                    OnPropertyChanged(nameof(CodeContextVisibility));
                }
            }
        }

        /// <summary>
        /// The dropdown of "@" suggestions. SearchCodeContext toggles it through
        /// SetActiveListCurrentFile, and opening the code-context screen hides it.
        /// </summary>
        public Visibility SuggestCurrentFile
        {
            get { return suggestCurrentFile; }
            set
            {
                if (suggestCurrentFile != value)
                {
                    suggestCurrentFile = value;
                    OnPropertyChanged(nameof(SuggestCurrentFile));
                }
            }
        }

        public Visibility UploadImageVisibility
        {
            get { return uploadImageVisibility; }
            set
            {
                if (uploadImageVisibility != value)
                {
                    uploadImageVisibility = value;
                    OnPropertyChanged(nameof(UploadImageVisibility));
                }
            }
        }

        public Visibility FeedBackVisibility
        {
            get { return feedBackVisibility; }
            set
            {
                if (feedBackVisibility != value)
                {
                    feedBackVisibility = value;
                    OnPropertyChanged(nameof(FeedBackVisibility));
                }
            }
        }

        /// <summary>
        /// Disabled while the confirm-new-conversation dialog or the feedback panel is open, and
        /// re-enabled when either closes.
        /// </summary>
        public bool ChatIsEnabled
        {
            get { return chatIsEnabled; }
            set
            {
                if (chatIsEnabled != value)
                {
                    chatIsEnabled = value;
                    OnPropertyChanged(nameof(ChatIsEnabled));
                }
            }
        }

        public bool SendMessageIsEnabled
        {
            get { return sendMessageIsEnabled; }
            set
            {
                if (sendMessageIsEnabled != value)
                {
                    sendMessageIsEnabled = value;
                    OnPropertyChanged(nameof(SendMessageIsEnabled));
                }
            }
        }


        /// <summary>
        /// Shared by many SetActive* methods, so the last writer in a call chain decides its value.
        /// SetIsEnableHistoryConversation, the workspace status, the code-context screen, the
        /// prompt library, the feedback panel and the confirm dialog lock it. Closing them or
        /// opening the chat screens unlocks it.
        /// </summary>
        public bool MuntipleActionIsEnabled
        {
            get { return muntipleActionIsEnabled; }
            set
            {
                if (muntipleActionIsEnabled != value)
                {
                    muntipleActionIsEnabled = value;
                    OnPropertyChanged(nameof(MuntipleActionIsEnabled));
                }
            }
        }
        /// <summary>
        /// Collapsed only by SetActiveLoginScreen(true) and by both branches of
        /// SetActiveForceUpdate; every other writer sets it Visible. Example:
        /// SetActiveUpdatingScreen(true) calls SetActiveForceUpdate(false) last among its hides and
        /// sets nothing after it, so the bar stays collapsed on the updating screen.
        /// </summary>
        public Visibility MuntipleActionVisibility
        {
            get { return muntipleActionVisibility; }
            set
            {
                if (muntipleActionVisibility != value)
                {
                    muntipleActionVisibility = value;
                    OnPropertyChanged(nameof(MuntipleActionVisibility));
                }
            }
        }
        public bool PromptLibraryIsEnabled
        {
            get { return promptLibraryIsEnabled; }
            set
            {
                if (promptLibraryIsEnabled != value)
                {
                    promptLibraryIsEnabled = value;
                    OnPropertyChanged(nameof(PromptLibraryIsEnabled));
                }
            }
        }

        /// <summary>
        /// Profile panel for the fixed endpoint; ActiveProfileSSOVisibility below is its
        /// counterpart for any other endpoint. Both are changed only through SetActiveProfile,
        /// which the chat screen calls with true.
        /// </summary>
        public Visibility ActiveProfileVisibility
        {
            get { return activeProfileVisibility; }
            set
            {
                if (activeProfileVisibility != value)
                {
                    activeProfileVisibility = value;
                    OnPropertyChanged(nameof(ActiveProfileVisibility));
                }
            }
        }

        public Visibility ActiveProfileSSOVisibility
        {
            get { return activeProfileSSOVisibility; }
            set
            {
                if (activeProfileSSOVisibility != value)
                {
                    activeProfileSSOVisibility = value;
                    OnPropertyChanged(nameof(ActiveProfileSSOVisibility));
                }
            }
        }
        /// <summary>
        /// Switched by SetActiveButtonRelatedQuestion.
        /// </summary>
        public Visibility ButtonSuggestionVisibility
        {
            get { return buttonSuggestionVisibility; }
            set
            {
                if (buttonSuggestionVisibility != value)
                {
                    buttonSuggestionVisibility = value;
                    OnPropertyChanged(nameof(ButtonSuggestionVisibility));
                }
            }
        }

        /// <summary>
        /// Private auto-property that stores ButtonSuggestionEnabled; it starts as false.
        /// </summary>
        private bool buttonSuggestionEnabled { get; set; }

        public bool ButtonSuggestionEnabled
        {
            get { return buttonSuggestionEnabled; }
            set
            {
                if (buttonSuggestionEnabled != value)
                {
                    buttonSuggestionEnabled = value;
                    OnPropertyChanged(nameof(ButtonSuggestionEnabled));
                }
            }
        }

        /// <summary>
        /// Login content area shared by both login variants; SetActiveLoginScreen shows or
        /// collapses it along with the variant-specific panel.
        /// </summary>
        public Visibility StkContentLoginVisibility
        {
            get { return stkContentLoginVisibility; }
            set
            {
                if (stkContentLoginVisibility != value)
                {
                    stkContentLoginVisibility = value;
                    OnPropertyChanged(nameof(StkContentLoginVisibility));
                }
            }
        }

        public Visibility FourceUpdateVisibility
        {
            get { return fourceUpdateVisibility; }
            set
            {
                if (fourceUpdateVisibility != value)
                {
                    fourceUpdateVisibility = value;
                    OnPropertyChanged(nameof(FourceUpdateVisibility));
                }
            }
        }

        /// <summary>
        /// Private auto-property that stores IsEnabledCodeContext; it starts as false.
        /// </summary>
        private bool isEnabledCodeContext { get; set; }
        public bool IsEnabledCodeContext
        {
            get { return isEnabledCodeContext; }
            set
            {
                if (isEnabledCodeContext != value)
                {
                    isEnabledCodeContext = value;
                    OnPropertyChanged(nameof(IsEnabledCodeContext));
                }
            }
        }
        public Visibility RelatedQuestionVisibility
        {
            get { return relatedQuestionVisibility; }
            set
            {
                if (relatedQuestionVisibility != value)
                {
                    relatedQuestionVisibility = value;
                    OnPropertyChanged(nameof(RelatedQuestionVisibility));
                }
            }
        }
        /// <summary>
        /// Set true by SetActiveChatScreen(true); no method in this file sets it false.
        /// </summary>
        public bool NewConversationIsEnabled
        {
            get { return newConversationIsEnabled; }
            set
            {
                if (newConversationIsEnabled != value)
                {
                    newConversationIsEnabled = value;
                    OnPropertyChanged(nameof(NewConversationIsEnabled));
                }
            }
        }

        public Visibility UpdatingScreenVisibility
        {
            get { return updatingScreenVisibility; }
            set
            {
                if (updatingScreenVisibility != value)
                {
                    updatingScreenVisibility = value;
                    OnPropertyChanged(nameof(UpdatingScreenVisibility));
                }
            }
        }
        public Visibility PromptLibraryVisibility
        {
            get { return promptLibraryVisibility; }
            set
            {
                if (promptLibraryVisibility != value)
                {
                    promptLibraryVisibility = value;
                    OnPropertyChanged(nameof(PromptLibraryVisibility));
                }
            }
        }

        public Visibility UpdateSuccessScreenVisibility
        {
            get { return updateSuccessScreenVisibility; }
            set
            {
                if (updateSuccessScreenVisibility != value)
                {
                    updateSuccessScreenVisibility = value;
                    OnPropertyChanged(nameof(UpdateSuccessScreenVisibility));
                }
            }
        }
        /// <summary>
        /// Written by SetActiveWorkspaceStatus and SetActiveErrorListCodeContext. Hiding the error
        /// list sets this Visible, so closing the error list brings the workspace status back.
        /// </summary>
        public Visibility WorkspaceStatusVisibility
        {
            get { return workspaceStatusVisibility; }
            set
            {
                if (workspaceStatusVisibility != value)
                {
                    workspaceStatusVisibility = value;
                    OnPropertyChanged(nameof(WorkspaceStatusVisibility));
                }
            }
        }

        /// <summary>
        /// Status strip shown on the chat, new-chat, feedback and confirm-dialog states. It is
        /// collapsed on the login, code-context, updating and error-list states.
        /// SetActiveLoginScreen(false) also collapses it, which is why the chat and new-chat
        /// screens assign Visible only after hiding the login screen.
        /// </summary>
        public Visibility ContextStatusVisibility
        {
            get { return contextStatusVisibility; }
            set
            {
                if (contextStatusVisibility != value)
                {
                    contextStatusVisibility = value;
                    OnPropertyChanged(nameof(ContextStatusVisibility));
                }
            }
        }
        public bool IsEnabledCloseWorkspace
        {
            get { return isEnabledCloseWorkspace; }
            set
            {
                if (isEnabledCloseWorkspace != value)
                {
                    isEnabledCloseWorkspace = value;
                    OnPropertyChanged(nameof(IsEnabledCloseWorkspace));
                }
            }
        }
        public bool IsEnabledWorkspaceStatus
        {
            get { return isEnabledWorkspaceStatus; }
            set
            {
                if (isEnabledWorkspaceStatus != value)
                {
                    isEnabledWorkspaceStatus = value;
                    OnPropertyChanged(nameof(IsEnabledWorkspaceStatus));
                }
            }
        }
        public Visibility ErrorListCodeContextVisibility
        {
            get { return errorListCodeContextVisibility; }
            set
            {
                if (errorListCodeContextVisibility != value)
                {
                    errorListCodeContextVisibility = value;
                    OnPropertyChanged(nameof(ErrorListCodeContextVisibility));
                }
            }
        }
        public Visibility ShowMessageErrorFile
        {
            get { return showMessageErrorFile; }
            set
            {
                if (showMessageErrorFile != value)
                {
                    showMessageErrorFile = value;
                    OnPropertyChanged(nameof(ShowMessageErrorFile));
                }
            }
        }

        public Visibility ConfirmNewConversationVisibility
        {
            get { return confirmNewConversationVisibility; }
            set
            {
                if (confirmNewConversationVisibility != value)
                {
                    confirmNewConversationVisibility = value;
                    OnPropertyChanged(nameof(ConfirmNewConversationVisibility));
                }
            }
        }
        public bool IsEnabledStkStartNewChat
        {
            get { return isEnabledStkStartNewChat; }
            set
            {
                if (isEnabledStkStartNewChat != value)
                {
                    isEnabledStkStartNewChat = value;
                    OnPropertyChanged(nameof(IsEnabledStkStartNewChat));
                }
            }
        }
        /// <summary>
        /// Opens or closes the confirmation overlay and locks the chat controls behind it. It hides
        /// no other screen, so the overlay sits on whatever is showing. The start-new-chat control
        /// follows the dialog only while the new-chat prompt suggestions are visible; on any other
        /// screen its enabled state is left as it was.
        /// </summary>
        public void SetActiveConfirmNewConversation(bool IsActive)
        {
            if (IsActive)
            {
                ConfirmNewConversationVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;
                SendMessageIsEnabled = false;
                ContextStatusVisibility = Visibility.Visible;
                ChatIsEnabled = false;
                IsEnabledWorkspaceStatus = false;
                if (PromptSuggestionTheFist == Visibility.Visible)
                {
                    IsEnabledStkStartNewChat = false;
                }

            }
            else
            {
                // Closing does not reset ContextStatusVisibility, so after the dialog has been
                // open it stays Visible.
                ConfirmNewConversationVisibility = Visibility.Collapsed;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = true;
                SendMessageIsEnabled = true;
                ChatIsEnabled = true;
                IsEnabledWorkspaceStatus = true;
                if (PromptSuggestionTheFist == Visibility.Visible)
                {
                    IsEnabledStkStartNewChat = true;
                }
            }
        }

        /// <summary>
        /// Public entry that opens or closes the feedback panel. Opening hides the code-context,
        /// loading, login and prompt-library screens and locks sending, chat and workspace status.
        /// </summary>
        public void SetActiveFeedBack(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveCodeContextScreen(false);
                SetActiveLoadingScreen(false);
                SetActiveLoginScreen(false);
                SetActivePromptLibrary(false);
                // The panel's own values are assigned after the hides on purpose.
                // SetActivePromptLibrary(false) just set MuntipleActionIsEnabled to true, and the
                // assignment below sets it back to false. Moving these lines above the hide calls
                // would leave the actions enabled behind the panel.
                FeedBackVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;
                SendMessageIsEnabled = false;
                ContextStatusVisibility = Visibility.Visible;
                ChatIsEnabled = false;
                IsEnabledWorkspaceStatus = false;

                return;
            }

            // SetActiveChatScreen(true) and SetActiveNewChatScreen(true) call this branch.
            // Entering a chat therefore always re-enables sending, chat input and workspace
            // status, even if feedback was never opened.
            FeedBackVisibility = Visibility.Collapsed;
            MuntipleActionVisibility = Visibility.Visible;
            MuntipleActionIsEnabled = true;
            SendMessageIsEnabled = true;
            ChatIsEnabled = true;
            IsEnabledWorkspaceStatus = true;
        }

        private void SetActiveListCurrentFile(bool IsActive)
        {
            if (IsActive)
            {
                SuggestCurrentFile = Visibility.Visible;
                return;
            }

            SuggestCurrentFile = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes the loading screen the only full screen. It clears the placeholder and hides eight
        /// other screens: code context, chat, login, new chat, updating, update success, force
        /// update and prompt library.
        /// </summary>
        private void SetActiveLoadingScreen(bool IsActive)
        {
            if (IsActive)
            {
                RemovePlaceHolder();
                SetActiveCodeContextScreen(false);
                SetActiveChatScreen(false);
                SetActiveLoginScreen(false);
                SetActiveNewChatScreen(false);
                SetActiveUpdatingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                SetActiveForceUpdate(false);
                SetActivePromptLibrary(false);
                // The setter already skips equal values; the check here only avoids the call.
                if (LoadingScreenVisibility != Visibility.Visible)
                    LoadingScreenVisibility = Visibility.Visible;
                return;
            }
            if (LoadingScreenVisibility != Visibility.Collapsed)
                LoadingScreenVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the update-in-progress screen after hiding the other full screens and the
        /// placeholder. The status strip is collapsed last because SetActiveLoginScreen(false) only
        /// collapses it and nothing in this chain shows it.
        /// </summary>
        private void SetActiveUpdatingScreen(bool IsActive)
        {
            if (IsActive)
            {
                RemovePlaceHolder();
                SetActiveCodeContextScreen(false);
                SetActiveChatScreen(false);
                SetActiveLoginScreen(false);
                SetActiveNewChatScreen(false);
                SetActiveLoadingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                SetActiveForceUpdate(false);
                UpdatingScreenVisibility = Visibility.Visible;
                ContextStatusVisibility = Visibility.Collapsed;
                return;
            }
            UpdatingScreenVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the update-finished screen after hiding the same set of screens as the updating
        /// screen, including the updating screen itself. The force-update hide leaves the action
        /// bar collapsed here too.
        /// </summary>
        private void SetActiveUpdateSuccessScreen(bool IsActive)
        {
            if (IsActive)
            {
                RemovePlaceHolder();
                SetActiveCodeContextScreen(false);
                SetActiveChatScreen(false);
                SetActiveLoginScreen(false);
                SetActiveNewChatScreen(false);
                SetActiveLoadingScreen(false);
                SetActiveUpdatingScreen(false);
                SetActiveForceUpdate(false);
                UpdateSuccessScreenVisibility = Visibility.Visible;
                return;
            }
            UpdateSuccessScreenVisibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Public entry for the code-context panel. It hides the loading, chat and login screens
        /// and the "@" list, and locks the action bar while the panel is open. The new-chat
        /// suggestions and the prompt library are not hidden by this method.
        /// </summary>
        public void SetActiveCodeContextScreen(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveLoadingScreen(false);
                SetActiveChatScreen(false);
                SetActiveLoginScreen(false);
                SetActiveListCurrentFile(false);
                RemovePlaceHolder();
                ContextStatusVisibility = Visibility.Collapsed;
                CodeContextVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;
                return;
            }
            CodeContextVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the conversation view. It hides every other full screen including feedback, shows
        /// the profile for the current login variant, and unlocks the action bar and
        /// new-conversation control.
        /// </summary>
        private void SetActiveChatScreen(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveLoadingScreen(false);
                SetActiveCodeContextScreen(false);
                SetActiveLoginScreen(false);
                SetActiveFeedBack(false);

                SetActiveNewChatScreen(false);
                SetActiveUpdatingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                SetActiveForceUpdate(false);
                SetActiveProfile(true);
                SetActivePromptLibrary(false);
                // These run after SetActivePromptLibrary(false) and SetActiveForceUpdate(false).
                // The force-update hide collapsed MuntipleActionVisibility, and the prompt-library
                // hide and these lines make the bar visible and enabled again.
                StkChatVisibility = Visibility.Visible;
                StkSendMessageVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = true;
                NewConversationIsEnabled = true;
                // Clears the IsNewConversation flag whenever the chat view opens.
                IsNewConversation = false;
                ContextStatusVisibility = Visibility.Visible;
                return;
            }
            StkChatVisibility = Visibility.Collapsed;
            StkSendMessageVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Shows or hides the login screen in one of two variants, picked by the configured socket
        /// endpoint. Opening collapses the action bar and status strip, so a user on the login
        /// screen cannot reach chat actions.
        /// </summary>
        private void SetActiveLoginScreen(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveLoadingScreen(false);
                SetActiveCodeContextScreen(false);
                SetActiveChatScreen(false);
                SetActiveNewChatScreen(false);
                SetActiveUpdatingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                SetActiveForceUpdate(false);
                SetActivePromptLibrary(false);
                RemovePlaceHolder();
                // Exact, case-sensitive string equality with one fixed address. Any other endpoint
                // value, null included, selects the SSO panels.
                if (_variableConfig.NonAI_Socket_EndPoint == "https://assistant-server.example")
                {
                    StkLoginVisibility = Visibility.Visible;
                    StkContentLoginVisibility = Visibility.Visible;
                    MuntipleActionVisibility = Visibility.Collapsed;
                    ContextStatusVisibility = Visibility.Collapsed;
                }
                else
                {
                    StkLoginSSOVisibility = Visibility.Visible;
                    StkContentLoginVisibility = Visibility.Visible;
                    MuntipleActionVisibility = Visibility.Collapsed;
                    ContextStatusVisibility = Visibility.Collapsed;
                }
                return;
            }
            // Hiding collapses only the panel of the variant that matches the current endpoint.
            // The other variant's panel keeps whatever value it had.
            if (_variableConfig.NonAI_Socket_EndPoint == "https://assistant-server.example")
            {
                StkLoginVisibility = Visibility.Collapsed;
                StkContentLoginVisibility = Visibility.Collapsed;
                ContextStatusVisibility = Visibility.Collapsed;
            }
            else
            {
                StkLoginSSOVisibility = Visibility.Collapsed;
                StkContentLoginVisibility = Visibility.Collapsed;
                ContextStatusVisibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Shows or hides the profile panel matching the login variant, using the same endpoint
        /// test as SetActiveLoginScreen. It calls no other SetActive* method.
        /// </summary>
        private void SetActiveProfile(bool IsActive)
        {
            if (IsActive)
            {
                if (_variableConfig.NonAI_Socket_EndPoint == "https://assistant-server.example")
                {
                    ActiveProfileVisibility = Visibility.Visible;
                }
                else
                {
                    ActiveProfileSSOVisibility = Visibility.Visible;
                }
                return;
            }
            if (_variableConfig.NonAI_Socket_EndPoint == "https://assistant-server.example")
            {
                ActiveProfileVisibility = Visibility.Collapsed;
            }
            else
            {
                ActiveProfileSSOVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the empty new-chat state with prompt suggestions. It hides all other full screens,
        /// including the chat view, and keeps the input and status strip visible.
        /// </summary>
        private void SetActiveNewChatScreen(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveLoadingScreen(false);
                SetActiveCodeContextScreen(false);
                SetActiveLoginScreen(false);
                SetActiveChatScreen(false);
                SetActiveFeedBack(false);
                SetActiveUpdatingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                SetActiveForceUpdate(false);
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = true;
                SetActivePromptLibrary(false);
                PromptSuggestionTheFist = Visibility.Visible;

                // SetActiveChatScreen(false), called above, collapsed the input area. This
                // assignment shows it again; without it a new chat would have no place to type.
                StkSendMessageVisibility = Visibility.Visible;
                ContextStatusVisibility = Visibility.Visible;
                return;
            }
            PromptSuggestionTheFist = Visibility.Collapsed;

        }

        /// <summary>
        /// Locks or unlocks the action bar, for example while history is shown. Both branches keep
        /// the bar visible and only change whether it can be used.
        /// </summary>
        private void SetIsEnableHistoryConversation(bool IsActive)
        {
            if (IsActive)
            {
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;
                return;
            }
            MuntipleActionVisibility = Visibility.Visible;
            MuntipleActionIsEnabled = true;
        }


        private void SetActiveButtonRelatedQuestion(bool IsActive)
        {
            if (IsActive)
            {
                ButtonSuggestionVisibility = Visibility.Visible;
                return;
            }
            ButtonSuggestionVisibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Blocks the window with the force-update screen after hiding every other full screen
        /// except the prompt library.
        /// </summary>
        private void SetActiveForceUpdate(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveChatScreen(false);
                SetActiveFeedBack(false);
                SetActiveCodeContextScreen(false);
                SetActiveLoadingScreen(false);
                SetActiveLoginScreen(false);
                SetActiveNewChatScreen(false);
                SetActiveUpdatingScreen(false);
                SetActiveUpdateSuccessScreen(false);
                FourceUpdateVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Collapsed;
                return;
            }
            // Both branches collapse the action bar. Every screen that calls this false branch
            // while opening must assign MuntipleActionVisibility itself afterwards for the bar to
            // appear.
            FourceUpdateVisibility = Visibility.Collapsed;

            MuntipleActionVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the workspace status panel in place of the input area and locks the action bar.
        /// Closing it restores the input and unlocks the bar. Only the placeholder is removed; no
        /// other screen is hidden.
        /// </summary>
        private void SetActiveWorkspaceStatus(bool IsActive)
        {
            if (IsActive)
            {
                RemovePlaceHolder();

                WorkspaceStatusVisibility = Visibility.Visible;
                StkSendMessageVisibility = Visibility.Collapsed;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;

                return;
            }

            WorkspaceStatusVisibility = Visibility.Collapsed;
            StkSendMessageVisibility = Visibility.Visible;
            MuntipleActionVisibility = Visibility.Visible;
            MuntipleActionIsEnabled = true;
        }

        /// <summary>
        /// Swaps the workspace status and status strip for the code-context error list. Closing
        /// does the reverse and shows both again, whatever their state was before the list opened.
        /// </summary>
        private void SetActiveErrorListCodeContext(bool IsActive)
        {
            if (IsActive)
            {
                RemovePlaceHolder();
                SetActiveLoadingScreen(false);
                ErrorListCodeContextVisibility = Visibility.Visible;
                WorkspaceStatusVisibility = Visibility.Collapsed;
                ContextStatusVisibility = Visibility.Collapsed;
                return;
            }
            WorkspaceStatusVisibility = Visibility.Visible;
            ErrorListCodeContextVisibility = Visibility.Collapsed;
            ContextStatusVisibility = Visibility.Visible;

        }
        /// <summary>
        /// Public entry for the prompt library. Opening hides the loading, chat, login,
        /// code-context and feedback screens and locks the action bar. Closing unlocks it, which is
        /// why callers that need it locked set it after calling this method.
        /// </summary>
        public void SetActivePromptLibrary(bool IsActive)
        {
            if (IsActive)
            {
                SetActiveLoadingScreen(false);
                SetActiveChatScreen(false);
                SetActiveLoginScreen(false);
                SetActiveCodeContextScreen(false);
                SetActiveFeedBack(false);
                RemovePlaceHolder();
                PromptLibraryVisibility = Visibility.Visible;
                MuntipleActionVisibility = Visibility.Visible;
                MuntipleActionIsEnabled = false;
                return;
            }
            PromptLibraryVisibility = Visibility.Collapsed;
            MuntipleActionVisibility = Visibility.Visible;
            MuntipleActionIsEnabled = true;
        }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same collection is
        /// assigned again.
        /// </summary>
        public ObservableCollection<SearchCodeContextModel> Suggestions
        {
            get { return _suggestions; }
            set { _suggestions = value; OnPropertyChanged(nameof(Suggestions)); }
        }
        /// <summary>
        /// Debounced handler for text typed in the message box. It waits 300 ms after the latest
        /// call and, only if the text then ends with "@", asks the code-context service for
        /// suggestions and shows or hides the dropdown.
        /// </summary>
        private async Task SearchCodeContext(string inputText)
        {
            // While _isShowSuggestion is set, typing neither starts a search nor cancels a pending
            // one.
            if (_isShowSuggestion)
            {
                return;
            }
            // Cancelling the previous source makes that call's pending Task.Delay throw
            // TaskCanceledException, which the catch below absorbs. Example: typing "a", "b", "@"
            // within 300 ms cancels the first two calls, and only the third waits and searches.
            _cancellationTokenCodeContext?.Cancel();
            _cancellationTokenCodeContext = new CancellationTokenSource();


            CancellationToken cancellationToken = _cancellationTokenCodeContext.Token;
            try
            {

                await Task.Delay(300, cancellationToken); // Đợi 300ms sau khi người dùng ngừng gõ 
                // Only a trailing "@" starts a query. "int x@" searches; "@x", "x" or empty text
                // go to the line that hides the list.
                if (!string.IsNullOrEmpty(inputText) && inputText.Last() == '@')
                {
                    // Both flags are cleared before the reads, so a selection or file seen on an
                    // earlier "@" does not carry over. Each flag is then set only when its read
                    // returns non-empty text.
                    isShowSelectedCode = false;
                    isShowCurrentFile = false;
                    var selectedCode = await GetSelectedCodeFromFileAsync();
                    var currentFileContent = await ReadCurrentFileContentAsync();
                    // The search text passed to the service stays empty here; only the two flags
                    // vary between calls.
                    string textSearch = "";
                    if (!string.IsNullOrEmpty(selectedCode))
                    {
                        isShowSelectedCode = true;
                    }
                    if (!string.IsNullOrEmpty(currentFileContent))
                    {
                        isShowCurrentFile = true;
                    }


                    var result = await _codeContextService.GetListCodeContext(textSearch, isShowCurrentFile, isShowSelectedCode);

                    Suggestions = new ObservableCollection<SearchCodeContextModel>(result);
                    // An empty result hides the dropdown instead of showing an empty list.
                    if (Suggestions != null && Suggestions.Any())
                    {
                        SetActiveListCurrentFile(true);
                        return;

                    }
                    SetActiveListCurrentFile(false);
                    return;

                }
                SetActiveListCurrentFile(false);
            }
            catch (TaskCanceledException)
            {
                // Only cancellation is caught. Exceptions from the editor reads or the service end
                // up in the Task this method returns.
                Console.WriteLine("Delay was cancelled.");
            }


        }
        /// <summary>
        /// Records where a chosen context label sits in the message, as the range [StartPos,
        /// EndPos). For a non-zero caret the end is moved one place right. Example: caret 10 and a
        /// 6-character label give StartPos 5 and EndPos 11. At caret 0 a label of length 4 gives
        /// StartPos -4.
        /// </summary>
        public void AddMarkedIndex(int CaretPosition, string MarkedTextValue, string SymbolId)
        {
            if (CaretPosition > 0)
            {
                CaretPosition += 1;
            }
            MarkedText markedText = new MarkedText();
            markedText.DisplayText = MarkedTextValue;
            markedText.SymbolId = SymbolId;
            markedText.StartPos = CaretPosition - MarkedTextValue.Length;
            markedText.EndPos = CaretPosition;
            // LstMarkObject collects each marked label; RemoveMarkedIndex hands this list to the
            // service together with the old and new message text.
            LstMarkObject.Add(markedText);

        }

        /// <summary>
        /// Bundles the message before and after an edit with the current marked labels into a
        /// MessageMarkedText. It passes this to the code-context service and returns the Message of
        /// the service's result as the new text.
        /// </summary>
        public string RemoveMarkedIndex(string OldHumanMessage, string NewHumanMessage)
        {
            MessageMarkedText messageMarkedText = new MessageMarkedText();
            messageMarkedText.OldHumanMessage = OldHumanMessage;
            messageMarkedText.NewHumanMessage = NewHumanMessage;
            messageMarkedText.MarkedTexts = LstMarkObject;

            return _codeContextService.UpdateMarkIndexText(messageMarkedText).Message;
        }


        /// <summary>
        /// Watches the temp folder for writes to a file named localStorage.json. Each change starts
        /// OnChanged, which re-checks the login state. Each call replaces the watcher field with a
        /// new watcher.
        /// </summary>
        private void TriggerFile()
        {
            watcher = new FileSystemWatcher();
            watcher.Path = Path.GetTempPath();

            watcher.Filter = "localStorage.json";

            // LastWrite is the filter that reports content writes as Changed. Only the Changed
            // event is subscribed below.
            watcher.NotifyFilter = NotifyFilters.LastWrite |
                                   NotifyFilters.FileName |
                                   NotifyFilters.DirectoryName;


            // FileSystemWatcher raises events on thread-pool threads, so OnChanged starts off the
            // UI thread. A single save can raise several Changed events, and OnChanged's
            // cancellation reduces them to the last one.
            watcher.Changed += (sender, e) => OnChanged(sender, e, DateTime.Now);

            // Events flow only after this is set; the watcher is configured first so no event
            // arrives half set up.
            watcher.EnableRaisingEvents = true;
        }
        /// <summary>
        /// This is async void because it is an event handler. A cancelled run ends quietly; any
        /// other exception from the sync goes to ExceptionHandler.
        /// </summary>
        private async void OnChanged(object sender, FileSystemEventArgs e, DateTime changeTime)
        {

            // Hủy task trước đó nếu có sự thay đổi mới
            if (_cancellationTokenSourceInstanceState != null)
            {
                // Cancel is signalled before Dispose, so a run still waiting in its delay is woken
                // with cancellation and does not reach the login check.
                _cancellationTokenSourceInstanceState.Cancel();
                _cancellationTokenSourceInstanceState.Dispose();
            }

            // Tạo CancellationTokenSource mới cho thay đổi file hiện tại
            _cancellationTokenSourceInstanceState = new CancellationTokenSource();
            CancellationToken token = _cancellationTokenSourceInstanceState.Token;
            try
            {
                // Awaiting inside the try keeps exceptions from the sync within this handler,
                // which matters because an async void method has no caller to receive them.
                await SyncStateToAnyInstance(token);

            }
            catch (OperationCanceledException)
            {
                Console.WriteLine($"Operation for {e.FullPath} was canceled.");
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }


        /// <summary>
        /// Runs on every change of the watched file, after any earlier run's token has been
        /// cancelled. The token is checked at entry and cuts the 900 ms wait short, so of a burst
        /// of changes only the last run goes on to the state check.
        /// </summary>
        private async Task SyncStateToAnyInstance(CancellationToken token)
        {
            try
            {
                token.ThrowIfCancellationRequested();
                // The reads of IsLogined and the reset steps below then run on the UI thread,
                // where the bound properties and documents are updated.
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                // The 900 ms wait runs on the UI thread after the switch, and it is tied to the
                // token, so a newer change cancels it.
                await Task.Delay(900, token);
                // Example: the window shows logged in (true), another write to the watched file
                // occurs, and the service now reports false. The states differ, so the service is
                // asked whether a refresh is needed. If both are equal, nothing is changed.
                var isLoginState = IsLogined;
                var currentLoginState = await _loginService.IsLogined(false);
                if (isLoginState != currentLoginState)
                {
                    var needRefreshState = await _loginService.NeedRefreshState();
                    if (needRefreshState)
                    {
                        // The order matters: local variables and chat history are cleared before
                        // InitDataAsync(true) loads fresh data, so the reload does not mix with
                        // the previous session's state.
                        ResetVariable();
                        ClearChatHistory();
                        await InitDataAsync(true);
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("OperationCanceledException was canceled.");
            }


        }
        /// <summary>
        /// Logs the created file's full path to the console; its signature fits FileSystemWatcher's
        /// Created event.
        /// </summary>
        private static void OnCreated(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine($"File: {e.FullPath} created");
        }

        /// <summary>
        /// Logs the deleted file's full path to the console; its signature fits FileSystemWatcher's
        /// Deleted event.
        /// </summary>
        private static void OnDeleted(object sender, FileSystemEventArgs e)
        {
            Console.WriteLine($"File: {e.FullPath} deleted");
        }

        /// <summary>
        /// Logs the old and new path to the console; its signature fits FileSystemWatcher's Renamed
        /// event.
        /// </summary>
        private static void OnRenamed(object sender, RenamedEventArgs e)
        {
            Console.WriteLine($"File: {e.OldFullPath} renamed to {e.FullPath}");
        }

        /// <summary>
        /// Each read of this property builds a new DelegateCommand. The command clears the document
        /// and streaming state, then feeds a fixed pipe-delimited string into AppendRunAsync piece
        /// by piece, as a reply stream would arrive.
        /// </summary>
        public ICommand ActionForTest
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    createdAt = 0;
                    this.Document.Blocks.Clear();
                    OnPropertyChanged(nameof(this.Document));


                    ResetVariable();

                    var sb = new StringBuilder();
                    _isProcessingQueue = false;
                    sb.Clear();
                    pendingText.Clear();
                    // The text is split on "|" below. Split without options keeps empty entries,
                    // so the leading separator and the doubled ones produce empty pieces that are
                    // appended too.
                    sb.Append("| |你好|，我|是|Code|Vista|。|请|问|有什么|与|编|程|相关|的问题|需要|我|帮|忙|吗|？||");
                    isProcessHistory = true;
                    RichTextBoxBehavior.DisableScrollToEnd(true);
                    // A fresh paragraph with a leading line break is added before streaming
                    // starts, so the pieces have a block to go into.
                    _paragraph = new Paragraph();
                    _paragraph.Inlines.Add(new LineBreak());
                    this.Document.Blocks.Add(_paragraph);
                    string[] pieces = sb.ToString().Split('|');

                    countDebug = 0;
                    foreach (var item in pieces)
                    {
                        // The 10 ms sleep blocks the thread running the command between starts.
                        // Each piece goes to AppendRunAsync on a thread-pool task that is not
                        // awaited.
                        Thread.Sleep(10);
                        Task.Run(async () =>
                        {
                            await AppendRunAsync(item);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Copies Title to the clipboard each time the command runs; a new DelegateCommand is built
        /// on every read.
        /// </summary>
        public ICommand ActionReportBug
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    System.Windows.Clipboard.SetText(Title);
                });
            }
        }

        public Visibility DebugModeVisibility
        {
            get => debugModeVisibility;
            set
            {
                if (debugModeVisibility != value)
                {
                    debugModeVisibility = value;
                    OnPropertyChanged(nameof(DebugModeVisibility));
                }
            }
        }

        /// <summary>
        /// Unlike the other properties here, the setter stores a new document without raising
        /// PropertyChanged, so bindings are not told when it is replaced through this setter.
        /// </summary>
        public FlowDocument DocumentHistory
        {
            get { return _documentHistory; }
            set
            {
                if (_documentHistory != value)
                {
                    _documentHistory = value;
                }
            }
        }

    }
}
