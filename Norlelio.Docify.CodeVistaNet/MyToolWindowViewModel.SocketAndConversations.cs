/*
 * Connects a Socket.IO client to the chat backend and turns its events into updates of the tool
 * window's chat state, and also holds the bindable properties and commands for chat input,
 * conversation switching, quota display and feedback. ChatSocket builds an authentication request
 * from the stored credentials, registers one handler per server event and then connects. Streamed
 * AI_RESPONSE_CHUNK text is appended to the chat, and AI_RESPONSE_COMPLETED records message
 * contents, resets the send and cancel buttons, fetches suggested questions and logs code-block
 * line counts. Error events re-authenticate and resend the shared sendMessageRequest. Conversation
 * methods clear the FlowDocument, set ConversationId and pass it to the chat service.
 */
using Community.VisualStudio.Toolkit;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.Application.Data.Entity.ClientAuthenticate;
using Norlelio.Docify.Application.Data.Entity.PauseStreaming;
using Norlelio.Docify.Application.Data.Entity.SendMessage;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.FeedBack.Model;
using Norlelio.Docify.Domain.NewConversation.Model;
using Norlelio.Docify.Domain.Users.Model;
using Mapster;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Every handler must be registered before ConnectAsync at the end, so that no event
        /// arriving right after connecting is missed. The try block covers only setup and
        /// connecting; the handler lambdas run later, after this method has returned, so exceptions
        /// thrown inside them never reach ExceptionHandler here. The local clientAuthRequest is
        /// captured by several handlers and can be reassigned by them.
        /// </summary>
        private async Task ChatSocket()
        {
            try
            {
                DocifyCredentials credentials = await _loginService.CurrentUserCredential();
                ClientAuthRequest clientAuthRequest = credentials.Adapt<ClientAuthRequest>();
                // The user id comes from UserProfile, not from the credentials, so UserProfile
                // must already be loaded when ChatSocket runs.
                clientAuthRequest.userId = UserProfile.Id;

                // Each call builds a new client and overwrites _socketClient, which
                // GetSocketClient and the other methods use for emitting.
                _socketClient = CreateSocketIO();

                _socketClient.On("disconnect", response =>
                {
                });

                // Every error first stops the chat-failed timer. The error text is then compared
                // exactly: the rate-limit text is shown in the chat, the other-IDE text is
                // ignored, and any other text takes the re-authenticate-and-resend path.
                _socketClient.On("ON_ERROR", async (response) =>
                {
                    StopTriggerChatFailedCancellation();
                    if (response.GetValue<ChatErorrMessageResponse>().Error == "Request have exceeded token rate limit. Please try again later.")
                    {
                        await AppendRunAsync("Request have exceeded token rate limit. Please try again later.");
                    }
                    else if (response.GetValue<ChatErorrMessageResponse>().Error == "You are logged in on another IDE or a new instance of the IDE.")
                    {
                    }
                    else
                    {
                        // resendAttemptsLeft is the retry budget and is reset to 3 only by
                        // AI_RESPONSE_COMPLETED. Three generic errors in a row without a
                        // completion go 3, 2, 1, 0, and the third one calls Logout.
                        resendAttemptsLeft--;
                        // Logout does not end the handler. Execution still reaches the IsLogined
                        // check, so a resend happens only if the login service still reports a
                        // login after Logout.
                        if (resendAttemptsLeft <= 0)
                        {
                            Logout();
                        }

                        if (await _loginService.IsLogined())
                        {
                            DocifyCredentials refreshedCredentials = await _loginService.CurrentUserCredential();

                            // This reassigns the captured clientAuthRequest, so later reconnects
                            // in OnConnected send this refreshed request.
                            clientAuthRequest = refreshedCredentials.Adapt<ClientAuthRequest>();
                            clientAuthRequest.userId = UserProfile.Id;
                            // The same refreshed request is sent as both CLIENT_AUTH and
                            // USER_REFRESH_TOKEN before the message is resent.
                            await _socketClient.EmitAsync("CLIENT_AUTH", clientAuthRequest.ToJson());
                            await _socketClient.EmitAsync("USER_REFRESH_TOKEN", clientAuthRequest.ToJson());

                            // Waits three seconds after re-authenticating before resending, so the
                            // server can process the new auth first.
                            Thread.Sleep(3000);

                            // sendMessageRequest is the shared field that holds the last message
                            // built for sending, so the resend repeats exactly that request.
                            await _socketClient.EmitAsync("SEND_MESSAGE", sendMessageRequest.ToJson());
                        }
                        else
                        {
                            Logout();
                        }
                    }
                    // Clearing isAiResponding here, on every error path, means a later
                    // AI_RESPONSE_COMPLETED skips its completion steps unless new chunks arrive
                    // first.
                    if (isAiResponding)
                    {
                        isAiResponding = false;
                    }
                });
                // A socket id mismatch re-authenticates with fresh credentials and resends after
                // 300 ms. Unlike ON_ERROR, it does not touch resendAttemptsLeft, so this path has
                // no retry limit of its own.
                _socketClient.On("MISMATCH_SOCKETID", async (response) =>
                {
                    StopTriggerChatFailedCancellation();
                    clientAuthRequest = (await _loginService.CurrentUserCredential()).Adapt<ClientAuthRequest>();
                    clientAuthRequest.userId = UserProfile.Id;
                    await _socketClient.EmitAsync("CLIENT_AUTH", clientAuthRequest.ToJson());
                    await Task.Delay(300);
                    await _socketClient.EmitAsync("SEND_MESSAGE", sendMessageRequest.ToJson());
                });
                // The server has accepted the message, so only the chat-failed timer is stopped.
                _socketClient.On("START_PROCESS_MESSAGE", response =>
                {
                    StopTriggerChatFailedCancellation();
                });
                _socketClient.On("PROGRESS_STATUS", response =>
                {
                });
                _socketClient.On("UPDATE_QUOTA", async (response) =>
                {
                    StopTriggerChatFailedCancellation();
                    // The payload text is a JSON array such as "[42]"; removing the brackets
                    // leaves "42", which is parsed to 42. A payload that is not a single integer
                    // makes long.Parse throw inside the handler.
                    UserProfile.Quota = long.Parse(response.ToString().Replace("[", "").Replace("]", ""));
                    OnPropertyChanged("UserProfile");
                    // The new quota is persisted after the UI is notified, so the stored profile
                    // matches what is shown.
                    await _userService.UpdateProfileStorageAsync(UserProfile);
                });

                _socketClient.On("AI_RESPONSE_CHUNK", async (response) =>
                {
                    // Only the latest chunk is kept in chatMessageResponse. The first chunk sets
                    // isAiResponding, which AI_RESPONSE_COMPLETED later checks to decide whether
                    // to run its completion steps.
                    chatMessageResponse = response.GetValue<ChatMessageResponse>();
                    if (!isAiResponding)
                    {
                        isAiResponding = true;
                    }

                    await AppendRunAsync(chatMessageResponse.Content);
                });
                _socketClient.On("CHANGE_CONVERSATION_COMPLETED", async (response) =>
                {
                });
                _socketClient.On("AI_RESPONSE_COMPLETED", async (response) =>
                {
                    // The payload is parsed as a JSON array. Items without a messageId are
                    // skipped. For the others, a list is created on first sight of the id and any
                    // non-empty content is appended. ContentId ends as the id of the last such
                    // item: items "a" then "b" leave ContentId as "b".
                    foreach (JToken item in JArray.Parse(response.ToString()))
                    {
                        string messageId = item["messageId"]?.ToString();
                        if (messageId != null)
                        {
                            if (!ContentResponses.ContainsKey(messageId))
                            {
                                ContentResponses[messageId] = new List<string>();
                            }

                            string content = item["payload"]["content"]?.ToString();
                            if (!string.IsNullOrEmpty(content))
                            {
                                ContentResponses[messageId].Add(content);
                            }

                            ContentId = messageId;
                        }
                    }

                    OnPropertyChanged("ContentResponses");

                    // A completion refills the retry budget that ON_ERROR counts down.
                    resendAttemptsLeft = MaxTimesResendMessage;
                    //Reset button send - cancel

                    BtnCancelResponseState = Visibility.Collapsed;
                    BtnSendMessageState = Visibility.Visible;
                    // The steps in this block run only if chunks arrived since the flag was last
                    // cleared. Button reset, quota message and logging run either way.
                    if (isAiResponding)
                    {
                        IsResponseCompleted = true;
                        // HorizontalAlignment.Right is the value that counts as suggestions being
                        // switched on. QuestionRelated is the question whose suggestions are
                        // fetched.
                        if (IsUseSuggestNextPromt == HorizontalAlignment.Right)
                        {
                            await GetSuggestedQuestions(QuestionRelated);
                            SetActiveButtonRelatedQuestion(true);

                            RelatedQuestionVisibility = Visibility.Visible;
                            ButtonSuggestionEnabled = true;
                        }

                        // IsResponseCompleted is true only while the suggestions are fetched, then
                        // goes back to false.
                        IsResponseCompleted = false;
                        isAiResponding = false;
                        await IsCheckQuotaAsync();

                        //show rateComponent
                        if (isShowRate)
                        {
                            isShowRate = false;
                            await AppendRunAsync("RatingAIResponse");
                        }

                        NewConversationIsEnabled = true;
                    }

                    // This runs whether or not chunks were received, so any completion with quota
                    // below 1 appends StopMessage.
                    if (UserProfile.Quota < 1)
                    {
                        await AppendRunAsync(StopMessage);
                    }

                    int numOfLineCode = 0;
                    string patternBlockCode = "";
                    ChatCompletedMessageModel completedMessageModel = response.GetValue<ChatCompletedResponse>().Adapt<ChatCompletedMessageModel>();
                    // The fence regex depends on which marker field the content contains. When
                    // both appear, the tilde pattern wins because it is checked second. When
                    // neither appears, the event is logged with no code.
                    if (completedMessageModel.Content.IndexOf(blockCodeMarkdownTypeTwo) >= 0)
                    {
                        patternBlockCode = "```(.*?)```";
                    }
                    if (completedMessageModel.Content.IndexOf(blockCodeMarkdown) >= 0)
                    {
                        patternBlockCode = "\\~\\~\\~(.*?)\\~\\~\\~";
                    }

                    if (!string.IsNullOrEmpty(patternBlockCode))
                    {
                        foreach (Match blockCode in Regex.Matches(completedMessageModel.Content, patternBlockCode, RegexOptions.Singleline))
                        {
                            // Singleline lets the dot match newlines, and the lazy .*? stops at
                            // the nearest closing fence, so each block is counted on its own.
                            // Empty entries are dropped, so "\r\n" and blank lines add nothing.
                            // For "```csharp\nint a;\n\nint b;\n```" the group splits into
                            // "csharp", "int a;" and "int b;", which counts 3, including the
                            // language tag.
                            numOfLineCode += blockCode.Groups[1].Value.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
                        }
                        var properties = new Dictionary<string, object>
                        {
                            { "existed_code", true },
                            { "num_loc", numOfLineCode }
                        };
                        _loggingService.LogEvent(IdeVersion, "CHAT", "RESPONSE_CHAT_MESSAGE", properties);
                    }
                    else
                    {
                        var properties = new Dictionary<string, object>
                        {
                            { "existed_code", false },
                            { "num_loc", 0 }
                        };
                        _loggingService.LogEvent(IdeVersion, "CHAT", "RESPONSE_CHAT_MESSAGE", properties);
                    }
                });

                // OnConnected fires on every connect, reconnects included. After a 200 ms pause it
                // sends the current value of the captured clientAuthRequest, which may be the
                // version refreshed by ON_ERROR or MISMATCH_SOCKETID.
                _socketClient.OnConnected += async (sender, e) =>
                {
                    await Task.Delay(200);
                    await _socketClient.EmitAsync("CLIENT_AUTH", clientAuthRequest.ToJson());
                };

                _socketClient.On("EMBEDDING_SUCCESS", async (response) =>
                {
                    ProcessingErrorCodeContext = false;
                    StopTriggerUpdateSyncStateCancellation();
                    // The old sync-state token source is stopped and a fresh one is assigned
                    // before StartTriggerUpdateSyncState runs with 3000.
                    ctsTriggerUpdateSyncState = new CancellationTokenSource();
                    StartTriggerUpdateSyncState(3000);
                    _updateFileStatusEventHandler.PublishEvent(this, new CodeContextEventArgs(response.ToString(), CodeContextEventType.IndexFileSuccess));

                    // The regex strips only a leading "[" and a trailing "]", so a payload
                    // "[{...}]" becomes the single object "{...}" before deserializing.
                    var file = JsonConvert.DeserializeObject<FileModel>(Regex.Replace(response.ToString(), @"^\[|\]$", string.Empty));
                    if (file != null)
                    {
                        SuccessfullyUploadedFiles.Add(file);
                    }
                    // The entry to remove is found by the FileFullPathError field, not by the path
                    // of the file in this payload. After removal, the list is copied, and
                    // ListFileIndexErrors and OriginalListFileErrors both end up referring to the
                    // same new list, whose count becomes NumOfFileIndexError.
                    var itemToRemove = ListFileIndexErrors.FirstOrDefault(x => x.FullFilePath == FileFullPathError);
                    if (itemToRemove != null)
                    {
                        ListFileIndexErrors.Remove(itemToRemove);

                        var tempCollection = new List<FileModel>(ListFileIndexErrors);
                        ListFileIndexErrors = tempCollection;
                        OriginalListFileErrors = tempCollection;

                        NumOfFileIndexError = ListFileIndexErrors.Count;
                    }
                });

                // Failure restarts the sync-state timer and publishes an IndexFileFailed event
                // with the raw payload, but leaves the uploaded and error lists unchanged.
                _socketClient.On("EMBEDDING_FAILURE", async (response) =>
                {
                    ProcessingErrorCodeContext = false;
                    StopTriggerUpdateSyncStateCancellation();
                    ctsTriggerUpdateSyncState = new CancellationTokenSource();
                    StartTriggerUpdateSyncState(3000);
                    _updateFileStatusEventHandler.PublishEvent(this, new CodeContextEventArgs(response.ToString(), CodeContextEventType.IndexFileFailed));
                });

                // For inline chat, only the completed event is handled, and its whole content is
                // published at once. INLINE_AI_RESPONSE_CHUNK has an empty handler.
                _socketClient.On("INLINE_AI_RESPONSE_COMPLETED", async (response) =>
                {
                    ChatCompletedMessageModel chatCompletedMessageModel = response.GetValue<ChatCompletedResponse>().Adapt<ChatCompletedMessageModel>();
                    AppendInlineChat(chatCompletedMessageModel.Content);
                });

                _socketClient.On("INLINE_AI_RESPONSE_CHUNK", async (response) =>
                {
                });

                await _socketClient.ConnectAsync();
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// The client uses WebSocket transport only and a two-second connection timeout. Endpoint
        /// and path come from _variableConfig.
        /// </summary>
        protected SocketIOClient.SocketIO CreateSocketIO()
        {
            return new SocketIOClient.SocketIO(_variableConfig.NonAI_Socket_EndPoint, new SocketIOClient.SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                ConnectionTimeout = TimeSpan.FromSeconds(2),
                Path = _variableConfig.NonAI_Socket_Path
            });
        }

        public SocketIOClient.SocketIO GetSocketClient()
        {
            return _socketClient;
        }

        /// <summary>
        /// Publishes the content as a SendSocket event to the listeners of _inlineChatEventHandler.
        /// </summary>
        public void AppendInlineChat(string content)
        {
            _inlineChatEventHandler.PublishEvent(this, new InlineChatEventArgs(content, InlineChatTypeEvent.SendSocket));
        }

        private Visibility _btnSendMessageState { get; set; } = Visibility.Visible;
        /// <summary>
        /// Both button-state setters raise PropertyChanged only when the value changes. Completion,
        /// new-conversation and history handlers flip them as a pair.
        /// </summary>
        public Visibility BtnSendMessageState
        {
            get { return _btnSendMessageState; }

            set
            {
                if (_btnSendMessageState != value)
                {
                    _btnSendMessageState = value;
                    OnPropertyChanged(nameof(BtnSendMessageState));
                }
            }
        }

        public Visibility BtnCancelResponseState
        {
            get { return _btnCancelResponseState; }

            set
            {
                if (_btnCancelResponseState != value)
                {
                    _btnCancelResponseState = value;
                    OnPropertyChanged(nameof(BtnCancelResponseState));
                }
            }
        }

        public string Title { get; set; } = Constant.HistoryChatDialogTile;
        /// <summary>
        /// Every assignment, even of the same value, reruns the feedback-command check and the
        /// code-context search before notifying. Both read HumanMessage after the field is set, so
        /// setting "" hides the image upload and removes any image.
        /// </summary>
        public string HumanMessage
        {
            get
            {
                return _humanMessage;
            }
            set
            {
                _humanMessage = value;

                ShowButtonUploadImage(HumanMessage);

                SearchCodeContext(HumanMessage);

                OnPropertyChanged(nameof(HumanMessage));
            }
        }

        /// <summary>
        /// Runs under _itemsLockDoc. The trailing line break is removed from the current paragraph
        /// before _paragraph is replaced. The block added to Document is the card from
        /// UserMessageCard, stamped with DateTime.Now, not the new paragraph.
        /// </summary>
        private void AddQuestionToDocument()
        {
            lock (_itemsLockDoc)
            {
                RemoveLastLineBreak(ref _paragraph);
                _paragraph = new Paragraph();

                // Give the Paragraph a Name
                _paragraph.Name = "HumanMessage";
                Document.Blocks.Add(UserMessageCard(UserProfile.Username, HumanMessage, DateTime.Now));
            }
        }

        /// <summary>
        /// Each read of a command property builds a new DelegateCommand.
        /// </summary>
        public ICommand OpenDialogCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    OpenDialog();
                });
            }
        }

        public ICommand OpenCustomStylesCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    OpenCustomStyles();
                });
            }
        }

        /// <summary>
        /// The event is raised on the caller's thread with whatever name is passed, including the
        /// string literals used by the socket handlers.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OpenDialog()
        {
        }

        private void OpenCustomStyles()
        {
        }

        /// <summary>
        /// PropertyChanged for Document is raised only when IsAutoRefreshView is true.
        /// ClearChatHistory therefore raises it directly after clearing the blocks.
        /// </summary>
        public FlowDocument Document
        {
            get { return _document; }
            set
            {
                if (_document != value)
                {
                    _document = value;

                    // Notify that Document has changed
                    if (IsAutoRefreshView)
                    {
                        OnPropertyChanged(nameof(Document));
                    }
                }
            }
        }

        private int _tokenCount { get; set; } = 0;
        public int TokenCount
        {
            get { return _tokenCount; }
            set
            {
                _tokenCount = value;
                OnPropertyChanged(nameof(TokenCount));
            }
        }

        public List<String> SuggestedQuestions
        {
            get { return _suggestedQuestions; }
            set
            {
                _suggestedQuestions = value;
                OnPropertyChanged(nameof(SuggestedQuestions));
            }
        }

        public string QuestionRelated { get; set; }
        /// <summary>
        /// A null result or null list leaves the previous SuggestedQuestions unchanged. Otherwise
        /// the list is copied into a new instance, so the setter raises PropertyChanged.
        /// </summary>
        private async Task GetSuggestedQuestions(string question)
        {
            var result = await _chatService.GetChatSuggestQuestion(question);

            if (result != null && result.ListQuestion != null)
            {
                SuggestedQuestions = new List<string>(result.ListQuestion);
            }
        }

        public string CurrentFileContent
        {
            get { return _currentFileContent; }
            set
            {
                _currentFileContent = value;
                OnPropertyChanged(nameof(CurrentFileContent));
            }
        }

        /// <summary>
        /// Switches to the main thread before using the editor and reads the whole text of the
        /// current snapshot. With no active view, CurrentFileContent becomes null, which callers
        /// check instead of the return value.
        /// </summary>
        public async Task<string> ReadCurrentFileContentAsync()
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            var documentView = await VS.Documents.GetActiveDocumentViewAsync();
            if (documentView?.TextBuffer != null)
            {
                return CurrentFileContent = documentView.TextBuffer.CurrentSnapshot.GetText();
            }
            CurrentFileContent = null;
            return null;
        }

        /// <summary>
        /// Only the first selected span is read, so with several selections the others are ignored.
        /// An empty selection or no active text view sets CurrentFileContent to null.
        /// </summary>
        private async Task<string> GetSelectedCodeFromFileAsync()
        {
            var activeDocumentView = await VS.Documents.GetActiveDocumentViewAsync();
            if (activeDocumentView == null || activeDocumentView.TextView == null)
            {
                CurrentFileContent = null;
                return null;
            }

            string selectedCode = activeDocumentView.TextView.Selection.SelectedSpans.FirstOrDefault().GetText();
            return CurrentFileContent = string.IsNullOrEmpty(selectedCode) ? null : selectedCode;
        }

        private async Task ProcessPageContentAsync()
        {
            if (HumanMessage.Contains("@current_file"))
            {
                await ReadCurrentFileContentAsync();
                if (!string.IsNullOrEmpty(CurrentFileContent))
                {
                    sendMessageRequest.Content.PageContent = CurrentFileContent;
                }
                sendMessageRequest.Content.Source = !string.IsNullOrEmpty(sendMessageRequest.Content.PageContent) ? "snippet_code" : "";
            }

            if (HumanMessage.Contains("@selected_code"))
            {
                await GetSelectedCodeFromFileAsync();
                if (!string.IsNullOrEmpty(CurrentFileContent))
                {
                    sendMessageRequest.Content.PageContent = CurrentFileContent;
                }
                sendMessageRequest.Content.Source = string.IsNullOrEmpty(sendMessageRequest.Content.PageContent) ? "" : "snippet_code";
            }
        }

        private async Task ProcessCodeContextAsync()
        {
            // Each match is looked up separately, and every non-null result appends its symbol id
            // and file path. A symbol mentioned twice is added twice.
            MatchCollection codeContextMatches = Regex.Matches(HumanMessage, patternCodeContext); // extract from input: @LogoutAsync and @LoginAsync

            foreach (Match codeContext in codeContextMatches)
            {
                if (codeContext.Success)
                {
                    var result = await _codeContextService.GetCodeContext(codeContext.Value);
                    if (result != null)
                    {
                        sendMessageRequest.Content.NodeId.Add(result.SymbolId);
                        sendMessageRequest.Content.FilePaths.Add(result.FullFilePath);
                    }
                }
            }
        }

        public void SetPlaceholderAdorner(PlaceholderAdorner adorner)
        {
            _placeholderAdorner = adorner;
        }
        /// <summary>
        /// Removal is queued on the element's dispatcher, not run now. The null check is repeated
        /// inside because the field can be cleared between queuing and running.
        /// </summary>
        private void RemovePlaceHolder()
        {
            if (_placeholderAdorner != null)
            {
                var adornedElement = _placeholderAdorner.AdornedElement;
                if (adornedElement != null)
                {
                    adornedElement.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        var layer = AdornerLayer.GetAdornerLayer(adornedElement);
                        if (layer != null && _placeholderAdorner != null)
                        {
                            layer.Remove(_placeholderAdorner);
                            _placeholderAdorner = null;
                        }
                    }));
                }
            }

        }
        /// <summary>
        /// IsCheckPlaceholder raises this with no arguments. Subscribers decide what to check.
        /// </summary>
        public event Action EventTriggerPlaceHolder;
        private void IsCheckPlaceholder()
        {
            EventTriggerPlaceHolder?.Invoke();
        }

        // Handle New Conversation
        public string ConversationId
        {
            get { return _conversationId; }
            set
            {
                _conversationId = value;
                OnPropertyChanged(nameof(ConversationId));
            }
        }

        public Visibility QuotaMessageVisibility
        {
            get { return _quotaMessageVisibility; }
            set
            {
                if (_quotaMessageVisibility != value)
                {
                    _quotaMessageVisibility = value;
                    OnPropertyChanged(nameof(QuotaMessageVisibility));
                }
            }
        }

        public string QuotaMessage
        {
            get { return _quotaMessage; }
            set
            {
                if (_quotaMessage != value)
                {
                    _quotaMessage = value;
                    OnPropertyChanged(nameof(QuotaMessage));
                }
            }
        }

        public ChatHistoryInfoModel ConversationModel { get; set; }

        private bool IsNewConversation { get; set; }

        public ICommand NewConversationCommand_Click
        {
            get
            {
                return new DelegateCommand(
                () =>
                {
                    InitNewConversationAsync();
                });
            }
        }

        /// <summary>
        /// The steps run in order: block auto-scroll, mark history processing, clear the chat,
        /// cancel any running response, show the new-chat screen, check quota, clear the input, get
        /// a new conversation id from the service, pass it to the chat service without awaiting,
        /// then restore scrolling.
        /// </summary>
        public async Task InitNewConversationAsync()
        {
            RichTextBoxBehavior.DisableScrollToEnd(true);

            isProcessHistory = true;

            // IsNewConversation is set here and is not cleared anywhere in this method.
            IsNewConversation = true;
            ClearChatHistory();
            if (isAiResponding)
            {
                CancelResponse();
            }
            SetActiveNewChatScreen(true);

            if (!await IsCheckQuotaAsync(false))
            {
                // The quota message is only shown here. A passing check does not hide a message
                // shown earlier.
                QuotaMessageVisibility = Visibility.Visible;
                QuotaMessage = "You have reached the quota limit. Please contact your administrator to increase your quota.";
            }

            SetActiveButtonRelatedQuestion(false);

            HumanMessage = "";
            NewConversationModel model = await _newConversationService.InitNewConversation();
            ConversationId = model.Id;
            _chatService.ChangeConversationIdAsync(ConversationId);
            isProcessHistory = false;

            RichTextBoxBehavior.DisableScrollToEnd(false);
        }

        /// <summary>
        /// createdAt is reset to 0 along with the document blocks. PropertyChanged is raised
        /// directly because Blocks.Clear does not go through the Document setter.
        /// </summary>
        private void ClearChatHistory()
        {
            createdAt = 0;
            Document.Blocks.Clear();
            OnPropertyChanged(nameof(Document));
        }

        /// <summary>
        /// Closing the history panel only disables it. The event arguments are not used.
        /// </summary>
        public async void LoadPromptSuggestionTheFist(object sender, ConversationHistoryEventArgs e)
        {
            SetIsEnableHistoryConversation(false);
        }

        /// <summary>
        /// If a response is streaming, PAUSE_STREAMING with chatMessageId is sent, followed by a
        /// 600 ms wait before the chat is cleared. The conversation id is set before the history
        /// loads, while the chat service is told only afterwards. The final quota check is not
        /// awaited. Exceptions are caught because this is async void.
        /// </summary>
        private async void LoadHistoryConversationById(object sender, ConversationHistoryEventArgs e)
        {
            try
            {
                RichTextBoxBehavior.DisableScrollToEnd(true);

                ConversationId = e.selectedConvId;
                createdAt = 0;
                isProcessHistory = false;

                if (isAiResponding)
                {
                    PauseStreamingRequest pauseStreamingRequest = new PauseStreamingRequest(chatMessageId);
                    await _socketClient.EmitAsync("PAUSE_STREAMING", pauseStreamingRequest.ToJson());
                    await Task.Delay(600);
                }
                isCanceled = true;
                if (BtnCancelResponseState == Visibility.Visible)
                {
                    BtnCancelResponseState = Visibility.Collapsed;
                    BtnSendMessageState = Visibility.Visible;
                }

                SetIsEnableHistoryConversation(false);
                StopAppendMessageCancellation();

                ResetVariable();

                ClearChatHistory();
                SetActiveChatScreen(true);
                SetActiveButtonRelatedQuestion(false);
                RichTextBoxBehavior.DisableScrollToEnd(false);
                await LoadHistoryAsync(e.selectedConvId);
                _chatService.ChangeConversationIdAsync(ConversationId);
                IsCheckQuotaAsync(false);
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        public ICommand HistoryConvetsationCommand
        {
            get
            {
                return new DelegateCommand(
                () =>
                {
                    HistoryConversationAction();
                });
            }
        }

        private void HistoryConversationAction()
        {
            SetIsEnableHistoryConversation(true);
        }

        /// <summary>
        /// Handlers are called without awaiting. LoadHistoryConversationById catches its own
        /// exceptions, and InitNewConversationAsync runs as a fire-and-forget task.
        /// </summary>
        private async void HandleEventConversationHistory(object sender, ConversationHistoryEventArgs e)
        {
            switch (e.EventType)
            {
                case ConversationHistoryEventArgs.ConversationHistoryType.LoadHistoryConversation:
                    LoadHistoryConversationById(sender, e);
                    break;

                case ConversationHistoryEventArgs.ConversationHistoryType.CloseHistoryConversation:
                    LoadPromptSuggestionTheFist(sender, e);
                    break;
                case ConversationHistoryEventArgs.ConversationHistoryType.NewConversation:
                    InitNewConversationAsync();
                    break;

                default:
                    break;
            }
        }

        //New Chat
        private bool isConfirm { get; set; }
        public bool IsConfirm
        {
            get { return isConfirm; }
            set
            {
                if (isConfirm != value)
                {
                    isConfirm = value;
                    OnPropertyChanged(nameof(IsConfirm));
                }
            }
        }

        public ICommand CancelNewConversationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CancelNewConversationAction();
                });
            }
        }

        private void CancelNewConversationAction()
        {
            SetActiveConfirmNewConversation(false);
        }

        public ICommand CreateNewConversationCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    CreateNewConversationAction();
                });
            }
        }

        /// <summary>
        /// InitNewConversationAsync is not awaited, so the button states are reset as soon as it
        /// first yields, before the new conversation id arrives.
        /// </summary>
        private void CreateNewConversationAction()
        {
            SetActiveConfirmNewConversation(false);
            InitNewConversationAsync();
            BtnCancelResponseState = Visibility.Collapsed;
            BtnSendMessageState = Visibility.Visible;
        }

        // handle FeedBack Model
        public FeedBackModel FeedBackResponseModel { get; set; }

        // Upload Image
        public string UploadedImageName
        {
            get { return _uploadedImageName; }

            set
            {
                _uploadedImageName = value;
                OnPropertyChanged(nameof(UploadedImageName));
            }
        }

        public string FullUploadedImageName
        {
            get { return _fullUploadedImageName; }

            set
            {
                _fullUploadedImageName = value;
                OnPropertyChanged(nameof(FullUploadedImageName));
            }
        }

        public string UploadedImagePath { get; set; } = null;

        public bool IsImageUploaded
        {
            get { return isImageUploaded; }
            set
            {
                isImageUploaded = value;
                OnPropertyChanged(nameof(IsImageUploaded));
            }
        }

        public Visibility ShowMessage
        {
            get { return _showMessage; }
            set
            {
                _showMessage = value;
                OnPropertyChanged(nameof(ShowMessage));
            }
        }

        public Visibility ShowMessageSuccess
        {
            get { return _showMessageSuccess; }
            set
            {
                _showMessageSuccess = value;
                OnPropertyChanged(nameof(ShowMessageSuccess));
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public string AiMessage
        {
            get { return _aiMessage; }
            set
            {
                _aiMessage = value;
                OnPropertyChanged(nameof(AiMessage));
            }
        }

        public string UserMessage
        {
            get { return _userMsg; }
            set
            {
                _userMsg = value;
                OnPropertyChanged(nameof(UserMessage));
            }
        }

        public string FeedBackType
        {
            get { return _feedBackType; }
            set
            {
                _feedBackType = value;
                OnPropertyChanged(nameof(FeedBackType));
            }
        }

        public string MessageFeedBack
        {
            get { return _messageFeedBack; }
            set
            {
                _messageFeedBack = value;
                OnPropertyChanged(nameof(MessageFeedBack));
            }
        }

        /// <summary>
        /// The feedback commands are checked in a fixed order, and the first match wins. The
        /// command text is removed from HumanMessage and the rest trimmed: "/feedback_bug crash on
        /// save" gives type feedbackReportBug and text "crash on save". Any other text hides the
        /// upload button and removes the image.
        /// </summary>
        private async void ShowButtonUploadImage(string humanMessage)
        {
            if (humanMessage.Contains("/feedback_bug"))
            {
                FeedBackType = "feedbackReportBug";
                UploadImageVisibility = Visibility.Visible;
                MessageFeedBack = HumanMessage.Replace("/feedback_bug", string.Empty).Trim();
            }
            else if (humanMessage.Contains("/feedback_feature"))
            {
                FeedBackType = "feedbackFeatureRequest";
                UploadImageVisibility = Visibility.Visible;
                MessageFeedBack = HumanMessage.Replace("/feedback_feature", string.Empty).Trim();
            }
            else if (humanMessage.Contains("/feedback_comments"))
            {
                FeedBackType = "feedbackGeneralComments";
                UploadImageVisibility = Visibility.Visible;
                MessageFeedBack = HumanMessage.Replace("/feedback_comments", string.Empty).Trim();
            }
            else if (humanMessage.Contains("/feedback_support_ticket"))
            {
                FeedBackType = "feedbackSupportTicket";
                UploadImageVisibility = Visibility.Visible;
                MessageFeedBack = HumanMessage.Replace("/feedback_support_ticket", string.Empty).Trim();
            }
            else
            {
                UploadImageVisibility = Visibility.Collapsed;
                RemoveImageAction();
            }
        }

        /// <summary>
        /// Each read builds a new command that runs UploadImageAction.
        /// </summary>
        public ICommand UploadImageCommand
        {
            get
            {
                return new DelegateCommand(
            () =>
            {
                UploadImageAction();
            });
            }
        }
    }
}
