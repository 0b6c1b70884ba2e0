/*
 * Implements the actions attached to each chat response in the tool window, along with the view
 * model's lazily cached properties, its singleton access and its field defaults. Cross-checking
 * sends a stored answer to the cross-check use case and writes the returned citations into
 * Document. Copying and replacing code read the text from the Paragraph that follows a button's
 * header container. Rating toggles the like and dislike icons. Failures from these handlers go to
 * ExceptionHandler, which logs them and, for domain errors, switches screens by error code.
 * Several handlers guard against re-entry with shared boolean flags that their finally blocks
 * clear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.VisualStudio.PlatformUI;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Text.Editor;
using Mapster;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.VisualStudio.Shell;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.Logging.Model;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Community.VisualStudio.Toolkit;
using Task = System.Threading.Tasks.Task;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.CrossCheck.UseCase;
using Newtonsoft.Json;
using Norlelio.Docify.Domain.CrossCheck.Model;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.CodeVistaNet;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.CodeVistaNet.EventBroker;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.CodeVistaNet.EventBroker.UpdateFileStatus;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.NewConversation.UseCase;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Guarded by a quota check and by isCrossCheckInProgress. The finally block clears that
        /// flag and re-enables sending, so a failing call still leaves the input usable.
        /// </summary>
        private async void BtnCrossCheckResponse_Click(object sender, EventArgs e)
        {
            RelatedQuestionVisibility = Visibility.Collapsed;
            RichTextBoxBehavior.DisableScrollToEnd(false);
            // When the quota check fails, the handler returns before any flag is set, so nothing
            // needs resetting.
            if (!await IsCheckQuotaAsync(false)) return;

            // isCrossCheckInProgress is set just below and cleared only in finally, so a click
            // during a running cross-check shows the busy message and sends nothing.
            if (isCrossCheckInProgress)
            {
                Message = "CodeVista is still busy working on your previous request";
                await CheckAndShowMessage();
                return;
            }

            SendMessageIsEnabled = false;
            isCrossCheckInProgress = true;
            // Only the CLICK_CROSS_CHECK event type looks up a stored answer. For any other event
            // type the request is still sent, with PrevAnswer left as an empty string.
            var eventType = GetEventType(sender);
            string answer = string.Empty;

            if (eventType == "CLICK_CROSS_CHECK")
            {
                // The button's Tag is an index into the responses stored under its DataContext id.
                // For example, DataContext "abc" with Tag 1 reads ContentResponses["abc"][1].
                if (sender is Button crossCheckButton && crossCheckButton.Tag is int responseIndex)
                {
                    var contentId = crossCheckButton.DataContext as string;
                    if (contentId != null && ContentResponses.TryGetValue(contentId, out var responseList))
                    {
                        answer = responseList[responseIndex];
                    }
                }
            }

            // The "Cross checking..." placeholder is shown while the call runs. It is removed
            // right after the call returns, before the result is inspected.
            Document.Blocks.Add(ResponseMessageHeader(DateTime.Now));
            var crossCheckingParagraph = new Paragraph(new Run("Cross checking..."));
            Document.Blocks.Add(crossCheckingParagraph);
            // The result count is fixed at 3, and ConvId ties the check to the current
            // conversation.
            var crossCheckRequest = new CrossCheckRequestModel
            {
                PrevAnswer = answer,
                NumResults = 3,
                ConvId = ConversationId
            };

            try
            {
                var response = await _crossCheckUseCase.CrossCheck(crossCheckRequest);
                Document.Blocks.Remove(crossCheckingParagraph);

                // Output is rendered and one quota unit charged only when citations come back. A
                // null response or an empty citation list just removes the placeholder and charges
                // nothing.
                if (response?.Data != null && response.Data.Citations.Any())
                {
                    var paragraph = new Paragraph(new Run("This is the result after cross check with Google search\n\n"));

                    foreach (var citation in response.Data.Citations)
                    {
                        string title = citation.Summary;

                        // A citation with a null Summary gets no bullet heading, but its results
                        // are still listed below.
                        if (title != null)
                        {
                            paragraph.Inlines.Add(new LineBreak());
                            paragraph.Inlines.Add(new Run("•  "));
                            var titleRun = new Run(title)
                            {
                                FontSize = 14,
                                FontWeight = FontWeights.Bold
                            };
                            paragraph.Inlines.Add(titleRun);
                            paragraph.Inlines.Add(new LineBreak());
                        }

                        paragraph.Inlines.Add(new LineBreak());

                        // Each result becomes a gray display link, a bold clickable title, and its
                        // snippet followed by a blank line.
                        foreach (var result in citation.Results)
                        {
                            var displayLink = new Run(result.DisplayLink)
                            {
                                Foreground = Brushes.Gray
                            };
                            paragraph.Inlines.Add(displayLink);
                            paragraph.Inlines.Add(new LineBreak());

                            // new Uri throws on a malformed or relative link. The catch then
                            // handles it, so the paragraph is never added and no quota is charged.
                            var hyperlink = new Hyperlink(new Run(result.Title + "\n"))
                            {
                                NavigateUri = new Uri(result.Link),
                                FontWeight = FontWeights.Bold,
                                TextDecorations = null
                            };
                            hyperlink.Foreground = (Brush)new BrushConverter().ConvertFromString("#4daafc");
                            // Only http and https links are opened through the shell. Handled is
                            // set in every case, so the Hyperlink never navigates on its own.
                            hyperlink.RequestNavigate += (linkSender, args) =>
                            {
                                if (args.Uri.Scheme == Uri.UriSchemeHttp || args.Uri.Scheme == Uri.UriSchemeHttps)
                                {
                                    System.Diagnostics.Process.Start(new ProcessStartInfo(args.Uri.AbsoluteUri)
                                    {
                                        UseShellExecute = true
                                    });
                                }
                                args.Handled = true;
                            };

                            paragraph.Inlines.Add(hyperlink);

                            paragraph.Inlines.Add(new Run(result.Snippet + "\n\n"));
                        }
                    }

                    Document.Blocks.Add(paragraph);

                    // The quota is lowered in memory first and then persisted through the user
                    // service.
                    UserProfile.Quota -= 1;
                    await _userService.UpdateProfileStorageAsync(UserProfile);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
            finally
            {
                isCrossCheckInProgress = false;
                SendMessageIsEnabled = true;
            }
        }

        /// <summary>
        /// isBlockCopyCode blocks re-entry. A second click while a copy is running blocks its
        /// calling thread for 300 ms and returns without copying.
        /// </summary>
        private async void BtnCopyCode_Click(object sender, RoutedEventArgs e)
        {
            if (isBlockCopyCode)
            {
                System.Threading.Thread.Sleep(300);
                return;
            }
            isBlockCopyCode = true;

            try
            {
                var border = ((sender as Button).Parent as Border);
                // The button sits in a Border, DockPanel, StackPanel and BlockUIContainer, and the
                // code text is the Paragraph that follows that container; any other layout makes a
                // cast yield null and the catch ends the click.
                var codeParagraph = ((((border).Parent as DockPanel).Parent as StackPanel).Parent as BlockUIContainer).NextBlock as Paragraph;
                var text = string.Empty;
                if (codeParagraph != null)
                {
                    // Runs are concatenated. A LineBreak becomes "\n" only after some
                    // non-whitespace text has been collected, so leading breaks are dropped. For
                    // example, [LineBreak, Run "a", LineBreak, Run "b"] yields "a\nb".
                    foreach (var inline in codeParagraph.Inlines)
                    {
                        if (inline is Run run) { text += run.Text; }
                        else if (inline is LineBreak && !string.IsNullOrWhiteSpace(text)) text += "\n";
                    }
                }
                text = text.Trim();
                // The line count is taken after trimming. Empty text still counts as 1, because
                // splitting an empty string returns one empty element.
                int lineCount = Regex.Split(text, "\n").Count();
                // The text is placed on the clipboard first. Then num_loc is logged, using the
                // cached ideVersion field, and the same text is passed to the logging service.
                Clipboard.SetText(text);
                Dictionary<string, object> content = new Dictionary<string, object>() { { "num_loc", lineCount } };
                _loggingService.LogEvent(ideVersion, "CODE_SUGGESTION", "CLICK_COPY_CODE_COMPLETE", content);
                await _loggingService.SetClipboard(text);
                // Returns early when no document view is active. Either way, the finally block
                // releases the re-entry flag.
                var activeDocument = await VS.Documents.GetActiveDocumentViewAsync();
                if (activeDocument is null) return;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return;
            }
            finally
            {
                isBlockCopyCode = false;
            }
        }

        /// <summary>
        /// Inserts the code shown under the clicked header in place of the editor's current
        /// selection. isBlockReplaceCode guards re-entry the same way the copy handler's flag does.
        /// </summary>
        private async void BtnReplaceCode_Click(object sender, RoutedEventArgs e)
        {
            if (isBlockReplaceCode)
            {
                System.Threading.Thread.Sleep(300);
                return;
            }
            isBlockReplaceCode = true;
            try
            {

                var currentVsTextView = await VS.Documents.GetActiveDocumentViewAsync();
                // Without an active document view there is nothing to replace. The return still
                // passes through finally, which clears the flag.
                if (currentVsTextView == null)
                {
                    return;
                }
                // The walk up the visual tree (Button, Border, DockPanel, StackPanel,
                // BlockUIContainer) assumes the header layout. Any other layout dereferences null,
                // and the catch ends the click.
                var button = sender as Button;
                var parentBorder = button.Parent as Border;
                var dockPanel = parentBorder.Parent as DockPanel;
                var stackPanel = dockPanel.Parent as StackPanel;
                var headerContainer = stackPanel.Parent as BlockUIContainer;
                var codeParagraph = headerContainer.NextBlock as Paragraph;
                var text = string.Empty;
                if (codeParagraph != null)
                {
                    foreach (var inline in codeParagraph.Inlines)
                    {
                        if (inline is Run run) { text += run.Text; }
                        else if (inline is LineBreak && !string.IsNullOrWhiteSpace(text)) text += "\n";
                    }
                }
                text = text.Trim();
                int lineCount = Regex.Split(text, "\n").Count();
                var snapshot = currentVsTextView.TextView.TextSnapshot;
                var point = currentVsTextView.TextView.Caret.Position.Point.GetPoint(textBuffer => (!textBuffer.ContentType.IsOfType("projection")), Microsoft.VisualStudio.Text.PositionAffinity.Successor);
                var selection = currentVsTextView.TextView.Selection;
                // Only the first selected span is replaced, through a single buffer edit. The
                // event is logged even when there is no selection.
                if (selection.SelectedSpans.Any())
                {
                    var selectionSpan = selection.SelectedSpans[0];
                    var textEdit = currentVsTextView.TextBuffer.CreateEdit();
                    textEdit.Replace(selectionSpan, text.Trim());
                    textEdit.Apply();
                }
                Dictionary<string, object> content = new Dictionary<string, object>() { { "num_loc", lineCount } };
                _loggingService.LogEvent(IdeVersion, "CODE_SUGGESTION", "CLICK_REPLACE_SELECTED_CODE_COMPLETE", content);

                // The file path and the inserted text are passed on for logging after the edit.
                _loggingService.GitLogging(currentVsTextView.FilePath, text.Trim());
                return;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return;
            }
            finally
            {
                isBlockReplaceCode = false;
            }
        }

        /// <summary>
        /// Computed once from the DTE and cached in ideVersion. For example, Version "16.4" yields
        /// Name + " 2019", "17.3" yields Name + " 2022", and any unlisted version yields Name
        /// alone.
        /// </summary>
        public string IdeVersion
        {
            get
            {
                if (string.IsNullOrEmpty(ideVersion))
                {
                    var dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
                    switch (dte.Version)
                    {
                        case "17.0":
                        case "17.1":
                        case "17.2":
                        case "17.3":
                        case "17.4":
                        case "17.5":
                        case "17.6":
                        case "17.7":
                        case "17.8":
                        case "17.9":
                            ideVersion = $"{dte.Name} 2022";
                            break;
                        case "16.0":
                        case "16.1":
                        case "16.2":
                        case "16.3":
                        case "16.4":
                        case "16.5":
                        case "16.6":
                        case "16.7":
                        case "16.8":
                        case "16.9":
                        case "16.10":
                        case "16.11":
                            ideVersion = $"{dte.Name} 2019";
                            break;
                        default:
                            ideVersion = dte.Name;
                            break;
                    }
                }
                return ideVersion;
            }
        }


        /// <summary>
        /// Reads the Version attribute of the first Identity element in the manifest next to the
        /// assembly. When that file is missing, it falls back to the assembly version, and the
        /// result is formatted, for example, as "Version: 1.2.3".
        /// </summary>
        public static string VersionAppInfo
        {
            get
            {
                if (string.IsNullOrEmpty(_versionAppInfo))
                {
                    var extensionPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "extension.vsixmanifest");
                    if (File.Exists(extensionPath))
                    {
                        var manifest = XDocument.Load(extensionPath);
                        var ns = (XNamespace)"http://schemas.microsoft.com/developer/vsx-schema/2011";
                        // If the manifest has no Identity or Version, the cached value stays null.
                        // The getter then returns "Version: " and re-reads the manifest on the
                        // next call.
                        _versionAppInfo = manifest.Descendants(ns + "Identity").FirstOrDefault()?.Attribute("Version")?.Value;
                    }
                    else
                    {
                        _versionAppInfo = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    }

                }

                return $"Version: {_versionAppInfo}";
            }
        }

        /// <summary>
        /// DomainExceptions are logged as business errors and then routed by ErrorCode to a screen.
        /// Any other exception is logged as a system error with its message and stack trace, and
        /// the UI is left unchanged.
        /// </summary>
        private async void ExceptionHandler(Exception ex)
        {
            if (ex is DomainException domainEx)
            {
                var errorModel = new ErrorModel(ErrorType.Business, domainEx.ErrorCode, ex.Message);
                // Errors raised by either logging call are swallowed, so the screen routing below
                // still runs.
                try
                {
                    _loggingService.LogError(errorModel);
                    _loggingService.SplunkLogError(errorModel);
                }
                catch { }
                switch (domainEx.ErrorCode)
                {
                    // ER_00000 starts LogOutAsync and shows the login screen. It does not wait for
                    // the logout to finish, unlike the ER_10001, ER_10003 and ER_10004 case.
                    case "ER_00000":
                        {
                            LogOutAsync();
                            SetActiveLoginScreen(true);
                            break;
                        }
                    case "ER_11001":
                        {
                            SetActiveChatScreen(true);
                            break;
                        }
                    case "ER_21001":
                        {
                            SetActiveChatScreen(true);
                            // ER_21001 returns to the chat screen and shows the feedback-quota
                            // message.
                            Message = "Run out feedback quota, could not send message";
                            await CheckAndShowMessage();
                            break;
                        }
                    case "ER_21002":
                        {
                            SetActiveChatScreen(true);
                            break;
                        }
                    case "ER_10001":
                    case "ER_10003":
                    case "ER_10004":
                        {
                            await _loginService.LogOut();
                            SetActiveLoginScreen(true);
                            break;
                        }
                    case "ER_14001":
                    case "ER_14002":
                        {
                            SetActiveChatScreen(true);
                            break;
                        }
                    case "ER_16001":
                        {
                            // ER_16001 opens the new-conversation confirmation instead of the chat
                            // screen.
                            SetActiveConfirmNewConversation(true);
                            break;
                        }
                    case "ER_15001":
                    case "ER_17001":
                        {
                            SetActiveChatScreen(true);
                            break;
                        }
                    // Any code not listed above is shown in a message box with the exception text.
                    default:
                        {
                            System.Windows.Forms.MessageBox.Show(domainEx.Message);
                            break;
                        }
                }

            }
            else
            {
                var errorModel = new ErrorModel(ErrorType.SystemError, ex.Message, ex.StackTrace);
                try
                {
                    _loggingService.LogError(errorModel);
                    _loggingService.SplunkLogError(errorModel);
                }
                catch { }
            }
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even when the new value equals
        /// the old one.
        /// </summary>
        public SyncUploadState SyncUploadState
        {
            get
            {
                return syncUploadState;
            }

            set
            {
                syncUploadState = value;
                OnPropertyChanged(nameof(SyncUploadState));
            }
        }

        public SyncIndexState SyncIndexState
        {
            get
            {
                return syncIndexState;
            }

            set
            {
                syncIndexState = value;
                OnPropertyChanged(nameof(SyncIndexState));
            }
        }

        public int NumOfFileIndexError
        {
            get
            {
                return numOfFileIndexError;
            }

            set
            {
                numOfFileIndexError = value;
                OnPropertyChanged(nameof(NumOfFileIndexError));
            }
        }

        /// <summary>
        /// Assigning a new list to ListFileIndexErrors raises PropertyChanged. Adding to or
        /// removing from the existing list does not.
        /// </summary>
        List<FileModel> listFileIndexErrors { get; set; } = new List<FileModel>();
        public List<FileModel> ListFileIndexErrors
        {
            get
            {
                return listFileIndexErrors;
            }

            set
            {
                listFileIndexErrors = value;
                OnPropertyChanged(nameof(ListFileIndexErrors));
            }
        }


        /// <summary>
        /// Creation is serialized by _lock, and the parameterless constructor is used when no
        /// instance exists. The Guid constructor also assigns _instance, so it replaces whichever
        /// instance was stored before.
        /// </summary>
        public static MyToolWindowViewModel Instance
        {
            get
            {
                lock (_lock)
                {
                    return _instance ?? (_instance = new MyToolWindowViewModel());
                }
            }
        }

        private BlockStateFomart blockStateFomart = new BlockStateFomart();
        private StringBuilder pendingText = new StringBuilder();
        private string checkEmptyLineDuplicate = "OKVISTA";
        private Visibility stkLoginVisibility = Visibility.Collapsed;
        private Visibility stkLoginSSOVisibility = Visibility.Collapsed;
        private Visibility autoSyncVisibility = Visibility.Collapsed;
        private Visibility stkChatVisibility = Visibility.Collapsed;
        private Visibility stkSendMessageVisibility = Visibility.Collapsed;
        private Visibility isShowProcessing = Visibility.Collapsed;
        private Visibility promptSuggestionTheFist { get; set; } = Visibility.Collapsed;
        private bool chatIsEnabled { get; set; } = true;
        private bool sendMessageIsEnabled { get; set; } = true;
        private bool muntipleActionIsEnabled { get; set; } = true;
        private Visibility muntipleActionVisibility { get; set; } = Visibility.Collapsed;
        private bool promptLibraryIsEnabled { get; set; } = true;
        private Visibility activeProfileVisibility { get; set; } = Visibility.Collapsed;
        private Visibility activeProfileSSOVisibility { get; set; } = Visibility.Collapsed;
        private Visibility buttonSuggestionVisibility { get; set; } = Visibility.Collapsed;
        private Visibility codeContextVisibility { get; set; } = Visibility.Collapsed;
        private Visibility stkContentLoginVisibility { get; set; } = Visibility.Collapsed;
        private Visibility fourceUpdateVisibility { get; set; } = Visibility.Collapsed;
        private Visibility suggestCurrentFile { get; set; } = Visibility.Collapsed;
        private Visibility uploadImageVisibility { get; set; } = Visibility.Collapsed;
        private Visibility feedBackVisibility { get; set; } = Visibility.Collapsed;
        private Visibility relatedQuestionVisibility { get; set; } = Visibility.Collapsed; 
        private bool newConversationIsEnabled { get; set; } = true;
        private Visibility updatingScreenVisibility { get; set; } = Visibility.Collapsed;
        private Visibility promptLibraryVisibility { get; set; } = Visibility.Collapsed;
        private Visibility updateSuccessScreenVisibility { get; set; } = Visibility.Collapsed;
        private Visibility workspaceStatusVisibility { get; set; } = Visibility.Collapsed;
        private Visibility contextStatusVisibility { get; set; } = Visibility.Collapsed;
        private bool isEnabledCloseWorkspace { get; set; } = true;
        private bool isEnabledWorkspaceStatus { get; set; } = true;
        private Visibility errorListCodeContextVisibility { get; set; } = Visibility.Collapsed;
        private Visibility showMessageErrorFile { get; set; } = Visibility.Collapsed;
        private Visibility confirmNewConversationVisibility { get; set; } = Visibility.Collapsed;
        private bool isEnabledStkStartNewChat { get; set; } = true;
        /// <summary>
        /// Public list of MarkedText entries, shared by reference with any code that holds it.
        /// </summary>
        public List<MarkedText> LstMarkObject = new List<MarkedText>();
        private Visibility debugModeVisibility = Visibility.Collapsed;
        private FlowDocument _documentHistory = new FlowDocument();
        public HorizontalAlignment IsTrustLayerCustomRules { get; set; } = HorizontalAlignment.Right;
        public HorizontalAlignment IsTrustLayerCloudDLP { get; set; } = HorizontalAlignment.Right;
        public HorizontalAlignment IsTrustLayerAICritique { get; set; } = HorizontalAlignment.Right;
        public HorizontalAlignment IsUsePreviousMessage { get; set; } = HorizontalAlignment.Right;
        public HorizontalAlignment IsUseSuggestNextPromt { get; set; } = HorizontalAlignment.Right;
        public HorizontalAlignment IsUseAutoComplete { get; set; } = HorizontalAlignment.Right;
        private string needUpdateVersetion { get; set; } = string.Empty;
        private List<Paragraph> _paragraphs = new List<Paragraph>();
        private bool isFirstLineInBlockCode = true;
        private StringBuilder languageBlockCode = new StringBuilder();
        private ChatMessageResponse chatMessageResponse = new ChatMessageResponse();
        private string chatMessageId = string.Empty;

        /// <summary>
        /// All three brushes start from the same color value.
        /// </summary>
        private SolidColorBrush _previousMesasageBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));
        private SolidColorBrush _suggestNextPromtBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));
        private SolidColorBrush _autoCompleteBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));

        private string[] keywords = new string[]
        {
            "public", "private", "void", "using", "static", "class", "string", "using", "class", "string", "class",
            "class", "function", "enum", "interface",
            "internal", "internal",
            "namespace", "new",
            "override", "public", "ref",

            // Loops and Control Statements
            "console", "if", "else", "switch", "case", "break", "continue", "while",
            "for",
        };

        private string[] languages = new string[]
        {
            "xaml",
            "csharp",
            "java",
            "javascript",
            "html",
            "css",
            "xml",
            "json",
            "cpp",
            "kotlin",
            "php",
            "python",
            "ruby",
            "rust",
            "typescript",
            "sql",
            "c",
            "sh",
            "shell",
            "aspx"
        };

        private bool _useVsTheme = true;

        private object _itemsLockDoc = new object();




        private Visibility _btnCancelResponseState { get; set; } = Visibility.Collapsed;

        /// <summary>
        /// The remaining resend count starts at MaxTimesResendMessage.
        /// </summary>
        private int resendAttemptsLeft = MaxTimesResendMessage;

        private List<FileModel> OriginalListFileErrors = new List<FileModel>();
        private List<FileModel> SuccessfullyUploadedFiles = new List<FileModel>();

        /// <summary>
        /// Maps a content id to the list of response texts stored under it. The cross-check handler
        /// reads it through ContentResponses, using the Tag index.
        /// </summary>
        private Dictionary<string, List<string>> _contentResponses = new Dictionary<string, List<string>>();

        private string _contentId = "";

        private string _humanMessage = "";

        private FlowDocument _document = new FlowDocument();

        /// <summary>
        /// Token limit, with a default of 15500, that can be overridden through the public setter.
        /// </summary>
        public int MaxTokenCount { get; set; } = 15500;

        private bool _isAllowSendMessage = true;

        private Visibility _quotaMessageVisibility { get; set; } = Visibility.Collapsed;
        private string _quotaMessage { get; set; } = string.Empty;
        private Visibility _showMessage = Visibility.Collapsed;
        private Visibility _showMessageSuccess = Visibility.Collapsed;
        private string _errorCodeContext = "";
        /// <summary>
        /// Resolves every service and event handler from ServiceLocator. It subscribes to nothing,
        /// so an instance created here through Instance receives no broker events.
        /// </summary>
        public MyToolWindowViewModel()
        {
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _userService = ServiceLocator.Resolve<IUserUseCase>();
            _loginService = ServiceLocator.Resolve<ILogin>();
            _chatService = ServiceLocator.Resolve<IChatUserCase>();
            _newConversationService = ServiceLocator.Resolve<INewConversationUseCase>();
            _codeContextService = ServiceLocator.Resolve<ICodeContextUseCase>();
            _feedBackService = ServiceLocator.Resolve<IFeedBackUseCase>();
            _forceUpdateService = ServiceLocator.Resolve<IForceUpdateUseCase>();
            _crossCheckUseCase = ServiceLocator.Resolve<ICrossCheckUseCase>();
            _promptLibraryUseCase = ServiceLocator.Resolve<IPromptLibraryUseCase>();
            _eventBroker = ServiceLocator.Resolve<ConversationHistoryEventHandler>();
            _chatEventListenHandler = ServiceLocator.Resolve<ChatEventListenHandler>();
            _updateFileStatusEventHandler = ServiceLocator.Resolve<CodeContextEventHandler>();
            _variableConfig = ServiceLocator.Resolve<IVariableConfig>();
            _feedBackEventHandler = ServiceLocator.Resolve<FeedBackEventHandler>();
            _promptLibraryEventHandler = ServiceLocator.Resolve<PromptLibraryEventHandler>();
            _inlineChatEventHandler = ServiceLocator.Resolve<InlineChatEventHandler>();
        }

        /// <summary>
        /// The tool window's view model: the one Instance returns, the one the panels' events
        /// reach, and the one that watches the login state of other instances.
        /// </summary>
        public MyToolWindowViewModel(Guid theme) : this()
        {
            // this() has already resolved the services, so the broker handlers exist before the
            // subscriptions below. TriggerFile then runs, and InitDataAsync(false) is started
            // without being awaited.
            _selectedTheme = new Theme { Guid = theme };
            _instance = this;
            _eventBroker.CustomEvent += HandleEventConversationHistory;
            _feedBackEventHandler.FeedBackEvent += HandleFeedBackEvent;
            _promptLibraryEventHandler.EventListen += HandlePromptLibraryEvent;
            _chatEventListenHandler.EventListen += HandleChatEventListen;
            TriggerFile();
            InitDataAsync(false);
        }

        /// <summary>
        /// Resets the sibling rating button: each child must be a Border wrapping a Button. Only a
        /// button with the given name whose image source ends with currentSource is switched to
        /// newSource, at full 24 px size with no effect or margin.
        /// </summary>
        private void UpdateOtherButton(StackPanel currentStack, string eventType, string currentSource, string newSource)
        {
            foreach (var child in currentStack.Children)
            {
                var border = child as Border;
                var btn = border.Child as Button;
                if (btn.Name == eventType)
                {
                    var image = btn.Content as Image;
                    if (image.Source.ToString().EndsWith(currentSource))
                    {
                        image.Source = new BitmapImage(new Uri($@"pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/{newSource}", UriKind.Absolute));
                        image.Effect = null;
                        image.Width = 24;
                        image.Height = 24;
                        image.Margin = new Thickness(0);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the clicked rating icon and clears the opposite one. The active state is shown
        /// by the *_active.png image drawn at 17 px with a shadow.
        /// </summary>
        private async void BtnRatingResponse_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var border = btn.Parent as Border;
            var ratingPanel = border.Parent as StackPanel;
            var image = btn.Content as Image;
            bool isActive = false;

            var shadowEffect = new DropShadowEffect
            {
                Color = Colors.Black,
                BlurRadius = 2,
                ShadowDepth = 0
            };
            var originalSize = 24;
            var smallSize = 17;

            // When the icon already shows the active image, it is restored to the plain image at
            // 24 px. Otherwise it switches to the active image, shrinks to 17 px with a shadow,
            // and isActive is set.
            void UpdateImage(string currentSource, string newSource)
            {
                if (image.Source.ToString().EndsWith(currentSource))
                {
                    image.Source = new BitmapImage(new Uri($@"pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/{newSource}", UriKind.Absolute));
                    image.Effect = null;
                    image.Width = originalSize;
                    image.Height = originalSize;
                    image.Margin = new Thickness(0);
                }
                else
                {
                    image.Source = new BitmapImage(new Uri($@"pack://application:,,,/Norlelio.Docify.CodeVistaNet;component/Resources/icons/{currentSource}", UriKind.Absolute));
                    image.Effect = shadowEffect;
                    isActive = true;
                    image.Width = smallSize;
                    image.Height = smallSize;
                    image.Margin = new Thickness(3, 4, 0, 0);
                }
            }
            // For example, clicking an inactive like button activates it and resets a dislike
            // button that was active. Clicking the active like button just clears it.
            if (btn.Name == "RATING_HELPFUL")
            {
                UpdateImage("ic_like_active.png", "ic_like.png");
                UpdateOtherButton(ratingPanel, "RATING_UNHELPFUL", "ic_dislike_active.png", "ic_dislike.png");
            }
            else
            {
                UpdateImage("ic_dislike_active.png", "ic_dislike.png");
                UpdateOtherButton(ratingPanel, "RATING_HELPFUL", "ic_like_active.png", "ic_like.png");
            }
            // Only activation is logged, under the button's name. Clearing a rating logs nothing.
            if (isActive)
            {
                _loggingService.LogEvent(ideVersion, "CHAT", btn.Name, null);
            }
        }

    }
}
