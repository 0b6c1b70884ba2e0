/*
 * Drives the tool window's signed-in side: profile selection, login and logout, the code-context
 * sync status, and sending chat messages over a Socket.IO client. InitDataAsync picks the screen,
 * loads the user, conversation and history, then checks for a forced update. SendMessage validates
 * the draft in HumanMessage, checks quota, adds the question and a "Thinking..." placeholder to
 * Document, and hands off to SendAnotherChat. SendAnotherChat maps UserProfile into
 * sendMessageRequest and emits SEND_MESSAGE; StartTriggerChatFailed re-authenticates and re-emits
 * it after six seconds unless ctsTriggerChat is cancelled first. Sync-state polling waits on
 * ctsTriggerUpdateSyncState, which must be replaced with a fresh source before each start.
 */
using Norlelio.Docify.Application.Data.Entity.SendMessage;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using SocketIOClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EnvDTE;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.ForceUpdate.Model;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using AppDomain = System.AppDomain;
using System.Windows.Media.Effects;
using System.Xml.Linq;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.Application.Data.Entity.ClientAuthenticate;
using Mapster;
using Task = System.Threading.Tasks.Task;
using SendMessageSerialize = Norlelio.Docify.Application.Data.Entity.SendMessage.Serialize;
using ClientAuthSerialize = Norlelio.Docify.Application.Data.Entity.ClientAuthenticate.Serialize;






namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        #region Properties

        private UserInfoModel _userProfile;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same object is
        /// assigned again.
        /// </summary>
        public UserInfoModel UserProfile
        {
            get => _userProfile;
            set
            {
                _userProfile = value;
                OnPropertyChanged(nameof(UserProfile));
            }
        }

        /// <summary>
        /// Notifies on every set, including when an equal list is assigned.
        /// </summary>
        public List<ProfileConfig> ProfileConfigs
        {
            get => profileConfigs;
            set
            {
                profileConfigs = value;
                OnPropertyChanged(nameof(ProfileConfigs));
            }
        }

        public ProfileConfig SelectedProfileConfig
        {
            get => selectedProfileConfig;
            set
            {
                selectedProfileConfig = value;
                OnPropertyChanged(nameof(SelectedProfileConfig));
            }
        }

        /// <summary>
        /// Switches the active profile on the service and reloads the panel for it; picking the
        /// profile already active does nothing.
        /// </summary>
        public async Task ChangeProfileAsync(ProfileConfig profile)
        {
            try
            {
                // Passing null, or a profile whose Id matches the current one, returns without any
                // service call or reload.
                if (profile == null || profile.Id == UserProfile?.ProfileConfig?.Id) return;
                // UpdateProfile's result replaces UserProfile. InitDataAsync(true) then reads the
                // user again without the cache and rebuilds the panel.
                UserProfile = await _userService.UpdateProfile(profile);
                await InitDataAsync(true);
            }
            catch (Exception ex)
            {
                // A failure in either the update or the reload goes to ExceptionHandler.
                // UserProfile keeps whatever value was already assigned.
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Auto-property with no notification of its own; GetPromptsSentAsync raises
        /// PropertyChanged by name after setting both counters.
        /// </summary>
        public PromptsSentModel PromptsSent7days { get; set; }

        public PromptsSentModel PromptsSent30days { get; set; }

        /// <summary>
        /// The answer of the last forced-update check; its LatestVersion is the one ForceUpdateClick
        /// installs.
        /// </summary>
        public ForceUpdateResponseModel ForceUpdateResponse { get; set; }

        /// <summary>
        /// Fills the panel: the login screen when signed out; otherwise the user (read again from
        /// the server when isReload), the current conversation and its history, then the
        /// forced-update check, whose screen replaces the chat when an upgrade is required.
        /// </summary>
        public async Task InitDataAsync(bool isReload)
        {
            try
            {
                // The login check comes first. When signed out, only the login screen is set and
                // nothing else loads.
                IsLogined = await _loginService.IsLogined(false);
                if (!IsLogined)
                {
                    SetActiveLoginScreen(true);
                    return;
                }

                // isCached is the inverse of isReload, so a reload always reads the user from the
                // server.
                UserProfile = await _userService.GetUserInfo(isCached: !isReload);
                await _userService.UpdateExtensionConfig(UserProfile);
                // An enabled EnableSuggestNextPrompt maps to Right alignment; a disabled one maps
                // to Left.
                IsUseSuggestNextPromt = UserProfile.ExtensionConfig.EnableSuggestNextPrompt ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                // The conversation id is fetched before the chat screen is shown, because
                // LoadHistoryAsync needs it.
                ConversationId = await _chatService.GetConversationIdAsync();
                SetActiveChatScreen(true);
                await LoadHistoryAsync(ConversationId);

                // The check runs after history has loaded. Ide is the fixed string
                // "Visual-Studio", and the current version comes from Vsix.Version.
                ForceUpdateResponse = await _forceUpdateService.CheckForceUpdateVersion(new ForceUpdateRequestModel
                {
                    Ide = "Visual-Studio",
                    CurrentVersion = Vsix.Version
                });
                // SetActiveForceUpdate is the last screen call here, so it follows the earlier
                // SetActiveChatScreen.
                if (ForceUpdateResponse.IsNeedUpgrade)
                {
                    SetActiveForceUpdate(true);
                }
            }
            catch (Exception ex)
            {
                // A failure at any step stops the remaining steps; screens that were already
                // activated stay as they are.
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Refreshes the profile popup data when signed in: both prompt counters, uncached user
        /// info and the profile list. It then selects the list entry whose Id matches the user's
        /// current profile. If no entry matches, or the list is null, SelectedProfileConfig becomes
        /// null.
        /// </summary>
        public async Task GetPromptsSentAsync()
        {
            try
            {
                if (await _loginService.IsLogined(true, false))
                {
                    PromptsSent7days = await _userService.GetPromptsSent7days();
                    PromptsSent30days = await _userService.GetPromptsSent30days();
                    UserProfile = await _userService.GetUserInfo(isCached: false);
                    // Raised here because the two counter properties do not notify when they are
                    // set.
                    OnPropertyChanged("PromptsSent7days");
                    OnPropertyChanged("PromptsSent30days");
                    ProfileConfigs = (await _userService.GetUserProfile()).Data;
                    SelectedProfileConfig = ProfileConfigs?.FirstOrDefault(p => p.Id == UserProfile.ProfileConfig?.Id);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler(ex);
            }
        }
        /// <summary>
        /// Each read of the property builds a new DelegateCommand.
        /// </summary>
        public ICommand ActionShowProfile
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ShowProfile();

                });
            }
        }

        /// <summary>
        /// GetPromptsSentAsync is started without being awaited, so the data loads in the
        /// background on both open and close. Each call flips IsOpenPopupProfile. Opening also
        /// activates the profile screen.
        /// </summary>
        private async void ShowProfile()
        {
            GetPromptsSentAsync();
            if (IsOpenPopupProfile)
            {
                IsOpenPopupProfile = false;
                return;
            }
            else
            {
                IsOpenPopupProfile = true;
                SetActiveProfile(true);
                return;

            }
        }
        public ICommand ActionShowCodeContext
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ShowCodeContextAsync();
                });
            }
        }

        /// <summary>
        /// Publishes a LoadSolution event with the payload "Hello" and shows the code context
        /// screen. It then opens the socket when there is none or it is not connected.
        /// </summary>
        private async Task ShowCodeContextAsync()
        {
            // Start trigger code context screen
            _updateFileStatusEventHandler.PublishEvent(this, new CodeContextEventArgs("Hello", CodeContextEventType.LoadSolution));
            SetActiveCodeContextScreen(true);
            if (_socketClient == null || !_socketClient.Connected)
            {
                await StartChatAsync();
            }
        }

        public ICommand ActionSyncCodeContext
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    SyncCodeContext();
                });
            }
        }

        /// <summary>
        /// Waits one second, marks upload and index as Syncing, and publishes AutoSync. It then
        /// starts a poll that reads the real states after the default three-second delay.
        /// </summary>
        private async Task SyncCodeContext()
        {
            await Task.Delay(1000);
            SyncUploadState = SyncUploadState.Syncing;
            SyncIndexState = SyncIndexState.Syncing;
            _updateFileStatusEventHandler.PublishEvent(this, new CodeContextEventArgs("Hello", CodeContextEventType.AutoSync));
            // StartTriggerUpdateSyncState reads the token from this field, so the new source has
            // to exist before the call.
            ctsTriggerUpdateSyncState = new CancellationTokenSource();
            StartTriggerUpdateSyncState();
        }

        /// <summary>
        /// Events of the code context panel and of the solution: closing the panel returns to the
        /// chat, an index or sync in progress shows Syncing, and anything that changed the indexed
        /// files polls the sync states and the error list again.
        /// </summary>
        private void HandleChatEventListen(object sender, ChatEventListenArgs e)
        {
            switch (e.EventType)
            {
                case ChatEventType.UpdateFileStatus:
                    // The existing comment treats a visible first prompt suggestion as the
                    // new-chat state; that state gets the new-chat screen instead of the chat
                    // screen.
                    if (PromptSuggestionTheFist == Visibility.Visible) // Is New Chat
                    {
                        SetActiveNewChatScreen(true);
                    }
                    else
                    {
                        SetActiveChatScreen(true);
                    }
                    break;
                // The begin events only show Syncing and start no poll; the matching completion
                // events below trigger the refresh.
                case ChatEventType.CodeContextBeginAppyIndex:
                case ChatEventType.CodeContextBeginAutoSync:
                    SyncUploadState = SyncUploadState.Syncing;
                    SyncIndexState = SyncIndexState.Syncing;
                    break;
                case ChatEventType.CodeContextAppyIndex:
                case ChatEventType.CodeContextRemoveFile:
                case ChatEventType.CodeContextDeleteFile:
                case ChatEventType.SolutionOpened:
                    // The pending poll is cancelled before its source is replaced, so only the
                    // newest poll writes the states. For example, CodeContextAppyIndex at 0 s and
                    // SolutionOpened at 1 s cancel the first wait, and the states are read once,
                    // at 4 s. Event types not listed here are ignored.
                    StopTriggerUpdateSyncStateCancellation();
                    ctsTriggerUpdateSyncState = new CancellationTokenSource();
                    StartTriggerUpdateSyncState();
                    break;
            }
        }




        /// <summary>
        /// Private auto-property used as the backing store. It holds the path of the file last sent
        /// for a retry.
        /// </summary>
        private string fileFullPathError { get; set; } = "";
        public string FileFullPathError
        {
            get
            {
                return fileFullPathError;
            }

            set
            {
                fileFullPathError = value;
                OnPropertyChanged(nameof(FileFullPathError));
            }
        }
        private bool processingErrorCodeContext { get; set; } = false;
        public bool ProcessingErrorCodeContext
        {
            get
            {
                return processingErrorCodeContext;
            }

            set
            {
                processingErrorCodeContext = value;
                OnPropertyChanged(nameof(ProcessingErrorCodeContext));
            }
        }
        /// <summary>
        /// The command parameter must be the FileModel of the row being retried.
        /// </summary>
        public ICommand ActionRetryUploadFileCodeContext
        {
            get
            {
                {
                    return new DelegateCommand<FileModel>(RetryUploadFileCodeContext);
                }
            }
        }


        /// <summary>
        /// Sets FileFullPathError first. Every listed error with the same path gets Indexed = true,
        /// and ProcessingErrorCodeContext turns on only when a match exists. The list is copied
        /// into a new instance before only that one file is indexed again with ActionType.Retry. A
        /// null fileModel throws on the first line, and there is no catch in this method.
        /// </summary>
        private async void RetryUploadFileCodeContext(FileModel fileModel)
        {
            FileFullPathError = fileModel.FullFilePath;
            foreach (var item in ListFileIndexErrors)
            {
                if (item.FullFilePath == fileModel.FullFilePath)
                {
                    item.Indexed = true;
                    ProcessingErrorCodeContext = true;
                }
            };
            // Copying into a new List gives the property a new reference; changing the items alone
            // leaves the list object the same.
            ListFileIndexErrors = new List<FileModel>(ListFileIndexErrors);
            await _codeContextService.IndexFile(new List<FileModel> { fileModel }, ActionType.Retry);
        }











        public ICommand ActionLogout
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    Logout();

                });
            }
        }

        /// <summary>
        /// Closes the popup and clears the draft before logging out. The login screen is shown
        /// afterwards even when LogOutAsync found no session.
        /// </summary>
        private async void Logout()
        {
            IsOpenPopupProfile = false;
            HumanMessage = string.Empty;
            await LogOutAsync();
            SetActiveLoginScreen(true);
        }

        private async Task LogOutAsync()
        {
            // Runs only while signed in. Inline chat is closed and both pollers are stopped first.
            // The CLICK_LOGOUT event and the log submissions run before _loginService.LogOut,
            // while the session is still active. Local state and chat history are cleared last.
            if (await _loginService.IsLogined(true, true))
            {
                _inlineChatEventHandler.PublishEvent(this, new InlineChatEventArgs("Close", InlineChatTypeEvent.Close));
                _loggingService.StopPolling();
                _loginService.StopPolling();
                await _loggingService.LogEvent(IdeVersion, "AUTHEN", "CLICK_LOGOUT");
                await _loggingService.SubmitGitLogging();
                await _loggingService.SubmitLog();
                await _loginService.LogOut();
                ResetVariable();
                ClearChatHistory();

            }
        }

        public ICommand ActionAuthorize
        {
            get
            {
                return new DelegateCommand<string>(Authorize);
            }
        }

        /// <summary>
        /// LoginTime is set to the current UTC ticks and passed to the login call. Only
        /// "microsoft", "google" and "github" start a login; any other value, including null, only
        /// updates LoginTime.
        /// </summary>
        private async void Authorize(string loginClientType)
        {
            LoginTime = DateTime.UtcNow.Ticks;
            switch (loginClientType)
            {
                case "microsoft": await _loginService.LoginViaClientAsync("microsoft", LoginTime); break;
                case "google": await _loginService.LoginViaClientAsync("google", LoginTime); break;
                case "github": await _loginService.LoginViaClientAsync("github", LoginTime); break;
                default: break;
            }
        }


        #endregion

        #region Command

        public ICommand ActionSendMessage
        {
            // SendMessage is async void, so the command returns as soon as the first await is
            // reached.
            get { return new DelegateCommand(() => SendMessage()); }
        }
        private bool _isResponseCompleted { get; set; }

        /// <summary>
        /// Notifies only when the value actually changes.
        /// </summary>
        public bool IsResponseCompleted
        {
            get => _isResponseCompleted;
            set
            {
                if (_isResponseCompleted != value)
                {
                    _isResponseCompleted = value;
                    OnPropertyChanged(nameof(IsResponseCompleted));
                }
            }
        }


        private async Task<bool> CheckAndShowNotificationForMultipleActions()
        {
            var actionCommands = new List<string> { "/web_search", "/explain", "/fix", "/autofix", "/feedback_bug", "/feedback_feature", "/feedback_support_ticket", "/feedback_comments" };
            var generalScopeCommands = new List<string> { "@selected_code", "@current_file" };

            int actionCommandCount = actionCommands.Count(command => HumanMessage.IndexOf(command, StringComparison.OrdinalIgnoreCase) >= 0);
            int generalScopeCommandCount = generalScopeCommands.Count(command => HumanMessage.IndexOf(command, StringComparison.OrdinalIgnoreCase) >= 0);

            if (actionCommandCount > 1)
            {
                Message = "You can only have one action in a message";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            };

            if (generalScopeCommandCount > 1)
            {
                Message = "You can only only get one general scope";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            }

            // These checks compare the whole trimmed message. "/web_search" alone is rejected,
            // while "/web_search weather" passes.
            if (HumanMessage.Trim().Equals("/web_search", StringComparison.OrdinalIgnoreCase))
            {
                Message = "Your prompt after /web_search must not be empty";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            };

            if (HumanMessage.Trim().Equals("/fix", StringComparison.OrdinalIgnoreCase))
            {
                Message = "Please insert at least one context (file, selected code, funtion, or class) to continue.";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            }

            if (HumanMessage.Trim().Equals("/explain", StringComparison.OrdinalIgnoreCase))
            {
                Message = "Please insert at least one context (file, selected code, funtion, or class) to continue.";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            }

            // Any feedback command sent with no text after it is rejected.
            if (
                HumanMessage.Trim().Equals("/feedback_bug", StringComparison.OrdinalIgnoreCase) ||
                HumanMessage.Trim().Equals("/feedback_feature", StringComparison.OrdinalIgnoreCase) ||
                HumanMessage.Trim().Equals("/feedback_support_ticket", StringComparison.OrdinalIgnoreCase) ||
                HumanMessage.Trim().Equals("/feedback_comments", StringComparison.OrdinalIgnoreCase)
                )
            {
                Message = "Your feedback must not be empty";
                ShowMessage = Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = Visibility.Collapsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set on each send and consumed by the next upward scroll in ScrollBarChange, which keeps
        /// auto-scroll to end enabled that one time.
        /// </summary>
        private bool IsSendMessage { get; set; } = false;
        private async void SendMessage()
        {
            try
            {
                // ResetVariable and the message-id fetch run before validation, so even a rejected
                // empty message clears state and requests an id.
                ResetVariable();
                // The id is stored in chatMessageId, which SendAnotherChat later puts on the
                // request as MessageId.
                chatMessageId = await _chatService.GetMessageIdAsync(ConversationId);
                RichTextBoxBehavior.DisableScrollToEnd(false);
                IsSendMessage = true;
                // Notification for message empty
                if (string.IsNullOrEmpty(HumanMessage) || string.IsNullOrWhiteSpace(HumanMessage))
                {
                    Message = "Please provide message";
                    await CheckAndShowMessage();
                    return;
                }
                if (await CheckAndShowNotificationForMultipleActions())
                {
                    return;
                }
                // This match is case-sensitive, so only lower-case feedback commands go to
                // FeedBackAction. When it returns true, the message is not sent to chat.
                if (HumanMessage.Contains("/feedback_comments") || HumanMessage.Contains("/feedback_feature") || HumanMessage.Contains("/feedback_support_ticket") || HumanMessage.Contains("/feedback_bug"))
                {
                    if (await FeedBackAction())
                    {
                        return;
                    }
                }
                // With no quota left, nothing but the quota notice is added to the document.
                if (!await IsCheckQuotaAsync())
                {
                    return;
                }


                // The log call is not awaited, so sending does not wait for it.
                _loggingService.LogEvent(IdeVersion, "CHAT", "CLICK_SEND_MESSAGE");
                // button suggestion related
                ButtonSuggestionEnabled = false;
                // The question goes into the document before the buttons switch to cancel mode and
                // the "Thinking..." placeholder is added.
                AddQuestionToDocument();

                // button state
                BtnCancelResponseState = Visibility.Visible;
                BtnSendMessageState = Visibility.Collapsed;
                RelatedQuestionVisibility = Visibility.Collapsed;
                SuggestedQuestions = new List<string>();

                SetActiveChatScreen(true);

                // Processing message
                HandleProcessingMessage();
                NewConversationIsEnabled = false;

                await SendAnotherChat();
            }
            catch (Exception ex)
            {

                ExceptionHandler(ex);
            }
        }
        public bool IsAllowSendMessage
        {
            get
            {
                return _isAllowSendMessage;
            }

            set
            {
                _isAllowSendMessage = value;
                OnPropertyChanged(nameof(IsAllowSendMessage));
            }
        }

        /// <summary>
        /// Returns false and blocks sending when Quota is zero or below. Unless isProcessingMessage
        /// is set, it adds the notice paragraph named "HeaderQuotaLimit" once, found again by that
        /// name. With quota left, it allows sending and removes that header. For example, two sends
        /// at Quota 0 add the header and StopMessage once; the second send adds nothing. A null
        /// UserProfile throws on the first line.
        /// </summary>
        private async Task<bool> IsCheckQuotaAsync(bool isProcessingMessage = false)
        {
            if (UserProfile.Quota <= 0)
            {
                if (!isProcessingMessage)
                {
                    RichTextBoxBehavior.DisableScrollToEnd(false);
                    Paragraph headerQuota = Document.Blocks.OfType<Paragraph>().FirstOrDefault(x => x.Name == "HeaderQuotaLimit");
                    if (headerQuota == null)
                    {
                        InlineUIContainer botAvatar = new InlineUIContainer(
                            new Image
                            {
                                Source = new BitmapImage(new Uri("pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/ic_avatar.png")),
                                Width = 40,
                                Height = 40,
                                Margin = new Thickness(10, 0, 10, 10)

                            })
                        {
                            BaselineAlignment = BaselineAlignment.Center
                        };
                        Paragraph quotaParagraph = new Paragraph()
                        {
                            Name = "HeaderQuotaLimit",
                            TextAlignment = TextAlignment.Left,
                        };
                        quotaParagraph.Inlines.Add(botAvatar);
                        Run title = new Run("CodeVista")
                        {
                            FontWeight = FontWeights.Bold,
                            FontSize = 12,
                            Foreground = Brushes.Gray
                        };
                        quotaParagraph.Inlines.Add(title);
                        quotaParagraph.Inlines.Add(new LineBreak());
                        Run textRun = new Run("You have reached the quota limit. Please contact support to increase your quota.")
                        {
                            Foreground = Brushes.Red,
                            FontSize = 12
                        };
                        quotaParagraph.Inlines.Add(textRun);
                        Document.Blocks.Add(quotaParagraph);
                    }
                    // StopMessage is appended on the UI thread, and only together with a newly
                    // added header.
                    await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                    if (headerQuota == null)
                    {
                        await AppendRunAsync(StopMessage);
                    }

                }


                IsAllowSendMessage = false;
                return false;
            }

            IsAllowSendMessage = true;
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            // The paragraph named "QuotaLimit" is removed only when the header was found as well.
            var removeHeaderQuota = Document.Blocks.OfType<Paragraph>().FirstOrDefault(x => x.Name == "HeaderQuotaLimit");
            if (removeHeaderQuota != null)
            {
                Document.Blocks.Remove(removeHeaderQuota);

                var removeBodyQuota = Document.Blocks.OfType<Paragraph>().FirstOrDefault(x => x.Name == "QuotaLimit");
                if (removeBodyQuota != null)
                {
                    Document.Blocks.Remove(removeBodyQuota);
                }
            }
            return true;


        }

        /// <summary>
        /// Adds a response header stamped with local time, then a paragraph named Processing
        /// holding "Thinking...". The paragraph is kept in _paragraph. An empty or whitespace draft
        /// adds nothing.
        /// </summary>
        private void HandleProcessingMessage()
        {
            if (!string.IsNullOrEmpty(HumanMessage) && !string.IsNullOrWhiteSpace(HumanMessage))
            {
                Document.Blocks.Add(ResponseMessageHeader(DateTime.Now));

                _paragraph = new Paragraph()
                {
                    Name = Processing
                };

                _paragraph.Inlines.Add(new Run("Thinking..."));

                Document.Blocks.Add(_paragraph);
            }
        }

        /// <summary>
        /// Reloads the user with the default caching argument, resets the request, and opens the
        /// socket through ChatSocket. Errors only go to debug output, so callers carry on as if the
        /// call succeeded.
        /// </summary>
        private async Task StartChatAsync()
        {
            try
            {

                UserProfile = await _userService.GetUserInfo();
                sendMessageRequest = new SendMessageRequest();
                await ChatSocket();
            }
            catch (Exception ex)
            {

                Debug.WriteLine(ex.Message);
            }
        }

        public ICommand ActionCancelResponse
        {
            get { return new DelegateCommand(() => CancelResponse()); }
        }

        /// <summary>
        /// The parameter must be a Tuple of the RichTextBox and its ScrollChangedEventArgs; any
        /// other value is ignored.
        /// </summary>
        public ICommand ScrollCommand
        {
            get { return new DelegateCommand(ScrollBarChange); }
        }

        private async void ScrollBarChange(object sender)
        {
            if (sender is Tuple<DependencyObject, ScrollChangedEventArgs> tuple && tuple.Item1 is RichTextBox richTextBox && tuple.Item2 is ScrollChangedEventArgs eventArgs)
            {

                // An upward scroll that ends within 80 units of the top loads older history,
                // unless a history load is already running.
                if (eventArgs.VerticalChange < 0)
                {
                    if (richTextBox.VerticalOffset < 80)
                    {
                        lock (_lockMethod)
                        {
                            if (!isProcessHistory)
                            {
                                LoadHistoryAsync(ConversationId);
                            }
                            else
                            {
                                // While a load is running, this blocks the calling thread for one
                                // second with the lock held. LoadHistoryAsync above is not
                                // awaited, because await is not allowed inside a lock.
                                System.Threading.Thread.Sleep(1000);
                            }
                            return;
                        }

                    }
                    else
                    {
                        // Upward scrolls further down turn auto-scroll to end off. The first one
                        // after a send only clears IsSendMessage and leaves auto-scroll on. For
                        // example, VerticalChange -30 at offset 200 disables it.
                        if (IsSendMessage)
                        {
                            IsSendMessage = false;
                            RichTextBoxBehavior.DisableScrollToEnd(false);
                            return;
                        }
                        RichTextBoxBehavior.DisableScrollToEnd(true);
                        return;
                    }


                }
                // A downward move of more than 10 re-enables auto-scroll; smaller moves such as 5
                // change nothing.
                if (eventArgs.VerticalChange > 10)
                {
                    RichTextBoxBehavior.DisableScrollToEnd(false);
                    return;
                }
            }
        }

        private double GetVerticalOffset(RichTextBox richTextBox)
        {
            // Returns 0 when no ScrollViewer is found inside the box.
            return GetScrollViewer(richTextBox)?.VerticalOffset ?? 0;
        }

        private void SetVerticalOffset(RichTextBox richTextBox, double offset)
        {
            var scrollViewer = GetScrollViewer(richTextBox);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToVerticalOffset(offset);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first ScrollViewer found,
        /// checking the object itself first. Returns null when there is none.
        /// </summary>
        private ScrollViewer GetScrollViewer(DependencyObject dependencyObject)
        {
            if (dependencyObject is ScrollViewer)
            {
                return (ScrollViewer)dependencyObject;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                var result = GetScrollViewer(child);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Loads older history when the box is within 50 units of the top. This path takes no lock
        /// and does not check isProcessHistory.
        /// </summary>
        public void OnScrollChanged(object sender)
        {
            if (sender is RichTextBox richTextBox)
            {
                var verticalOffset = richTextBox.VerticalOffset + richTextBox.ViewportHeight;
                var extentHeight = richTextBox.ExtentHeight;

                // Check if the user has scrolled to the top
                if (richTextBox.VerticalOffset < 50)
                {
                    LoadHistoryAsync(ConversationId);
                }

            }
        }

        #endregion

        private async Task SendAnotherChat()
        {
            if (_socketClient == null || !_socketClient.Connected)
            {
                // When there is no live connection, StartChatAsync opens one first. The message is
                // then sent below, once, whether or not the connection came up.
                await StartChatAsync();
            }
            {
                sendMessageRequest = new SendMessageRequest();
                // Adapt builds a new request from UserProfile, which replaces the object created
                // on the line above. Content must come back non-null from the mapping, or the next
                // assignment throws. UserInfoModel has Id, not UserId, so the id is set by hand.
                sendMessageRequest = Mapster.TypeAdapter.Adapt<SendMessageRequest>(UserProfile);
                sendMessageRequest.UserId = UserProfile.Id;
                sendMessageRequest.Content.HumanMessage = HumanMessage;
                sendMessageRequest.ConvId = ConversationId;
                sendMessageRequest.MessageId = chatMessageId;
                // A copy of the question is kept in QuestionRelated, because HumanMessage is
                // cleared after the emit.
                QuestionRelated = HumanMessage;
                // Page content and code context are added after the base fields are set and before
                // the request is serialized.
                await ProcessPageContentAsync();
                await ProcessCodeContextAsync();
                // Any "/web_search" in the message, ignoring case, marks the request. Otherwise
                // IsSearchBefore keeps its mapped value.
                if (HumanMessage.IndexOf("/web_search", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    sendMessageRequest.IsSearchBefore = true;
                };
                sendMessageRequest.IncludeHistory = UserProfile.ExtensionConfig.EnablePreviousMessage;
                // Both sources are new for each send. StartTriggerChatFailed reads ctsTriggerChat,
                // so the source must exist before it starts; the six-second window begins just
                // before the emit.
                ctsTriggerChat = new CancellationTokenSource();
                _cancellationTokenSource = new CancellationTokenSource();
                StartTriggerChatFailed();
                await _socketClient.EmitAsync("SEND_MESSAGE", SendMessageSerialize.ToJson(sendMessageRequest));
                // These are cleared only after a successful emit. If the emit throws, the draft
                // and token count stay.
                HumanMessage = string.Empty;
                CurrentFileContent = string.Empty;
                TokenCount = 0;
            }
        }

        /// <summary>
        /// Notifies on every set, with no equality check.
        /// </summary>
        public Dictionary<string, List<string>> ContentResponses
        {
            get
            {
                return _contentResponses;
            }

            set
            {
                _contentResponses = value ;
                OnPropertyChanged(nameof(ContentResponses));
            }
        }


        /// <summary>
        /// Notifies on every set, with no equality check.
        /// </summary>
        public string ContentId
        {
            get
            {
                return _contentId;
            }

            set
            {
                _contentId = value;
                OnPropertyChanged(nameof(ContentId));
            }
        }


        /// <summary>
        /// async void, so any exception other than cancellation, for example from
        /// CurrentUserCredential or EmitAsync, goes to ExceptionHandler here.
        /// </summary>
        private async void StartTriggerChatFailed()
        {
            try
            {
                Console.WriteLine("Waiting for 3 seconds...");
                // Waits six seconds. Cancelling ctsTriggerChat during the wait ends the method
                // quietly through OperationCanceledException.
                await Task.Delay(6 * 1000, ctsTriggerChat.Token); // Wait asynchronously, with cancellation support
                // After the timeout, it re-authenticates with the current credentials plus the
                // user id and pauses 300 ms. It then re-emits sendMessageRequest as it stands in
                // the field. For example, a send at 0 s gives CLIENT_AUTH at 6 s and SEND_MESSAGE
                // again at about 6.3 s. This happens once per send.
                var clientAuthRequest = Mapster.TypeAdapter.Adapt<ClientAuthRequest>(await _loginService.CurrentUserCredential(false));
                clientAuthRequest.userId = UserProfile.Id;
                await _socketClient.EmitAsync("CLIENT_AUTH", ClientAuthSerialize.ToJson(clientAuthRequest));
                await Task.Delay(300);
                await _socketClient.EmitAsync("SEND_MESSAGE", SendMessageSerialize.ToJson(sendMessageRequest));
                Console.WriteLine("Task executed after 3 seconds.");
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("Task was canceled before completion.");
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Cancelling after the six-second wait has ended does not stop the retry that was already
        /// emitted.
        /// </summary>
        private void StopTriggerChatFailedCancellation()
        {
            Console.WriteLine("Cancel event called from another function.");
            ctsTriggerChat.Cancel(); // Call the cancel event of the CancellationTokenSource object
        }


        /// <summary>
        /// The token is read when the wait starts, so replacing the field later does not stop this
        /// wait; only cancelling the old source does. After the delay, it reads both sync states
        /// and the error list, keeps a copy in OriginalListFileErrors, and stores the count. Only
        /// cancellation is caught here.
        /// </summary>
        private async void StartTriggerUpdateSyncState(int delayTimeMilliseconds = 3000)
        {
            try
            {
                Console.WriteLine("Waiting for 3 seconds...");
                await Task.Delay(delayTimeMilliseconds, ctsTriggerUpdateSyncState.Token); // Wait asynchronously, with cancellation support
                SyncUploadState = _codeContextService.SyncUploadStateCodeContext();
                SyncIndexState = _codeContextService.SyncStateIndexCodeContext();
                ListFileIndexErrors = await _codeContextService.GetListFileIndexErrors("");
                OriginalListFileErrors = new List<FileModel>(ListFileIndexErrors);
                NumOfFileIndexError = ListFileIndexErrors.Count;
                Console.WriteLine("Task executed ctsTriggerUpdateSyncState after 3 seconds.");
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("ctsTriggerUpdateSyncState Task was canceled before completion.");
            }
        }

        /// <summary>
        /// Any exception from Cancel is swallowed. A null field, for example, throws
        /// NullReferenceException, which is caught here.
        /// </summary>
        private void StopTriggerUpdateSyncStateCancellation()
        {
            Console.WriteLine("Cancel event called from another function.");
            try
            {
                ctsTriggerUpdateSyncState.Cancel(); // Call the cancel event of the CancellationTokenSource object
            } catch (Exception ex)
            {
                // Ignore exception
            }

        }


    }
}
