/*
 * Turns a streamed AI answer, arriving token by token, into formatted WPF FlowDocument content,
 * alongside the view model's service dependencies and UI state fields. ProcessMessage buffers
 * tokens in pendingText until one contains a newline or ends with '.', '。', '?' or '？'. It then
 * splits the buffer into lines and the lines into words. Each word goes through two switches: the
 * first updates the markdown state in blockStateFomart, and the second appends a styled Run to
 * _paragraph. _paragraph, pendingText, isSourceCode and blockStateFomart persist between calls, so
 * a code fence or bold span can open in one flush and close in a later one. Three tokens are
 * special: the stop marker is ignored, the rating token flushes and triggers rating, and the exact
 * rate-limit text is rendered in red.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.SendMessage;
using Norlelio.Docify.CodeVistaNet.EventBroker;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.CodeVistaNet.EventBroker.UpdateFileStatus;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.CrossCheck.UseCase;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.NewConversation.UseCase;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;

using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Formatting;

using Newtonsoft.Json;

using SocketIOClient;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Flips on every word that contains a fence marker, so it is true between an opening fence
        /// and its closing fence. Because it lives across calls, a fence that opens in one flush
        /// still pairs with a closing fence in a later flush.
        /// </summary>
        private bool isSourceCode = false;
        private const string regexLine = "r\\n|\\r|\\n";
        /// <summary>
        /// Both fence styles are treated alike when toggling code mode. Only the stripping step
        /// tells them apart, by checking the word for '~'.
        /// </summary>
        private const string blockCodeMarkdown = "~~~";
        private const string blockCodeMarkdownTypeTwo = "```";

        /// <summary>
        /// Holds the latest split of the buffered text. The capturing group keeps the separators,
        /// so "a\nb" becomes "a", "\n", "b" and the newlines are rendered as their own pieces.
        /// </summary>
        private string[] lines;
        private string[] words;
        private int linesLeft;
        private int waitingNumber;
        /// <summary>
        /// The word being rendered is kept in a field so that fence stripping and marker removal
        /// can rewrite it before the render switch reads it.
        /// </summary>
        private string word;
        private int countDebug = 0;
        private bool isOpenPopupProfile;
        private ObservableCollection<SearchCodeContextModel> _suggestions = new();
        private CancellationTokenSource _cancellationTokenCodeContext;
        public bool _isShowSuggestion;
        private bool isShowSelectedCode;
        private bool isShowCurrentFile;
        private int _caretPosition;
        private FileSystemWatcher watcher;
        private CancellationTokenSource _cancellationTokenSourceInstanceState;
        private Paragraph _paragraphTmp;
        private bool isBlockCodeTmp;
        private bool isOpenBlockCodeTmp;
        private bool isProcessHistory;
        private double createdAt;
        private Block lastBlock;
        private bool isCommentLine;
        private bool isOpenBlockCode;
        private bool isBold;
        private bool isAiResponding;
        private bool isShowRate;
        /// <summary>
        /// Checked on entry and again before each line, so setting it stops rendering partway
        /// through a flush.
        /// </summary>
        private bool isCanceled;
        /// <summary>
        /// Name of a placeholder paragraph. A tick suffix is appended once real text starts
        /// arriving, so the paragraph stops matching this name.
        /// </summary>
        private const string Processing = "Processing";
        private const string ProcessingHeader = "ProcessingHeader";
        private ConcurrentQueue<string> _messageQueue = new ConcurrentQueue<string>();
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private bool _isProcessingQueue;
        private BlockUIContainer blockUIContainer;
        private bool isCrossCheckInProgress = false;
        private bool isBlockCopyCode;
        private bool isBlockInsertCode;
        private bool isBlockReplaceCode;
        private static string ideVersion;
        static string _versionAppInfo;
        private Theme _selectedTheme;
        /// <summary>
        /// Example: the token "Use " is only buffered; the next token "`x`." ends with '.', so "Use
        /// `x`." is split into "Use", " ", "`x`.". The first two render plain. The last has two
        /// backticks, so it renders orange as "x." and the state returns to ProcessAiMessage.
        /// </summary>
        private void ProcessMessage(string token)
        {
            // A canceled stream or the stop marker drops the token without buffering it.
            if (isCanceled) return;
            if (token == StopMessage) return;
            if (token == "RatingAIResponse")
            {
                // The last token of an answer: whatever is still buffered is flushed first.
                if (pendingText.Length > 0) ProcessMessage("\n");
                ChatRatingResponse();
                return;
            }
            // The rate-limit text is matched exactly. It gets its own header paragraph plus a red
            // paragraph and is never buffered.
            if (token == "Request have exceeded token rate limit. Please try again later.")
            {
                // Every Document.Blocks.Add in this method runs under _itemsLockDoc.
                lock (_itemsLockDoc)
                {
                    _paragraph = new Paragraph
                    {
                        Name = "HeaderTOKEN_RATE_LIMIT",
                    };
                    Document.Blocks.Add(_paragraph);
                    ResponseMessageHeader(DateTime.Now);

                    // _paragraph is left pointing at this quota paragraph, so text rendered by
                    // later tokens is appended after the red message.
                    _paragraph = new Paragraph
                    {
                        Name = "QuotaLimit",
                    };

                    _paragraph.LineHeight = _paragraph.FontSize + 5;
                    _paragraph.Inlines.Add(new Run("Request have exceeded token rate limit. Please try again later.") { Foreground = new SolidColorBrush(Colors.Red) });
                    Document.Blocks.Add(_paragraph);
                }
                return;
            }

            // When the current paragraph is the placeholder, the last paragraph with that name is
            // emptied and renamed. If both are the same instance, the rename also changes
            // _paragraph.Name, so this block runs only once.
            if (_paragraph.Name == Processing)
            {
                Paragraph processingParagraph = Document.Blocks.OfType<Paragraph>().LastOrDefault(x => x.Name == Processing);
                if (processingParagraph != null)
                {
                    processingParagraph.Inlines.Clear();
                    processingParagraph.Name = Processing + DateTime.Now.Ticks.ToString();
                    processingParagraph.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            // Example: "Hello" is only buffered; " world." ends with '.', so "Hello world." is
            // rendered in one pass.
            if (token.IndexOf("\n") > -1 || token.EndsWith(".") || token.EndsWith("。") || token.EndsWith("?") || token.EndsWith("？"))
            {
                // While waitingNumber is above zero, tokens are only queued and nothing is
                // rendered, so the buffer keeps growing until a later flush.
                if (waitingNumber > 0)
                {
                    pendingText.Append(token);
                    return;
                }
                pendingText.Append(token);
                lines = Regex.Split(pendingText.ToString(), @"(\r\n|\r|\n)");
                // linesLeft counts down as lines are used and is 0 while the final piece is
                // handled. The fence logic uses that to hold back text that follows a fence on the
                // last line.
                linesLeft = lines.Count();
                bool keepAfterFence = false;
                foreach (string line in lines)
                {
                    if (isCanceled) return;
                    linesLeft--;
                    // Split yields empty strings around separators. For example, "\nabc" gives "",
                    // "\n", "abc", and such empty pieces are skipped.
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    // checkEmptyLineDuplicate holds the previous non-empty piece, so a newline
                    // right after a piece ending in a newline is dropped. For "a\n\nb", the pieces
                    // are "a", "\n", "", "\n", "b", and the second "\n" is skipped, which
                    // collapses blank lines.
                    if ((checkEmptyLineDuplicate.EndsWith("\r\n") && line == "\r\n")
                       || (checkEmptyLineDuplicate.EndsWith("\n") && line == "\n"))
                    {
                        checkEmptyLineDuplicate = line;
                        continue;
                    }
                    checkEmptyLineDuplicate = line;

                    // Right after a code block closes, a bare newline is dropped so no blank line
                    // follows the block.
                    if (blockStateFomart.Current == ActionBlockFomartType.ProcessAiMessage
                        && blockStateFomart.Preview == ActionBlockFomartType.EndBlockCode
                        && (line == "\r\n" || line == "\n"))
                    {
                        continue;
                    }

                    // A heading style left over from the previous line never carries into the next
                    // one.
                    if (blockStateFomart.Current == ActionBlockFomartType.AddLargeTextFormatAiMessage)
                    {
                        blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                    }
                    // The citations line adds a bold "Citations:" paragraph and switches to
                    // CitationsLink. The rest of that line is not rendered.
                    if (line.StartsWith("**Citations:**"))
                    {
                        lock (_itemsLockDoc)
                        {
                            _paragraph = new Paragraph();
                            _paragraph.Inlines.Add(new Run("Citations:")
                            {
                                FontWeight = FontWeights.Bold
                            });
                            _paragraph.Inlines.Add(new LineBreak());
                            Document.Blocks.Add(_paragraph);
                        }
                        blockStateFomart.Current = ActionBlockFomartType.CitationsLink;
                        continue;
                    }

                    // From here on, each line is matched as "… Source [n]: [text](url)". For
                    // "Source [2]: [Guide](x)", the prefix is "Source [2]: ", the text is "Guide"
                    // and the url is "x". Non-matching lines add nothing, because neither switch
                    // below renders in CitationsLink state.
                    if (blockStateFomart.Current == ActionBlockFomartType.CitationsLink)
                    {
                        Regex regexLink = new Regex(@"^(.*?\s*Source\s*\[\d+\]:\s*)(\[\s*(.*?)\s*\]\((.*?)\))");
                        Match match = regexLink.Match(DecodeUnicodeEscapes(line));

                        if (match.Success)
                        {
                            string prefix = match.Groups[1].Value;
                            string linkText = match.Groups[3].Value;
                            string linkUrl = match.Groups[4].Value;
                            _paragraph.Inlines.Add(new Run(prefix));

                            // A relative or malformed URL leaves the link without a target.
                            Hyperlink hyperlink = new Hyperlink(new Run(linkText))
                            {
                                NavigateUri = Uri.TryCreate(linkUrl, UriKind.Absolute, out Uri navigateUri) ? navigateUri : null
                            };
                            // A click opens the link through the shell only for absolute http or
                            // https URIs. Any other scheme does nothing.
                            hyperlink.RequestNavigate += (sender, e) =>
                            {
                                if (e.Uri.IsAbsoluteUri
                                    && (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps))
                                {
                                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                                }
                            };
                            _paragraph.Inlines.Add(hyperlink);
                            _paragraph.Inlines.Add(new LineBreak());

                        }
                    }

                    // The capturing group keeps spaces as their own words: "a b" gives "a", " ",
                    // "b", so spacing is rendered as separate runs.
                    string[] wordsOriginal = Regex.Split(line, "( )");
                    foreach (string itemWord in wordsOriginal)
                    {
                        word = itemWord;
                        // A fence anywhere in the word toggles code mode. For "```csharp", the
                        // block opens and the word becomes "csharp", which the next switch checks
                        // against languages.
                        if (word.Contains(blockCodeMarkdown) || word.Contains(blockCodeMarkdownTypeTwo))
                        {
                            isSourceCode = !isSourceCode;
                            if (isSourceCode)
                            {
                                isOpenBlockCode = true;
                            }
                            else
                            {
                                isOpenBlockCode = false;
                            }

                            if (isOpenBlockCode)
                            {
                                blockStateFomart.Current = ActionBlockFomartType.BlockAiMessageBlockCode;
                            }
                            else
                            {
                                blockStateFomart.Current = ActionBlockFomartType.EndBlockCode;
                            }

                            // A word holding both fence styles loses only the tilde fence.
                            if (word.IndexOf('~') > -1)
                            {
                                word = word.Replace(blockCodeMarkdown, string.Empty);
                            }
                            else
                            {
                                word = word.Replace(blockCodeMarkdownTypeTwo, string.Empty);
                            }

                            // On the final piece, the buffer is emptied and any text after the
                            // fence is kept with a newline instead of being rendered. For example,
                            // a buffer ending in "```python" keeps "python" for the next flush,
                            // which then sees it in BlockAiMessageBlockCode state.
                            if (linesLeft == 0)
                            {
                                pendingText.Clear();
                                if (word.Length > 0)
                                {
                                    pendingText.AppendLine(word);
                                    keepAfterFence = true;
                                }
                                continue;
                            }
                        }

                        // First switch: detects markdown markers and moves the state machine. It
                        // also strips the markers from word before rendering.
                        switch (blockStateFomart.Current)
                        {
                            // Opening a block adds a header and a gray code paragraph. A
                            // recognised language word such as "js" becomes the header and is
                            // consumed. Otherwise the header is empty and the word falls through
                            // to render as code.
                            case ActionBlockFomartType.BlockAiMessageBlockCode:
                                {
                                    lock (_itemsLockDoc)
                                    {
                                        if (languages.Contains(word))
                                        {
                                            Document.Blocks.Add(BlockCodeHeader(word));
                                            _paragraph = new Paragraph
                                            {
                                                Background = Brushes.LightGray,
                                                BorderBrush = Brushes.Black,
                                                Foreground = Brushes.Black,
                                                Padding = new Thickness(10, 0, 10, 0),
                                                Name = "BlockCode"
                                            };

                                            Document.Blocks.Add(_paragraph);
                                            blockStateFomart.Current = ActionBlockFomartType.AddLanguageFormatBlockCode;
                                            continue;
                                        }
                                        else
                                        {
                                            Document.Blocks.Add(BlockCodeHeader(""));
                                            _paragraph = new Paragraph
                                            {
                                                Background = Brushes.LightGray,
                                                BorderBrush = Brushes.Black,
                                                Foreground = Brushes.Black,
                                                Padding = new Thickness(10, 0, 10, 0),
                                                Name = "BlockCode"
                                            };
                                            Document.Blocks.Add(_paragraph);
                                            blockStateFomart.Current = ActionBlockFomartType.AddLanguageFormatBlockCode;
                                        }
                                    }
                                }
                                break;
                            // A closing fence starts a fresh plain paragraph. A bare fence renders
                            // nothing, while text after it renders as normal text.
                            case ActionBlockFomartType.EndBlockCode:
                                lock (_itemsLockDoc)
                                {
                                    _paragraph = new Paragraph { };
                                    Document.Blocks.Add(_paragraph);
                                }
                                blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                if (string.IsNullOrEmpty(word))
                                {
                                    continue;
                                }
                                break;
                            // The order of checks matters: "#", then exactly four '*', then "**",
                            // then backticks (two or more, then one), then quotes. For "**two
                            // words**", the word "**two" opens bold and " " stays bold. "words**"
                            // then renders bold and the state returns to ProcessAiMessage.
                            case ActionBlockFomartType.ProcessAiMessage:

                                // The "#" word itself is dropped. The rest of the line renders
                                // larger and bold until the end-of-line reset.
                                if (word.StartsWith("#"))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddLargeTextFormatAiMessage;
                                    continue;
                                }
                                else if (word.Count(p => p == '*') == 4)
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddItalicTextFormatAiMessage;
                                    word = word.Replace("*", string.Empty);
                                }
                                else if (word.Contains("**"))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddBoldTextFormatAiMessage;
                                    word = word.Replace("*", string.Empty);
                                }
                                else if (word.Count(p => p == '`') > 1)
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeWithBacktricksTextFormatAiMessage;
                                    word = word.Replace("`", string.Empty);
                                }
                                else if (word.Count(p => p == '`') > 0)
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeTextFormatAiMessage;
                                    word = word.Replace("`", string.Empty);
                                }
                                else if (word.Count(p => p == '"') > 1)
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeWithDoubleQuoteTextFormatAiMessage;
                                    word = word.Replace("\"", string.Empty);
                                }
                                else if (word.Contains('"'))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeWithQuoteTextFormatAiMessage;
                                    word = word.Replace("\"", string.Empty);
                                }
                                else if (word.Contains("**Citations:**"))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.CitationsLink;
                                    word = word.Replace("**", string.Empty);
                                }
                                break;
                            // Inside an open inline-code span, the word containing the closing
                            // backtick is stripped and rendered orange once more before returning
                            // to plain text.
                            case ActionBlockFomartType.AddCodeTextFormatAiMessage:
                                if (word.Contains("`"))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeTextFormatAiMessageMaybeBoldTextFormat;
                                    word = word.Replace("`", string.Empty);
                                }
                                break;
                            // Inside a bold span, the word holding the closing "**" is stripped
                            // and moves to a state that renders it bold once and then resets to
                            // plain.
                            case ActionBlockFomartType.AddBoldTextFormatAiMessage:
                                if (word.Contains("**"))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddItalicTextFormatAiMessage;
                                    word = word.Replace("*", string.Empty);
                                }
                                break;
                            case ActionBlockFomartType.AddCodeWithQuoteTextFormatAiMessage:
                                if (word.Contains('"'))
                                {
                                    blockStateFomart.Current = ActionBlockFomartType.AddCodeWithQuoteTextFormatAiMessageMaybeInlineCode;
                                    word = word.Replace("\"", string.Empty);
                                }
                                break;
                            // After a user message, a new empty paragraph keeps AI text from
                            // joining the previous paragraph.
                            case ActionBlockFomartType.BlockUserMessage:
                                {
                                    lock (_itemsLockDoc)
                                    {
                                        _paragraph = new Paragraph
                                        {

                                        };
                                        Document.Blocks.Add(_paragraph);
                                    }
                                }
                                blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                break;
                            default:
                                break;
                        }

                        // Words emptied by stripping, such as a bare "``", add no run.
                        if (word.Length > 0)
                        {
                            switch (blockStateFomart.Current)
                            {
                                // Inside a code block, a word starting with "//" turns the rest of
                                // the line green. Otherwise a lowercase match in keywords renders
                                // blue, and anything else renders default.
                                case ActionBlockFomartType.AddLanguageFormatBlockCode:
                                    if (word.StartsWith("//"))
                                    {
                                        blockStateFomart.Current = ActionBlockFomartType.ReplaceAiMessageWithCommentLineBlockCodeTextFormat;
                                        lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Foreground = Brushes.Green, FontWeight = FontWeights.Normal });
                                    }
                                    else if (keywords.Contains(word.ToLower()))
                                    {
                                        lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Foreground = Brushes.Blue, FontWeight = FontWeights.Normal });
                                    }
                                    else
                                    {
                                        lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                    }
                                    break;

                                // Keeps the rest of a comment line green. The state is reset to
                                // plain code at the end of the line.
                                case ActionBlockFomartType.ReplaceAiMessageWithCommentLineBlockCodeTextFormat:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Foreground = Brushes.Green, FontWeight = FontWeights.Normal });
                                    break;
                                case ActionBlockFomartType.ProcessAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                    break;
                                case ActionBlockFomartType.AddLargeTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { FontSize = SystemFonts.CaptionFontSize + 2, Background = Brushes.Transparent, FontWeight = FontWeights.Bold });
                                    break;
                                case ActionBlockFomartType.AddBoldTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, FontWeight = FontWeights.Bold });
                                    break;
                                case ActionBlockFomartType.AddItalicTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, FontWeight = FontWeights.Bold });
                                    blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                    break;
                                case ActionBlockFomartType.AddCodeTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, Foreground = Brushes.Orange, FontWeight = FontWeights.Normal });
                                    break;
                                case ActionBlockFomartType.AddCodeTextFormatAiMessageMaybeBoldTextFormat:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, Foreground = Brushes.Orange, FontWeight = FontWeights.Normal });
                                    blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                    break;
                                case ActionBlockFomartType.AddCodeWithBacktricksTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Foreground = Brushes.Orange, FontWeight = FontWeights.Normal });
                                    blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                    break;
                                case ActionBlockFomartType.AddCodeWithDoubleQuoteTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.LightSlateGray, FontWeight = FontWeights.Normal });
                                    blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                    break;
                                case ActionBlockFomartType.AddCodeWithQuoteTextFormatAiMessage:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.LightSlateGray, FontWeight = FontWeights.Normal });
                                    break;
                                case ActionBlockFomartType.AddCodeWithQuoteTextFormatAiMessageMaybeInlineCode:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.LightSlateGray, FontWeight = FontWeights.Normal });
                                    blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                                    break;
                                case ActionBlockFomartType.AddBoldTextFormatAiMessageReplaceProcessAiMessageAddBuletFormat:
                                    lock (_itemsLockDoc) _paragraph.Inlines.Add(new Run(word) { Background = Brushes.Transparent, FontWeight = FontWeights.Normal });
                                    break;
                            }
                        }

                    }
                    // Comment and heading styles are scoped to one line and are reset here, after
                    // the last word of the line.
                    if (blockStateFomart.Current == ActionBlockFomartType.ReplaceAiMessageWithCommentLineBlockCodeTextFormat)
                    {
                        blockStateFomart.Current = ActionBlockFomartType.AddLanguageFormatBlockCode;
                    }
                    if (blockStateFomart.Current == ActionBlockFomartType.AddLargeTextFormatAiMessage)
                    {
                        blockStateFomart.Current = ActionBlockFomartType.ProcessAiMessage;
                    }
                }

                // Everything flushed has been rendered, so the buffer is cleared, unless it holds
                // the text kept after a fence on the last piece for the next flush.
                if (!keepAfterFence) pendingText.Clear();
                return;
            }
            // Tokens that do not end a sentence or line are only buffered.
            pendingText.Append(token);
        }

        public static StackPanel MyStackPanel;

        private SendMessageRequest sendMessageRequest;
        private ICompletionSession m_session;

        /// <summary>
        /// ProcessMessage ignores a token equal to this marker.
        /// </summary>
        private const string StopMessage = "STOPMESSAGE";
        private const int MaxTimesResendMessage = 3;
        private readonly ILogging _loggingService;
        private readonly IUserUseCase _userService;

        private readonly ILogin _loginService;
        private readonly IChatUserCase _chatService;
        private readonly INewConversationUseCase _newConversationService;
        private readonly ICodeContextUseCase _codeContextService;
        private readonly IFeedBackUseCase _feedBackService;
        private readonly IForceUpdateUseCase _forceUpdateService;
        private readonly ICrossCheckUseCase _crossCheckUseCase;
        private readonly IPromptLibraryUseCase _promptLibraryUseCase;
        private readonly ConversationHistoryEventHandler _eventBroker;
        private readonly ChatEventListenHandler _chatEventListenHandler;
        private readonly CodeContextEventHandler _updateFileStatusEventHandler;
        private readonly IVariableConfig _variableConfig;
        private readonly FeedBackEventHandler _feedBackEventHandler;
        private SyncUploadState syncUploadState = SyncUploadState.None;
        private SyncIndexState syncIndexState = SyncIndexState.None;
        private int numOfFileIndexError = 0;
        private static MyToolWindowViewModel _instance;
        private static SocketIO _socketClient;
        private readonly PromptLibraryEventHandler _promptLibraryEventHandler;
        private readonly InlineChatEventHandler _inlineChatEventHandler;
        private List<ProfileConfig> profileConfigs;
        private ProfileConfig selectedProfileConfig;
        private NLog.Logger _logger;
        private bool _isInitializing;
        private static CancellationTokenSource ctsTriggerChat;
        private static CancellationTokenSource ctsTriggerUpdateSyncState;
        /// <summary>
        /// The paragraph that rendered runs are appended to. ProcessMessage reads its Name before
        /// anything else, so it must be set before the first token arrives, and it is replaced
        /// whenever a block, citation, user message or rate-limit notice starts.
        /// </summary>
        private Paragraph _paragraph;
        private List<string> _suggestedQuestions = new ();
        private string _currentFileContent;
        private const string patternCodeContext = @"(@(\S+))";
        private PlaceholderAdorner _placeholderAdorner;
        private string _conversationId;
        private string _uploadedImageName;
        private string _fullUploadedImageName;
        public bool isImageUploaded = false;
        private string _message;
        private string _aiMessage;
        private string _userMsg;
        private string _feedBackType;
        private string _messageFeedBack;
        private bool _isFillingFromPrompt;
        private bool _isPopupOpen;
        private bool isLogined = false;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so bindings are not
        /// refreshed for repeated assignments.
        /// </summary>
        public Visibility StkLoginVisibility
        {
            get => stkLoginVisibility;
            set
            {
                if (stkLoginVisibility != value)
                {
                    stkLoginVisibility = value;
                    OnPropertyChanged(nameof(StkLoginVisibility));
                }
            }
        }
    }
}
