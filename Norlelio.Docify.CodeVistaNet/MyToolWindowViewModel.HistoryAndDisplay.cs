/*
 * Renders chat history and message content into the tool window's WPF FlowDocument, and manages
 * the queue and socket calls behind streamed AI replies. LoadHistoryAsync fetches a page of
 * history, sorts it by time and inserts a card for each user message and a header for each AI
 * message. ParseHistoryMessage splits each AI message into blocks, and DisplayMessage turns those
 * blocks into styled paragraphs. The shared field lastBlock is the insertion cursor: each new
 * block goes right after it and then becomes it, so content stays in chronological order. Streamed
 * chunks go into _messageQueue through AppendRunAsync and are drained on the UI thread by
 * ProcessQueueAsync. ResetVariable clears per-response state before each exchange.
 */
#pragma warning disable CS4014

using Norlelio.Docify.Application.Data.Entity.CancelResponse;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.Users.Model;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Document;
using SocketIOClient;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using FontFamily = System.Windows.Media.FontFamily;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, INotifyPropertyChanged
    {
        #region Get history chat

        /// <summary>
        /// Loads one page of history into the top of the document and returns true, or returns
        /// false when a load is already running or the page is empty. The createdAt field moves
        /// back to the oldest timestamp seen, and it is passed to the service as the position for
        /// the next page.
        /// </summary>
        public async Task<bool> LoadHistoryAsync(string convId = null)
        {
            // Document is a WPF FlowDocument owned by the UI thread, so every block edit below
            // must run there. Setting the flag after this switch, with no await before it, makes a
            // second caller see it as set.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // A concurrent call returns false straight away, and the load already running is left
            // untouched.
            if (isProcessHistory)
            {
                return false;
            }

            isProcessHistory = true;

            try
            {
                if (_paragraphs.Count > 0)
                {
                    _paragraphs.Clear();
                }

                // The first call passes createdAt as 0; later calls pass the oldest timestamp from
                // the previous page.
                ChatHistoryModel historyResult = await _chatService.GetChatHistory(createdAt, convId);

                // An empty page clears both cached messages and adds no blocks; the finally block
                // still releases the guard flag.
                if (historyResult.Data.Count == 0)
                {
                    AiMessage = null;
                    UserMessage = null;
                    return false;
                }

                // Data[0] and Data[1] are read before sorting, so they hold whatever order the
                // service returns. A page with exactly one item has no second message.
                this.AiMessage = historyResult.Data[0].Message;
                this.UserMessage = historyResult.Data.Count > 1 ? historyResult.Data[1].Message : null;

                // With no conversation id given, the view adopts the conversation of the first
                // returned item.
                if (string.IsNullOrEmpty(convId))
                {
                    this.ConversationId = historyResult.Data[0].ConvId;
                    // Deliberately not awaited; the disabled CS4014 warning at the top permits
                    // this fire-and-forget call.
                    _chatService.ChangeConversationIdAsync(ConversationId);
                }

                // ContentResponses is rebuilt from this page only, keyed by history item id.
                ContentResponses.Clear();

                // An empty black paragraph is placed at the very top as an anchor. New history
                // goes after it, which puts it above anything already shown.
                if (Document.Blocks.FirstBlock is null)
                {
                    Document.Blocks.Add(new Paragraph()
                    {
                        Foreground = Brushes.Black
                    });
                }
                else
                {
                    Document.Blocks.InsertBefore(Document.Blocks.FirstBlock, new Paragraph()
                    {
                        Foreground = Brushes.Black
                    });
                }

                // endDocument starts as the block that was at the bottom before this load, and is
                // used as the scroll target at the end.
                lastBlock = Document.Blocks.FirstBlock;
                var endDocument = Document.Blocks.LastBlock;
                // Auto refresh and scroll-to-end stay off during bulk insertion so the view does
                // not jump. Both come back on near the last AI item, and after the loop.
                IsAutoRefreshView = false;

                RichTextBoxBehavior.DisableScrollToEnd(true);

                // Counts down to 0 on the last item. With 5 items, total is 4, 3, 2, 1 and then 0,
                // so "total < 2" holds for the last two items only.
                var total = historyResult.Data.Count();
                var isActiveChatScreen = false;

                // Sorted oldest first, so each block inserted after lastBlock keeps the page in
                // chronological order.
                foreach (ChatHistoryItem item in historyResult.Data.OrderBy(p => p.CreatedAt))
                {
                    total -= 1;

                    var id = item.Id;

                    // Duplicate message texts under the same id are stored once.
                    if (!ContentResponses.ContainsKey(id))
                    {
                        ContentResponses[id] = new List<string>();
                    }

                    if (!ContentResponses[id].Contains((item.Message)))
                    {
                        ContentResponses[id].Add(item.Message);
                    }

                    // Only the exact role "user" gets a user card; any other role is rendered as
                    // an AI response.
                    if (item.Role == "user")
                    {
                        _paragraphTmp = new Paragraph
                        {
                            Name = $"{MessageType.HumanMessage}{item.CreatedAt.ToUnixTimeMilliseconds()}",
                        };

                        // lastBlock was set from the anchor paragraph, so during a history load
                        // this insert-after branch is the one taken.
                        if (lastBlock is not null)
                        {
                            var block = UserMessageCard(UserProfile.Username, item.Message, item.CreatedAt.DateTime.ToLocalTime());

                            Document.Blocks.InsertAfter(lastBlock, block);
                            lastBlock = block;
                        }
                        else
                        {
                            var block = UserMessageCard(UserProfile.Username, item.Message, item.CreatedAt.DateTime.ToLocalTime());
                            Document.Blocks.Add(block);
                            lastBlock = block;
                        }

                        // Clears the streaming state after each user card, so the AI message that
                        // follows is rendered from a clean state.
                        ResetVariable();
                    }
                    else
                    {
                        if (lastBlock is not null)
                        {
                            var block = ResponseMessageHeader(item.CreatedAt.DateTime.ToLocalTime());
                            Document.Blocks.InsertAfter(lastBlock, block);
                            lastBlock = block;
                            // When the item type equals the lowercased Citation name, the whole
                            // message is parsed as one citation block and is not split on code
                            // fences.
                            DisplayMessage(ParseHistoryMessage(item.Message, item.Type == MessageType.Citation.ToLower()));
                        }
                        else
                        {
                            Document.Blocks.Add(ResponseMessageHeader(item.CreatedAt.DateTime.ToLocalTime()));
                            DisplayMessage(ParseHistoryMessage(item.Message, item.Type == MessageType.Citation.ToLower()));
                        }

                        // ContentId is assigned before CrossCheckHistoryResponse runs, which
                        // happens only for items with no citations.
                        ContentId = id;

                        if (item.Citations.Count == 0)
                        {
                            CrossCheckHistoryResponse();
                        }

                        #region set active chat screen

                        // Among the last two items, the first AI item switches the chat screen on
                        // once and re-enables scrolling and auto refresh.
                        if (total < 2)
                        {
                            if (!isActiveChatScreen)
                            {
                                this.SetActiveChatScreen(true);
                                isActiveChatScreen = true;
                            }
                            RichTextBoxBehavior.DisableScrollToEnd(false);
                            IsAutoRefreshView = true;
                        }

                        // When the final item is an AI response, the scroll target becomes its
                        // last rendered block and no longer the old bottom block.
                        if (total < 1)
                            endDocument = lastBlock;

                        #endregion set active chat screen
                    }

                    // Keeps createdAt at the oldest timestamp. With createdAt 0 and items at 100,
                    // 200 and 300, it becomes 100 on the first item, and the later items skip the
                    // assignment.
                    if (createdAt != 0 && createdAt <= (item.CreatedAt).ToUnixTimeMilliseconds())
                    {
                        continue;
                    }

                    createdAt = item.CreatedAt.ToUnixTimeMilliseconds();
                }

                IsAutoRefreshView = true;
                // Only documents with at least 20 blocks scroll to endDocument; shorter ones are
                // left where they are.
                if (Document.Blocks.Count >= 20 && endDocument is not null)
                {
                    endDocument.Margin = new Thickness(0, 0, 0, 0);
                    endDocument.BringIntoView();
                }

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Releases the guard on every path, including early returns and exceptions.
                isProcessHistory = false;
            }
        }

        #endregion Get history chat

        /// <summary>
        /// Removes at most one trailing LineBreak; a null paragraph or one ending in another inline
        /// is left unchanged.
        /// </summary>
        private void RemoveLastLineBreak(ref Paragraph paragraph)
        {
            if (paragraph is not null && paragraph.Inlines.LastInline is LineBreak)
            {
                paragraph.Inlines.Remove(paragraph.Inlines.LastInline);
            }
        }

        /// <summary>
        /// Converts each parsed block into a new paragraph inserted after lastBlock, moving
        /// lastBlock forward each time. Code blocks also get a header container inserted ahead of
        /// their paragraph.
        /// </summary>
        public void DisplayMessage(ParseMessage parseMessage)
        {
            Paragraph _flowTmp = new Paragraph();
            BlockUIContainer _blockHeaderTmp = null;

            foreach (var item in parseMessage.ParseMessages)
            {
                _blockHeaderTmp = null;
                // Each block starts with a fresh paragraph and no header, so formatting from one
                // block never carries into the next.
                _flowTmp = new Paragraph();

                switch (item.TypeOfMessage)
                {
                    case BlockMessageType.Code:
                        _flowTmp = new Paragraph()
                        {
                            Background = Brushes.LightGray,
                            BorderBrush = Brushes.Black,
                            Foreground = Brushes.Black,
                            Padding = new Thickness(10, 0, 10, 0)
                        };

                        // Every code block gets a header; an empty header is used when no language
                        // was recognized.
                        if (!string.IsNullOrEmpty(item.Header))
                        {
                            _blockHeaderTmp = BlockCodeHeader(item.Header);
                        }
                        else
                        {
                            _blockHeaderTmp = BlockCodeHeader("");
                        }

                        // Comment detection is decided once per block from its first text. A block
                        // starting with "//" colors every line green; any other block colors none
                        // green.
                        if (item.Content.TrimStart().StartsWith("//"))
                            isCommentLine = true;
                        else
                            isCommentLine = false;

                        foreach (var line in item.Content.EachLine())
                        {
                            foreach (var word in line.Split(' '))
                            {
                                if (isCommentLine)
                                {
                                    _flowTmp.Inlines.Add(new Run(word + " ")
                                    {
                                        Foreground = Brushes.Green,
                                        Background = Brushes.Transparent,
                                        FontWeight = FontWeights.Normal
                                    });
                                }
                                else
                                {
                                    // Keywords are matched case-insensitively after trimming, so
                                    // "Return" and "return" are both blue.
                                    if (keywords.Contains(word.ToLower().Trim()))
                                    {
                                        lock (_itemsLockDoc)
                                        {
                                            _flowTmp.Inlines.Add(new Run(word + " ")
                                            {
                                                Foreground = Brushes.Blue,
                                                FontWeight = FontWeights.Normal,
                                            });
                                        }
                                    }
                                    else if (word.Length > 0)
                                    {
                                        _flowTmp.Inlines.Add(new Run(word + " ")
                                        {
                                            Background = Brushes.Transparent,
                                            Foreground = Brushes.Black,
                                            FontWeight = FontWeights.Normal,
                                        });
                                    }
                                    else
                                    {
                                        // Empty words come from runs of spaces, and each becomes a
                                        // single space run, which keeps indentation. For example,
                                        // "    x" splits into four empty words and "x", giving
                                        // four space runs and then "x ".
                                        _flowTmp.Inlines.Add(new Run(" ")
                                        {
                                            Background = Brushes.Transparent,
                                            Foreground = Brushes.Black,
                                            FontWeight = FontWeights.Normal,
                                        });
                                    }
                                }
                            }

                            // Each source line ends with an explicit LineBreak, because the split
                            // on spaces removes no newlines but the runs carry none either.
                            _flowTmp.Inlines.Add(new LineBreak());
                        }
                        break;

                    case BlockMessageType.Text:
                        foreach (var line in item.Content.EachLine())
                        {
                            // Lines starting with "###" become one bold run in caption font size,
                            // with every "###" removed.
                            if (line.StartsWith("###"))
                            {
                                #region format to bold with h3

                                _flowTmp.Inlines.Add(new Run(line.Replace("###", "") ?? "")
                                {
                                    Background = Brushes.Transparent,

                                    FontWeight = FontWeights.Bold,
                                    FontSize = System.Windows.SystemFonts.CaptionFontSize,
                                });

                                #endregion format to bold with h3
                            }
                            else
                            {
                                foreach (var word in line.Split(' '))
                                {
                                    // A word containing a backtick loses all its backticks and
                                    // shows in orange, followed by a separate space run.
                                    if (word.Contains("`"))
                                    {
                                        _flowTmp.Inlines.Add(new Run(word.Replace("`", "") ?? "")
                                        {
                                            Foreground = Brushes.Orange,

                                            FontWeight = FontWeights.Normal,
                                        });
                                        _flowTmp.Inlines.Add(new Run(" ")
                                        {
                                            Foreground = Brushes.Transparent,

                                            FontWeight = FontWeights.Normal,
                                        });
                                    }
                                    else if (word.Contains("**"))
                                    {
                                        // A word containing "**" loses every asterisk and is shown
                                        // bold.
                                        _flowTmp.Inlines.Add(new Run($"{word.Replace("*", "")}" + " ")
                                        {
                                            Background = Brushes.Transparent,

                                            FontWeight = FontWeights.Bold,
                                        });
                                    }
                                    else
                                    {
                                        _flowTmp.Inlines.Add(new Run(word + " ")
                                        {
                                            Background = Brushes.Transparent,

                                            FontWeight = FontWeights.Normal,
                                        });
                                    }
                                }

                                _flowTmp.Inlines.Add(new LineBreak());
                            }
                        }

                        break;

                    case BlockMessageType.Citation:
                        foreach (var line in item.Content.EachLine())
                        {
                            string processedText = line;
                            // Replace removes every occurrence and not only the leading one, so
                            // tabs and "\t-" pairs inside the line are stripped too.
                            if (processedText.StartsWith("\t-"))
                            {
                                processedText = processedText.Replace("\t-", "");
                            }
                            if (processedText.StartsWith("\t"))
                            {
                                processedText = processedText.Replace("\t", "");
                            }
                            bool isBold = false;
                            // Lines that still start with "-" after tab stripping are shown bold
                            // when they fall through to plain words.
                            if (processedText.Trim().StartsWith("-"))
                            {
                                isBold = true;
                            }

                            // For "See Source [2]: [Guide](u)", group 1 is "See Source [2]: ",
                            // group 3 is "Guide" and group 4 is "u". The text before the link
                            // stays plain and the link becomes a Hyperlink.
                            Regex sourceRegex = new Regex(@"^(.*?\s*Source\s*\[\d+\]:\s*)(\[\s*(.*?)\s*\]\((.*?)\))");
                            Match sourceMatch = sourceRegex.Match(processedText);

                            if (sourceMatch.Success)
                            {
                                _flowTmp.Inlines.Add(new LineBreak());
                                string sourcePart = sourceMatch.Groups[1].Value;
                                string linkText = sourceMatch.Groups[3].Value;
                                string linkUrl = sourceMatch.Groups[4].Value;
                                _flowTmp.Inlines.Add(new Run(sourcePart));
                                // A relative or malformed URL leaves the link without a target.
                                Hyperlink hyperlink = new Hyperlink(new Run(linkText))
                                {
                                    NavigateUri = Uri.TryCreate(linkUrl, UriKind.Absolute, out Uri navigateUri) ? navigateUri : null
                                };
                                // Navigation hands the absolute URI to the operating system shell,
                                // which opens it with the default handler.
                                hyperlink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler((sender, e) =>
                                {
                                    Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
                                    {
                                        UseShellExecute = true,
                                    });
                                });
                                _flowTmp.Inlines.Add(hyperlink);
                            }
                            else
                            {
                                // Matches "[text](url)" where the text may be wrapped in "**".
                                // Group 1 holds the bold form and group 2 the plain one; only
                                // one of them matches, so together they give the link text.
                                Regex regex = new Regex(@"\[\s*(?:\*\*(.*?)\*\*|([^*]+))\s*\]\((.*?)\)");

                                Match match = regex.Match(processedText);

                                if (match.Success)
                                {
                                    string linkText = match.Groups[1].Value + match.Groups[2].Value;

                                    string linkUrl = match.Groups[3].Value;

                                    Hyperlink hyperlink = new Hyperlink(new Run(linkText))
                                    {
                                        NavigateUri = Uri.TryCreate(linkUrl, UriKind.Absolute, out Uri navigateUri) ? navigateUri : null,
                                        FontWeight = FontWeights.Bold,
                                        TextDecorations = null
                                    };

                                    // Markdown-style links are shown bold, without underline and
                                    // in a fixed blue, followed by a line break.
                                    hyperlink.Foreground = new BrushConverter().ConvertFromString("#4daafc") as System.Windows.Media.Brush;
                                    hyperlink.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler((sender, e) =>
                                    {
                                        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
                                        {
                                            UseShellExecute = true,
                                        });
                                    });

                                    _flowTmp.Inlines.Add(hyperlink);
                                    _flowTmp.Inlines.Add(new LineBreak());
                                }
                                else
                                {
                                    // Lines with no link are formatted word by word with the same
                                    // backtick and "**" rules as text blocks, plus single-asterisk
                                    // and dash rules.
                                    foreach (var word in processedText.Split(' '))
                                    {
                                        if (word.Contains("`"))
                                        {
                                            _flowTmp.Inlines.Add(new Run(word.Replace("`", "") ?? "")
                                            {
                                                Foreground = Brushes.Orange,

                                                FontWeight = FontWeights.Normal,
                                            });
                                            _flowTmp.Inlines.Add(new Run(" ")
                                            {
                                                Foreground = Brushes.Transparent,

                                                FontWeight = FontWeights.Normal,
                                            });
                                        }
                                        else if (word.Contains("**"))
                                        {
                                            _flowTmp.Inlines.Add(new Run($"{word.Replace("*", "")}" + " ")
                                            {
                                                Background = Brushes.Transparent,

                                                FontWeight = FontWeights.Bold,
                                            });
                                        }
                                        else if (word.StartsWith("*") && word.EndsWith("*"))
                                        {
                                            // A word wrapped in single asterisks, such as
                                            // "*note*", starts a new line and is shown small and
                                            // gray without the asterisks.
                                            _flowTmp.Inlines.Add(new LineBreak());
                                            string formattedWord = word.Trim('*');
                                            _flowTmp.Inlines.Add(new Run(formattedWord)
                                            {
                                                FontSize = 12,
                                                Foreground = Brushes.Gray
                                            });
                                            _flowTmp.Inlines.Add(new Run(" "));
                                        }
                                        else if (word.StartsWith("-"))
                                        {
                                            // A word starting with "-" starts a new line with a
                                            // bold bullet. For example, "-item" gives "•" followed
                                            // by " item ".
                                            _flowTmp.Inlines.Add(new LineBreak());
                                            _flowTmp.Inlines.Add(new Run("•")
                                            {
                                                FontSize = 14,
                                                FontWeight = FontWeights.Bold
                                            });

                                            string formattedText = word.Substring(1).Trim();
                                            _flowTmp.Inlines.Add(new Run($" {formattedText} ")
                                            {
                                                FontSize = 14,
                                                FontWeight = FontWeights.Normal,
                                                Foreground = Brushes.Black
                                            });
                                        }
                                        else
                                        {
                                            _flowTmp.Inlines.Add(new Run(word + " ")
                                            {
                                                Background = Brushes.Transparent,
                                                FontWeight = isBold ? FontWeights.Bold : FontWeights.Normal
                                            });
                                        }
                                    }
                                    _flowTmp.Inlines.Add(new LineBreak());
                                }
                            }
                        }

                        break;

                    default:
                        break;
                }

                // With no cursor the paragraph is appended at the end of the document, and any
                // code header is not added on this path.
                if (lastBlock is null)
                {
                    Document.Blocks.Add(_flowTmp);
                }
                else
                {
                    if (_blockHeaderTmp is not null)
                    {
                        Document.Blocks.InsertAfter(lastBlock, _blockHeaderTmp);
                        lastBlock = _blockHeaderTmp;
                    }

                    // The inlines move into a new paragraph, and only Background and Padding are
                    // copied over. Code text keeps its colors because each run sets its own
                    // Foreground.
                    var flow = new Paragraph();

                    flow.Inlines.AddRange(_flowTmp.Inlines.ToList());

                    flow.Background = _flowTmp.Background;

                    flow.Padding = _flowTmp.Padding;

                    Document.Blocks.InsertAfter(lastBlock, flow);

                    lastBlock = flow;
                }
            }
        }

        /// <summary>
        /// Splits an AI message into an ordered list of blocks, with Index counting from 1. Parts
        /// alternate between text and code, starting with text, because every fence marker toggles
        /// the mode.
        /// </summary>
        public ParseMessage ParseHistoryMessage(string message, bool messageIsCitation = false)
        {
            ParseMessage parsedMessage = new ParseMessage();

            // Both fence markers split the message, and empty parts are kept, so the text and code
            // alternation stays aligned with the fences.
            var parts = message.Split(new[] { blockCodeMarkdownTypeTwo, blockCodeMarkdown }, StringSplitOptions.None);
            int index = 1;
            BlockMessage parse;

            bool isCode = false;
            // Citation messages skip fence splitting and become a single Citation block with Index
            // 1.
            if (messageIsCitation)
            {
                parse = new BlockMessage();
                parse.Content = message;
                parse.TypeOfMessage = BlockMessageType.Citation;

                parsedMessage.ParseMessages.Add(parse);

                parse.Index = index;
            }
            else
            {
                foreach (var part in parts)
                {
                    parse = new BlockMessage();
                    parse.Index = index;
                    if (isCode)
                    {
                        parse.TypeOfMessage = BlockMessageType.Code;

                        // The code part's first line is the candidate language. For
                        // "python\nprint(1)\n", the header is "python" and the content is
                        // "\nprint(1)"; an unknown first line stays in the content.
                        var lineEnd = part.IndexOf("\n");
                        var key = lineEnd >= 0 ? part.Substring(0, lineEnd) : string.Empty;

                        if ((languages.Contains(key)))
                        {
                            parse.Header = key;
                            parse.Content = part.TrimEnd().Substring(key.Length);
                        }
                        else
                        {
                            parse.Content = part.TrimEnd();
                        }
                    }
                    else
                    {
                        // A text part containing "**Citations:**" is rendered with the citation
                        // rules and not as plain text.
                        if (part.Contains("**Citations:**"))
                        {
                            parse.Content = part.TrimEnd();
                            parse.TypeOfMessage = BlockMessageType.Citation;
                        }
                        else
                        {
                            parse.Content = part.TrimEnd();
                            parse.TypeOfMessage = BlockMessageType.Text;
                        }
                    }

                    isCode = !isCode;
                    parsedMessage.ParseMessages.Add(parse);

                    index += 1;
                }
            }

            return parsedMessage;
        }

        /// <summary>
        /// Restores all per-response streaming fields to their starting values. It contains no
        /// await, so it finishes before returning to its caller.
        /// </summary>
        private async void ResetVariable()
        {
            isCommentLine = false;
            isOpenBlockCode = false;
            Title = String.Empty;
            isBold = false;
            isFirstLineInBlockCode = true;
            isAiResponding = false;
            isShowRate = true;
            languageBlockCode.Clear();
            checkEmptyLineDuplicate = "OKVISTA";
            blockStateFomart = new BlockStateFomart();
            pendingText.Clear();
            chatMessageResponse = new ChatMessageResponse();
            _paragraph = new Paragraph();
            isCanceled = false;
            waitingNumber = 0;
            isSourceCode = false;
            lines = null;
            linesLeft = 0;
            word = string.Empty;
            chatMessageId = string.Empty;
            // Discards every chunk still queued from the previous response, so it cannot be
            // rendered into the next one.
            while (!_messageQueue.IsEmpty)
            {
                _messageQueue.TryDequeue(out string chunk);
            }
        }

        /// <summary>
        /// Queues a streamed chunk and starts draining the queue. When a drain is already running,
        /// the call returns at once and that drain picks up the chunk.
        /// </summary>
        public async Task AppendRunAsync(string content)
        {
            try
            {
                _messageQueue.Enqueue(content);

                await ProcessQueueAsync(_cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                Console.WriteLine("_cancellationTokenSource Task was canceled before completion.");
            }
        }

        /// <summary>
        /// Cancels the shared token source and swallows any exception. While that source stays
        /// cancelled, drains stop before touching the queue.
        /// </summary>
        private void StopAppendMessageCancellation()
        {
            try
            {
                Console.WriteLine("Cancel event called from another function.");

                _cancellationTokenSource.Cancel();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains _messageQueue on the UI thread, passing each chunk in arrival order to
        /// ProcessMessage. The _isProcessingQueue flag allows only one drain at a time.
        /// </summary>
        private async Task ProcessQueueAsync(CancellationToken cancellationToken)
        {
            if (_isProcessingQueue) return;

            _isProcessingQueue = true;

            try
            {
                // Cancellation during this switch throws OperationCanceledException, which is
                // caught below; chunks then stay queued until ResetVariable discards them.
                await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

                while (_messageQueue.TryDequeue(out string chunk))
                {
                    ProcessMessage(chunk);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception ends this pass; the remaining chunks are retried by the tail
                // check below unless cancellation was requested.
                ExceptionHandler(ex);
            }
            finally
            {
                _isProcessingQueue = false;
            }

            // A chunk queued after the loop found the queue empty, but before the flag was
            // cleared, saw the flag still set; it is drained here.
            if (!_messageQueue.IsEmpty && !cancellationToken.IsCancellationRequested)
            {
                await ProcessQueueAsync(cancellationToken);
            }
        }

        private static string DecodeUnicodeEscapes(string input) => Regex.Replace(input, @"\\u(?<Value>[a-fA-F0-9]{4})", m => ((char)int.Parse(m.Groups["Value"].Value, System.Globalization.NumberStyles.HexNumber)).ToString());

        #region events btn send message

        /// <summary>
        /// Clears the previous response's state before sending, then opens the socket connection
        /// only when there is none or it has dropped.
        /// </summary>
        private async Task AddMessageAsync()
        {
            ResetVariable();
            try
            {
                if (_socketClient is null || !_socketClient.Connected)
                {
                    await StartChatAsync();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Asks the server to stop streaming the current chatMessageId, then restores the send
        /// controls. Declared async void, so callers cannot await it and all errors go to
        /// ExceptionHandler.
        /// </summary>
        private async void CancelResponse()
        {
            try
            {
                if (_socketClient is null || !_socketClient.Connected)
                {
                    await StartChatAsync();
                }
                var request = new CancelResponseRequest(UserProfile.Id, chatMessageId);

                await _socketClient.EmitAsync("STOP_STREAMING", Serialize.ToJson(request));
                await Task.Delay(300);
                isCanceled = true;
                BtnCancelResponseState = Visibility.Collapsed;
                BtnSendMessageState = Visibility.Visible;
                NewConversationIsEnabled = true;
                // When no AI text has arrived yet, the last "processing" header and placeholder
                // paragraphs are removed, since no response will replace them.
                if (!isAiResponding)
                {
                    var headerParagraph = Document.Blocks.OfType<Paragraph>().LastOrDefault(x => x.Name == ProcessingHeader);
                    if (headerParagraph != null)
                    {
                        Document.Blocks.Remove(headerParagraph);
                    }

                    var placeholderParagraph = Document.Blocks.OfType<Paragraph>().LastOrDefault(x => x.Name == Processing);
                    if (placeholderParagraph != null)
                    {
                        Document.Blocks.Remove(placeholderParagraph);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }

        /// <summary>
        /// Builds the read-only card for one user message: an avatar initial, the name, the local
        /// timestamp and the message text, colored from the current Visual Studio theme.
        /// </summary>
        private BlockUIContainer UserMessageCard(string userName, string message, DateTime createdAt)
        {
            var container = new BlockUIContainer();
            try
            {
                var bg = VSColorTheme.GetThemedColor(EnvironmentColors.AccentPaleBrushKey);
                var fg = VSColorTheme.GetThemedColor(EnvironmentColors.SystemCaptionTextBrushKey);

                // The theme colors come back as System.Drawing colors and are copied channel by
                // channel into WPF brushes.
                var backgroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(bg.A, bg.R, bg.G, bg.B));

                var foregroundBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(fg.A, fg.R, fg.G, fg.B));

                var mainBorder = new Border()
                {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(0, 0, 0, 10),
                    Background = backgroundBrush,
                    Name = $"BackgroundMessage{DateTime.Now.Ticks}"
                };

                // Implicit Label and TextBox styles apply the themed foreground to every label and
                // text box inside the card.
                var labelStyle = new System.Windows.Style(typeof(System.Windows.Controls.Label));
                labelStyle.Setters.Add(new Setter(System.Windows.Controls.Label.ForegroundProperty, foregroundBrush));
                mainBorder.Resources.Add(typeof(System.Windows.Controls.Label), labelStyle);

                var mainStackPanel = new StackPanel();

                mainStackPanel.Margin = new Thickness(10, 10, 10, 0);
                mainStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

                var wrapPanel = new WrapPanel();

                var circleBorder = new System.Windows.Controls.Border
                {
                    Width = 40,
                    Height = 40,
                    Margin = new Thickness(0, 0, 0, 0),
                    Background = new SolidColorBrush(System.Windows.Media.Colors.Gray),
                    CornerRadius = new CornerRadius(20),
                };

                // The avatar shows the name's first character in upper case. A null name leaves it
                // empty, and an empty name throws, which the catch below handles.
                circleBorder.Child = new System.Windows.Controls.Label()
                {
                    Content = userName?.First().ToString().ToUpper(),
                    FontSize = 20,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                };

                wrapPanel.Children.Add(circleBorder);

                var stackPanelChild = new StackPanel();
                stackPanelChild.Orientation = System.Windows.Controls.Orientation.Vertical;

                var personName = new System.Windows.Controls.Label()
                {
                    Content = userName,
                };

                var dateCreated = new System.Windows.Controls.Label()
                {
                    Content = createdAt,
                };

                stackPanelChild.Children.Add(personName);
                stackPanelChild.Children.Add(dateCreated);

                wrapPanel.Children.Add(stackPanelChild);

                // A borderless read-only TextBox keeps the message selectable while looking like
                // plain text.
                var messageTextBox = new System.Windows.Controls.TextBox() { Text = message, IsReadOnly = true, Padding = new Thickness(0, 10, 0, 0), BorderThickness = new Thickness(0), Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent), TextWrapping = System.Windows.TextWrapping.Wrap };
                var textStyle = new System.Windows.Style(typeof(System.Windows.Controls.TextBox));
                textStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.ForegroundProperty, foregroundBrush));

                mainStackPanel.Resources.Add(typeof(System.Windows.Controls.TextBox), textStyle);

                mainStackPanel.Children.Add(wrapPanel);
                mainStackPanel.Children.Add(messageTextBox);

                mainBorder.Child = mainStackPanel;

                container.Child = mainBorder;

                return container;
            }
            catch (Exception ex)
            {
                // On failure the error is reported and the container is returned, possibly without
                // a child.
                ExceptionHandler(ex);
            }

            return container;
        }
        #endregion events btn send message
    }
}
