/*
 * Runs the inline chat popup. The user's question is sent over a Socket.IO client, and the reply
 * is drawn into a WPF FlowDocument. SendMessageInline checks login and the socket, fetches
 * conversation and message ids, and appends the question header with a "Thinking..." paragraph. It
 * then emits SEND_MESSAGE and starts a 6-second fallback that re-authenticates and sends again
 * unless the shared ctsTriggerChat is cancelled first. Replies come back through
 * InlineChatEventHandler as SendSocket events, which cancel the fallback and pass the text to
 * ParseMessage and DisplayMessage on the dispatcher. CancelResponse cancels the same fallback,
 * emits STOP_STREAMING and removes the pending paragraphs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Norlelio.Docify.Application.Data.Entity.CancelResponse;
using Norlelio.Docify.Application.Data.Entity.SendMessage;
using System.Windows.Input;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Microsoft.VisualStudio.PlatformUI;
using Norlelio.Docify.Application.Data.Entity.InlineChat;
using SocketIOClient;
using System.Threading;
using System.Linq;
using Mapster;
using Norlelio.Docify.Application.Data.Entity.ClientAuthenticate;
using System.Threading.Tasks;
using NLog;

namespace Norlelio.Docify.CodeVistaNet
{
    public class InlineChatViewModel : INotifyPropertyChanged
    {
        Logger _logger;

        /// <summary>
        /// Null when the parameterless constructor is used, so the close and logout paths reach it
        /// through ?.
        /// </summary>
        private readonly InlineChatAdornment _inlineChatAdornment;
        /// <summary>
        /// Static, so one flag is shared by every instance; while it is true, replacing Document
        /// raises PropertyChanged.
        /// </summary>
        private static bool IsAutoRefreshView = true;

        private readonly ILogging _loggingService;

        /// <summary>
        /// Taken only around adding keyword runs in DisplayMessage.
        /// </summary>
        private object _itemsLockDoc = new object();

        private readonly ILogin _loginService;

        private bool isLogined;

        private readonly IUserUseCase _userService;
        public UserInfoModel UserProfile { get; set; }

        /// <summary>
        /// Comes from the tool window view model and is replaced in SendMessageInline when it is
        /// null or disconnected.
        /// </summary>
        private SocketIO _socketClient;

        /// <summary>
        /// Paragraph names that CancelResponse searches for; Processing marks the "Thinking..."
        /// paragraph.
        /// </summary>
        private const string Processing = "Processing";
        private const string ProcessingHeader = "ProcessingHeader";

        private string _humanMessageInline = string.Empty;

        public string HumanMessageInline
        {
            get { return _humanMessageInline; }
            set { _humanMessageInline = value; OnPropertyChanged(nameof(HumanMessageInline)); }
        }

        /// <summary>
        /// Rebuilt on each send; StartTriggerChatFailed resends this same object after changing
        /// only its MessageId.
        /// </summary>
        private InlineChatRequest inlineChatRequest;

        private SendMessageRequest sendMessageRequest;

        private FlowDocument _document = new FlowDocument();
        /// <summary>
        /// Holds the latest "Thinking..." paragraph. HandleData ignores replies while it is null,
        /// and it is not set back to null in this class, so after the first send every later reply
        /// is drawn.
        /// </summary>
        private Paragraph _paragraph;

        public FlowDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                // Raises the change only for a different instance, and only while the static
                // IsAutoRefreshView is true.
                if (_document != value)
                {
                    _document = value;
                    if (IsAutoRefreshView)
                        OnPropertyChanged(nameof(Document));
                }
            }
        }
        /// <summary>
        /// Starts as the enum default, Visibility.Visible, so the send button shows while the
        /// cancel button starts collapsed.
        /// </summary>
        private Visibility _btnSendMessageState;

        public Visibility BtnSendMessageState
        {
            get { return _btnSendMessageState; }
            set
            {
                _btnSendMessageState = value;
                OnPropertyChanged(nameof(BtnSendMessageState));
            }
        }

        private Visibility _btnCancelResponseState = Visibility.Collapsed;
        public Visibility BtnCancelResponseState
        {
            get { return _btnCancelResponseState; }
            set
            {
                _btnCancelResponseState = value;
                OnPropertyChanged(nameof(BtnCancelResponseState));
            }
        }
        private readonly IChatUserCase _chatService;

        private string _conversationId;
        public string ConversationId
        {
            get { return _conversationId; }
            set
            {
                _conversationId = value;
                OnPropertyChanged(nameof(ConversationId));
            }
        }

        private MyToolWindowViewModel _myToolWindowViewModel;

        private readonly InlineChatEventHandler _inlineChatEventHandler;

        /// <summary>
        /// Blocks a second SendInlineChatRequestAsync while one is still awaiting its emit.
        /// </summary>
        private bool isProcessing = false;

        /// <summary>
        /// Id of the message in flight; the fallback resend replaces it with a fresh id.
        /// </summary>
        private string chatMessageId = string.Empty;

        CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Static, so all instances share it. It is replaced on each send and cancelled when a
        /// reply arrives or the user cancels, and only its token stops the fallback resend.
        /// </summary>
        static CancellationTokenSource ctsTriggerChat;

        /// <summary>
        /// Compared after lowercasing and trimming, so "Public" also matches; repeated entries do
        /// not change the Contains result.
        /// </summary>
        private string[] keywords = { "public", "private", "void", "using", "static", "class", "string", "using", "class", "string", "class", "class", "function", "enum", "interface", "internal", "internal", "namespace", "new", "override", "public", "ref", "console", "if", "else", "switch", "case", "break", "continue", "while", "for" };

        /// <summary>
        /// Compared exactly and case-sensitively with the first line of a fenced block.
        /// </summary>
        private string[] languages = new string[] { "xaml", "csharp", "java", "javascript", "html", "css", "xml", "json", "cpp", "kotlin", "php", "python", "ruby", "rust", "typescript", "sql", "c", "sh", "shell", "aspx" };

        public InlineChatViewModel()
        {

        }
        /// <summary>
        /// Resolves the services, subscribes to inline chat events and loads the user profile by
        /// blocking on .Result, so UserProfile is filled before any command runs.
        /// </summary>
        public InlineChatViewModel(InlineChatAdornment inlineChatAdornment)
        {
            _inlineChatAdornment = inlineChatAdornment;
            //implements ILogging to show what event user interacted with extension.
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _userService = ServiceLocator.Resolve<IUserUseCase>();
            _loginService = ServiceLocator.Resolve<ILogin>();
            _chatService = ServiceLocator.Resolve<IChatUserCase>();
            _socketClient = MyToolWindowViewModel.Instance.GetSocketClient();
            _inlineChatEventHandler = ServiceLocator.Resolve<InlineChatEventHandler>();
            _inlineChatEventHandler.InlineChatEvent += HandleEventInlineChat;
            _myToolWindowViewModel = MyToolWindowViewModel.Instance;
            _cancellationTokenSource = new CancellationTokenSource();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            UserProfile = _userService.GetUserInfo(true, null).Result;
        }

        /// <summary>
        /// A new DelegateCommand is created each time the property is read.
        /// </summary>
        public ICommand CloseInlineChat => new DelegateCommand(() => ExecuteClosePopup());

        private void ExecuteClosePopup()
        {
            // The inserted line comes from the adornment's static state, not from this instance.
            int lineNumber = InlineChatAdornment.InlineChatState.InsertedLineNumber;
            _inlineChatAdornment?.CloseInlineChatTagger(lineNumber);
        }

        public ICommand ActionSendMessageInline => new DelegateCommand(() => SendMessageInline());

        /// <summary>
        /// Handles the Send click. The awaits run in order: login check, socket reconnect if
        /// needed, conversation id, message id, then the request. Any exception is only logged.
        /// </summary>
        private async void SendMessageInline()
        {
            try
            {
                isLogined = await _loginService.IsLogined(true);

                if (isLogined)
                {
                    // StartInlineChatAsync reconnects through the tool window, and the client is
                    // read again afterwards because it may be a new object.
                    if (_socketClient == null || _socketClient.Connected == false)
                    {
                        await _myToolWindowViewModel.StartInlineChatAsync();                       
                        _socketClient = _myToolWindowViewModel.GetSocketClient();
                    }
                    RichTextBoxBehavior.DisableScrollToEnd(false);
                    // Both ids are fetched before the blank-input check, so they are requested
                    // even when the message is then rejected.
                    ConversationId = await _chatService.GetConversationIdAsync();
                    chatMessageId = await _chatService.GetMessageIdAsync(ConversationId);

                    // Blank input stops here with a message box, and the send and cancel buttons
                    // keep their current state.
                    if (string.IsNullOrEmpty(HumanMessageInline) || string.IsNullOrWhiteSpace(HumanMessageInline))
                    {
                        MessageBox.Show("Please provide message.");
                        return;
                    }
                    _loggingService.LogEvent("Microsoft Visual studio 2022", "CHAT_INLINE", "CLICK_SEND_CHAT_INLINE", null);
                    // Shows the cancel button while the reply is pending; the SendSocket event or
                    // CancelResponse switches the buttons back.
                    BtnSendMessageState = Visibility.Collapsed;
                    BtnCancelResponseState = Visibility.Visible;
                    // This must run before SendInlineChatRequestAsync and before HumanMessageInline is
                    // cleared. Both read the current input, and with blank input no header or
                    // "Thinking..." paragraph is added.
                    HandleProcessingMessage(UserProfile.Username);
                    // Awaits only the emit, not the reply, which arrives later through
                    // HandleEventInlineChat.
                    await SendInlineChatRequestAsync();
                    // Clear user input
                    HumanMessageInline = string.Empty;
                }
                else
                {
                    MessageBox.Show("Please login.");
                }
            }
            catch (Exception ex)
            {
                 _logger.Error(ex);
            }
        }
        private async Task SendInlineChatRequestAsync()
        {
            // A call made while a previous emit is still pending returns without sending anything.
            if (isProcessing)
            {
                return;
            }
            isProcessing = true;
            try
            {
                inlineChatRequest = new InlineChatRequest();
                // Adapt replaces the object created just above with one mapped from the user
                // profile, and the fields below are then set on that mapped object.
                inlineChatRequest = UserProfile.Adapt<InlineChatRequest>();

                inlineChatRequest.UserId = UserProfile.Id;
                inlineChatRequest.Content.HumanMessage = HumanMessageInline;
                inlineChatRequest.Content.PageContent = InlineChatAdornment.InlineChatState.SelectedCode;
                inlineChatRequest.MessageId = chatMessageId;

                // Matches anywhere and ignores case, so "explain /WEB_SEARCH this" also sets
                // IsSearchBefore; the marker stays inside HumanMessage.
                if (HumanMessageInline.IndexOf("/web_search", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    inlineChatRequest.IsSearchBefore = true;
                }

                inlineChatRequest.IncludeHistory = UserProfile.ExtensionConfig.EnablePreviousMessage;

                // Source is set only when code was selected in the editor.
                if (!string.IsNullOrEmpty(inlineChatRequest.Content.PageContent))
                {
                    inlineChatRequest.Content.Source = "snippet_code";
                }

                // This has to come before StartTriggerChatFailed, which reads ctsTriggerChat's
                // token.
                ctsTriggerChat = _myToolWindowViewModel.SetCtsTriggerInlineChat();
                _cancellationTokenSource = new CancellationTokenSource();

                // StartTriggerChatFailed is async void, so it runs up to its Task.Delay and
                // returns, and the timer is already running when SEND_MESSAGE is emitted.
                StartTriggerChatFailed(); // If cannot get response in 6s trigger send message again.
                await _socketClient.EmitAsync("SEND_MESSAGE", Norlelio.Docify.Application.Data.Entity.InlineChat.Serialize.ToJson(inlineChatRequest));
                return;
            }
            catch (Exception)
            {
                // Exceptions here are swallowed; the buttons stay as SendMessageInline set them
                // until a reply or cancel arrives.
                return;
            }
            finally
            {
                // Reset in finally, so a failed emit does not block later sends.
                isProcessing = false;
            }

        }

        /// <summary>
        /// Waits 6000 ms on the token of ctsTriggerChat. If the wait completes, it fetches a fresh
        /// message id, re-authenticates, waits 300 ms and emits SEND_MESSAGE. Any other failure is
        /// logged.
        /// </summary>
        private async void StartTriggerChatFailed()
        {
            try
            {
                Console.WriteLine("Waiting for 3 seconds...");

                // Wait for 6 seconds, cancelable via ctsTriggerChat
                await Task.Delay(6000, ctsTriggerChat.Token);

                // If not canceled, send the message again
                inlineChatRequest.MessageId = await _chatService.GetMessageIdAsync(ConversationId);
                // Kept in chatMessageId so that CancelResponse stops the message sent again.
                chatMessageId = inlineChatRequest.MessageId;
                // Credentials are fetched again, and CLIENT_AUTH is emitted before the resend,
                // with the 300 ms pause between the two emits.
                var authClient = await _loginService.CurrentUserCredential(false);
                var auth = authClient.Adapt<ClientAuthRequest>();
                auth.userId = UserProfile.Id;
                // auth socket                                       
                await _socketClient.EmitAsync("CLIENT_AUTH", Norlelio.Docify.Application.Data.Entity.ClientAuthenticate.Serialize.ToJson(auth));
                // wait 300ms for socket transmitting
                await Task.Delay(300);
                await _socketClient.EmitAsync("SEND_MESSAGE", Norlelio.Docify.Application.Data.Entity.InlineChat.Serialize.ToJson(inlineChatRequest));

                Console.WriteLine("Task executed after 3 seconds.");
            }
            catch (OperationCanceledException)
            {
                // This is the normal path when a reply or CancelResponse cancelled ctsTriggerChat
                // within the 6 seconds.
                Console.WriteLine("Task was canceled before completion.");
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }



        /// <summary>
        /// Has no awaits, so it finishes before SendMessageInline continues. Blank input adds
        /// nothing and leaves _paragraph unchanged.
        /// </summary>
        private async void HandleProcessingMessage(string userName)
        {
            if (!string.IsNullOrEmpty(HumanMessageInline) && !string.IsNullOrWhiteSpace(HumanMessageInline))
            {
                //Add user message to flowDocument
                Document.Blocks.Add(ResponseMessageHeader(HumanMessageInline, userName));
                // Kept in _paragraph so HandleData can remove it once the reply is drawn, and
                // named Processing for CancelResponse.
                _paragraph = new Paragraph()
                {
                    Name = Processing,
                    Margin = new Thickness(10, 5, 5, 0)
                };
                _paragraph.Inlines.Add(new Run("Thinking..."));
                Document.Blocks.Add(_paragraph);
            }
        }
        private async void HandleEventInlineChat(object sender, InlineChatEventArgs e)
        {
            {
                // Only SendSocket and Close are handled; other event types are ignored.
                switch (e.EventType)
                {
                    case InlineChatTypeEvent.SendSocket:
                        // The reply came, so the 6-second resend is not needed.
                        ctsTriggerChat.Cancel();
                        // HandleData is async void and is not awaited, so the buttons switch back
                        // before the reply is drawn on the dispatcher.
                        HandleData(e.Content);
                        BtnSendMessageState = Visibility.Visible;
                        BtnCancelResponseState = Visibility.Collapsed;
                        break;
                    case InlineChatTypeEvent.Close:
                        // Close asks the adornment to log out at the inserted line.
                        Logout();
                        break;
                }
            }
        }
        private void Logout()
        {
            int lineNumber = InlineChatAdornment.InlineChatState.InsertedLineNumber;
            _inlineChatAdornment?.Logout(lineNumber);
        }

        /// <summary>
        /// Drawing runs through the application dispatcher because FlowDocument blocks belong to
        /// the UI thread.
        /// </summary>
        private async void HandleData(string content)
        {
            if (_paragraph != null)
            {
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // Handle data received from socket client
                    DisplayMessage(ParseMessage(content));

                    // Checked first because CancelResponse or an earlier reply may already have
                    // removed the paragraph.
                    if (Document.Blocks.Contains(_paragraph)) // Because this _paragraph contains Thinking...
                    {
                        Document.Blocks.Remove(_paragraph);
                    }
                });
            }
        }

        public ICommand ActionCancelResponse => new DelegateCommand(() => CancelResponse());

        /// <summary>
        /// Stops the pending reply. Any exception is silently ignored, and then the buttons may not
        /// switch back.
        /// </summary>
        private async void CancelResponse()
        {
            try
            {
                // A cancelled reply is not sent again by the 6-second fallback.
                ctsTriggerChat.Cancel();
                // Uses chatMessageId, which the fallback resend may have replaced, so the stop
                // request targets the latest message.
                var cancelRequest = new CancelResponseRequest(UserProfile.Id, chatMessageId);
                await _socketClient.EmitAsync("STOP_STREAMING", Norlelio.Docify.Application.Data.Entity.CancelResponse.Serialize.ToJson(cancelRequest));
                await Task.Delay(300); // Wait 300ms to let socket emit send to server.

                BtnCancelResponseState = Visibility.Collapsed;
                BtnSendMessageState = Visibility.Visible;

                // LastOrDefault removes only the newest paragraph with each name, leaving earlier
                // turns in the document.
                var paragraphHeaderProcessing = Document.Blocks.OfType<Paragraph>().LastOrDefault(x => x.Name == ProcessingHeader);
                if (paragraphHeaderProcessing != null)
                {
                    Document.Blocks.Remove(paragraphHeaderProcessing);
                }
                var paragraph = Document.Blocks.OfType<Paragraph>().LastOrDefault(x => x.Name == Processing);
                if (paragraph != null)
                {
                    Document.Blocks.Remove(paragraph);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the block for the question, stacked top to bottom: user name in bold blue, the
        /// message text, then a "CodeVista" label heading the reply that follows.
        /// </summary>
        private BlockUIContainer ResponseMessageHeader(string humanMessageInline, string userName)
        {
            var container = new BlockUIContainer();
            var border = new Border
            {
                Padding = new Thickness(5),
            };
            var stackPanel = new StackPanel() { Orientation = Orientation.Vertical, };
            var headerPanel = new WrapPanel() { Orientation = Orientation.Horizontal, };
            var labelUserName = new Label { Content = userName, FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#4B73D8") };
            stackPanel.Children.Add(labelUserName);
            var labelCodeVista = new Label { Content = "CodeVista", FontWeight = FontWeights.Bold, Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#4B73D8") };
            headerPanel.Children.Add(labelCodeVista);
            var labelHumanMessage = new Label { Content = humanMessageInline, FontSize = 12 };
            stackPanel.Children.Add(labelHumanMessage);
            stackPanel.Children.Add(headerPanel);
            border.Child = stackPanel;
            container.Child = border;
            return container;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Splits a reply on ``` or ~~~ fences into blocks numbered from 1, where the pieces
        /// alternate between text and code. For example, "Hi\n```csharp\nint x;\n```\nBye" becomes
        /// the text "Hi", the code "\nint x;" with header csharp, and the text "\nBye".
        /// </summary>
        public ParseMessage ParseMessage(string message)
        {
            ParseMessage parseMessages = new ParseMessage();
            // StringSplitOptions.None keeps empty pieces, so the text and code alternation stays
            // aligned even with adjacent fences.
            var parseMsgs = message.Split(new string[] { "```", "~~~" }, StringSplitOptions.None);
            BlockMessage block;
            int index = 1;
            bool isCodeBlock = false;
            foreach (string item in parseMsgs)
            {
                block = new BlockMessage();
                block.Index = index;
                if (isCodeBlock)
                {
                    block.TypeOfMessage = BlockMessageType.Code;

                    // The header is the text before the first "\n", or empty when the piece has no
                    // newline.
                    int newLineIndex = item.IndexOf("\n");
                    var header = newLineIndex >= 0 ? item.Substring(0, newLineIndex) : string.Empty;
                    // The match is exact, so "CSharp" or a line ending in "\r" is not recognised
                    // and the header line stays inside Content.
                    if (languages.Contains(header))
                    {
                        block.Header = header;
                        // The header is cut after TrimEnd, so the leading newline stays;
                        // "csharp\nint x;\n" gives "\nint x;".
                        block.Content = item.TrimEnd().Substring(header.Length);
                    }
                    else
                    {
                        block.Content = item.TrimEnd();
                    }
                }
                else
                {
                    block.Content = item.TrimEnd();
                    block.TypeOfMessage = BlockMessageType.Text;
                }
                // The piece after an unmatched fence is treated as code through to the end of the
                // message.
                isCodeBlock = !isCodeBlock;
                parseMessages.ParseMessages.Add(block);
                index += 1;
            }
            return parseMessages;
        }

        /// <summary>
        /// Set for each code line in DisplayMessage; it marks the whole line as a comment.
        /// </summary>
        bool isCommentLine = false;
        /// <summary>
        /// Insertion point for DisplayMessage; it is assigned only in its else branch.
        /// </summary>
        private Block lastBlock = null;

        /// <summary>
        /// Turns each parsed block into a Paragraph. Text gets light markdown: ### headings,
        /// `inline code` and **bold**. Code gets keyword and comment colouring, and the result is
        /// added to Document.
        /// </summary>
        public void DisplayMessage(ParseMessage parseMessage)
        {
            Paragraph section;
            BlockUIContainer headerBlock = null;
            foreach (var block in parseMessage.ParseMessages)
            {
                headerBlock = null;
                section = new Paragraph();
                switch (block.TypeOfMessage)
                {
                    case BlockMessageType.Text:
                        foreach (string line in block.Content.EachLine())
                        {
                            // A heading line gets a bold caption-size run and, because of
                            // continue, no LineBreak after it.
                            if (line.StartsWith("###"))
                            {
                                // Replace removes every "###" in the line, not just the leading
                                // one.
                                section.Inlines.Add(new Run($"{line.Replace("###", "")}") { Background = Brushes.Transparent, FontWeight = FontWeights.Bold, FontSize = System.Windows.SystemFonts.CaptionFontSize });
                                continue;
                            }
                            foreach (string word in line.Split(' '))
                            {
                                // Backticks are checked before asterisks, so "`**x**`" is shown
                                // orange with its asterisks kept.
                                if (word.Contains("`"))
                                {
                                    section.Inlines.Add(new Run(word.Replace("`", "")) { Foreground = Brushes.Orange, FontWeight = FontWeights.Normal });
                                    section.Inlines.Add(new Run(" ") { Foreground = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                }
                                else
                                {
                                    if (word.Contains("**"))
                                    {
                                        // All asterisks in the word are removed, so "**a*b**"
                                        // shows as bold "ab".
                                        section.Inlines.Add(new Run($"" + word.Replace("*", "") + " ") { Background = Brushes.Transparent, FontWeight = FontWeights.Bold });
                                    }
                                    else
                                        section.Inlines.Add(new Run($"{word} ") { Background = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                }
                            }

                            section.Inlines.Add(new LineBreak());
                        }
                        break;
                    case BlockMessageType.Code:
                        // Insert code
                        section = new Paragraph();
                        section.Background = Brushes.LightGray;
                        section.BorderBrush = Brushes.Black; // Change the border color
                        section.Foreground = Brushes.Black;
                        section.Padding = new Thickness(10, 0, 10, 0);
                        // This first value is overwritten by the per-line check below before it is
                        // read.
                        if (block.Content.TrimStart().StartsWith("//"))
                        {
                            isCommentLine = true;
                        }
                        else
                        {
                            isCommentLine = false;
                        }
                        
                        foreach (string line in block.Content.EachLine())
                        {
                            int index = line.IndexOf("//");
                            if (index >= 0 && (index == 0 || Char.IsWhiteSpace(line[index - 1])))
                            {
                                isCommentLine = true;
                            }
                            else
                            {
                                isCommentLine = false;
                            }
                            foreach (string word in line.Split(' '))
                            {
                                if (isCommentLine)
                                {
                                    section.Inlines.Add(new Run(word + " ") { Foreground = Brushes.Green, Background = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                }
                                else
                                {
                                    // The word has already been split on spaces, so each part
                                    // equals the word, and an empty word becomes a single space
                                    // run.
                                    foreach (string part in word.Split(' '))
                                    {
                                        if (keywords.Contains(part.ToLower().Trim()))
                                            lock (_itemsLockDoc)
                                            {
                                                section.Inlines.Add(new Run($"{part} ") { Foreground = Brushes.Blue, FontWeight = FontWeights.Normal });
                                                continue;
                                            }
                                        if (part.Length > 0)
                                        {
                                            section.Inlines.Add(new Run($"{part} ") { Background = Brushes.Transparent, Foreground = Brushes.Black, FontWeight = FontWeights.Normal });
                                        }
                                        else
                                        {
                                            // Consecutive spaces produce empty parts, and each one
                                            // is rendered as a single space, so "    int" keeps
                                            // four spaces of indentation.
                                            section.Inlines.Add(new Run($" ") { Background = Brushes.Transparent, Foreground = Brushes.Black, FontWeight = FontWeights.Normal });
                                        }
                                    }
                                }
                            }
                            section.Inlines.Add(new LineBreak());
                        }
                        break;
                }
                // While lastBlock is null, each section is appended to the end of the document
                // with this margin.
                if (lastBlock == null)
                {
                    // Add the first block
                    section.Margin = new Thickness(10, 5, 5, 10);
                    Document.Blocks.Add(section);
                }
                else
                {
                    if (headerBlock != null)
                    {
                        Document.Blocks.InsertAfter(lastBlock, headerBlock);
                        lastBlock = headerBlock;
                    }
                    // The section's inlines are copied into a new paragraph, placed after
                    // lastBlock, and that paragraph becomes the next insertion point.
                    var newParagraph = new Paragraph();

                    // Add paragraph backgorund
                    newParagraph.Inlines.AddRange(section.Inlines.ToList());
                    newParagraph.Background = section.Background;
                    newParagraph.Padding = section.Padding;

                    Document.Blocks.InsertAfter(lastBlock, newParagraph);
                    lastBlock = newParagraph;
                }
            }
        }
    }
}
