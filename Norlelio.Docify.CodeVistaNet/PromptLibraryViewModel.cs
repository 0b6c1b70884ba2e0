/*
 * Backs a prompt library panel: it loads prompt entries through the use case, keeps a full sorted
 * copy and a filtered list for binding, and narrows that list by name whenever SearchText changes.
 * Selecting an entry either renders its template into the bound RichTextBox or publishes the
 * template text through PromptLibraryEventHandler. The same handler drives reloads, since a
 * LoadSolution event clears the search and fetches the list again. Rendering first splits the
 * template into alternating text and fenced code blocks in ParseTemplateMessage, then
 * DisplayMessage turns each block into a styled paragraph appended to the document.
 * LoadTemplateById renders only when RichTextBoxRef has been set.
 */
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;
using System;
using Microsoft.VisualStudio.PlatformUI;
using System.Collections.Generic;
using System.ComponentModel;
using Norlelio.Docify.Domain.PromptLibrary.Model;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Documents;

namespace Norlelio.Docify.CodeVistaNet
{
    public class PromptLibraryViewModel : INotifyPropertyChanged
    {
        private readonly IPromptLibraryUseCase _promptLibraryUseCase;
        private readonly PromptLibraryEventHandler _promptLibraryEventHandler;
        /// <summary>
        /// Replaced wholesale rather than mutated, so each assignment raises PropertyChanged for
        /// the whole list.
        /// </summary>
        private List<PromptLibraryData> _promptLibraryModels;
        /// <summary>
        /// The first SearchPromptLibrary call only clears this flag and filters nothing. For
        /// example, when SearchText first goes from null to "" on a LoadSolution event, that call
        /// is used up here.
        /// </summary>
        private bool IsFirstSearch { get; set; } = true;
        /// <summary>
        /// Holds the sorted result of the last successful load. Searches always filter from it, so
        /// narrowing and then widening the search brings back every entry. A failed or empty load
        /// leaves it unchanged.
        /// </summary>
        List<PromptLibraryData> OriginalListPromptLibrary = new List<PromptLibraryData>();
        private static bool IsAutoRefreshView = true;


        #region Binding

        /// <summary>
        /// Insertion point for DisplayMessage. LoadTemplateById sets it to the document's first
        /// block, and each rendered block then moves it to the paragraph just appended.
        /// </summary>
        private Block lastBlock = null;
        private RichTextBox _richTextBoxRef;
        /// <summary>
        /// Taken only around adding keyword runs in DisplayMessage.
        /// </summary>
        private object _itemsLockDoc = new object();
        private bool _isOpen;
        private string _searchText;
        /// <summary>
        /// Set once per code line in DisplayMessage and applied to every word of that line, so in
        /// "int x = 1; // note" the words before the marker are green too.
        /// </summary>
        private bool isCommentLine;
        private Visibility _errorMessageVisibility = Visibility.Collapsed;
        private Visibility _promptLibrarySearchVisibility = Visibility.Collapsed;

       
        /// <summary>
        /// Invoked, if set, at the start of every load and before the use case is queried.
        /// </summary>
        public Action AddPlaceholderAction { get; set; }

        public List<PromptLibraryData> PromptLibraryModels
        {
            get { return _promptLibraryModels; }
            set
            {
                _promptLibraryModels = value;
                OnPropertyChanged(nameof(PromptLibraryModels));
            }
        }

        public RichTextBox RichTextBoxRef
        {
            get { return _richTextBoxRef; }
            set
            {
                _richTextBoxRef = value;
                // Assigning a box clears all of its existing blocks, so nothing rendered earlier
                // stays in it.
                RichTextBoxRef.Document.Blocks.Clear();
                OnPropertyChanged(nameof(RichTextBoxRef));
            }
        }

        

        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen != value)
                {
                    _isOpen = value;
                    OnPropertyChanged(nameof(IsOpen));
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Redundant sets are ignored, so filtering runs only when the text actually
                // changes.
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    // Filtering runs synchronously after the notification, against
                    // OriginalListPromptLibrary.
                    SearchPromptLibrary(SearchText);

                }
            }
        }

        public Visibility ErrorMessageVisibility
        {
            get { return _errorMessageVisibility; }
            set
            {
                if (_errorMessageVisibility != value)
                {
                    _errorMessageVisibility = value;
                    OnPropertyChanged(nameof(ErrorMessageVisibility));
                }
            }
        }

        public Visibility PromptLibrarySearchVisibility
        {
            get { return _promptLibrarySearchVisibility; }
            set
            {
                if (_promptLibrarySearchVisibility != value)
                {
                    _promptLibrarySearchVisibility = value;
                    OnPropertyChanged(nameof(PromptLibrarySearchVisibility));
                }
            }
        }

        #endregion

        #region Remind List LanguageList

        /// <summary>
        /// Compared exactly and case-sensitively with the first line after a fence, so "CSharp" or
        /// "csharp " is not taken as a header.
        /// </summary>
        string[] languages = { "xaml", "csharp", "java", "javascript", "html", "css", "xml", "json", "cpp", "kotlin", "php", "python", "ruby", "rust", "typescript", "sql", "c", "sh", "shell", "aspx" };
        /// <summary>
        /// Matched against the lowercased, trimmed word, so "Public" is coloured too. A word with
        /// punctuation attached, such as "if(", does not match. Repeated entries change nothing for
        /// Contains.
        /// </summary>
        string[] keywords = { "public", "private", "void", "using", "static", "class", "string", "using", "class", "string", "class", "class", "function", "enum", "interface", "internal", "internal", "namespace", "new", "override", "public", "ref", "console", "if", "else", "switch", "case", "break", "continue", "while", "for" };

        #endregion

        #region Contructors

        private PromptLibraryData _promptLibraryData;

        /// <summary>
        /// Dependencies come from ServiceLocator, and the event subscription lets LoadSolution
        /// events reload the list.
        /// </summary>
        public PromptLibraryViewModel()
        {
            _promptLibraryEventHandler = ServiceLocator.Resolve<PromptLibraryEventHandler>();
            _promptLibraryUseCase = ServiceLocator.Resolve<IPromptLibraryUseCase>();
            PromptLibraryModels = new List<PromptLibraryData>();
            _promptLibraryEventHandler.EventListen += HandlePromptLibraryEvent;
            _promptLibraryData = new PromptLibraryData();
        }
        #endregion

        #region Load List prompt from DB
        /// <summary>
        /// page, size and name are passed to the use case unchanged. On success both lists are
        /// replaced with sorted copies and the search panel is shown. On an empty result or an
        /// exception, the error is shown, search is hidden and the previous lists stay as they
        /// were.
        /// </summary>
        public async Task LoadPromptLibraryAsync(int page, int size, string name)
        {
            try
            {
                AddPlaceholderAction?.Invoke();
                PromptLibraryModel promptLibraryModel = await _promptLibraryUseCase.GetPromptLibrary(page, size, name);
                // A null model, a null wrapper, null data and an empty collection all take the
                // same error path.
                if (promptLibraryModel == null || promptLibraryModel.DataWrapper?.Data == null || !promptLibraryModel.DataWrapper.Data.Any())
                {
                    ErrorMessageVisibility = Visibility.Visible;
                    PromptLibrarySearchVisibility = Visibility.Collapsed;
                    return;
                }


                // The sort key is the integer after the first two characters of Code, so codes
                // like "PL2" and "PL12" sort as 2 before 12 rather than by text. A shorter Code or
                // a non-numeric suffix throws, and the catch then shows the error like an empty
                // result.
                var sortedList = promptLibraryModel.DataWrapper.Data.OrderBy(p => int.Parse(p.Code.Substring(2))).ToList();
                // The bound list and the original are separate copies, so later filter assignments
                // never alter the original.
                PromptLibraryModels = new List<PromptLibraryData>(sortedList);
                OriginalListPromptLibrary = new List<PromptLibraryData>(PromptLibraryModels);
                ErrorMessageVisibility = Visibility.Collapsed;
                PromptLibrarySearchVisibility = Visibility.Visible;

            }
            catch (Exception)
            {
                // Any exception, whether from the query or from parsing a Code in the sort, ends
                // the same way as an empty result.
                ErrorMessageVisibility = Visibility.Visible;
                PromptLibrarySearchVisibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Search  List

        /// <summary>
        /// Matches are case-insensitive substrings of Name, so "mail" finds "Email draft". A null
        /// or whitespace-only name restores the full list.
        /// </summary>
        public void SearchPromptLibrary(string name)
        {
            if (IsFirstSearch)
            {
                IsFirstSearch = false;
            }
            else
            {
                if (String.IsNullOrWhiteSpace(name))
                {
                    PromptLibraryModels = new List<PromptLibraryData>(OriginalListPromptLibrary).ToList();
                    ErrorMessageVisibility = Visibility.Collapsed;
                }
                else
                {
                    PromptLibraryModels = OriginalListPromptLibrary.Where(p => p.Name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                        .ToList();
                }
                 // This runs for both branches and overrides the earlier collapse. The error shows
                 // when nothing matches, for example a search for "zzz", and also when the
                 // original list itself is empty.
                 ErrorMessageVisibility = PromptLibraryModels == null || !PromptLibraryModels.Any() ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region Selection Prompt
        /// <summary>
        /// Searches only the current filtered list, so an entry hidden by the search returns null
        /// even if it was loaded.
        /// </summary>
        public PromptLibraryData GetTemplateById(string id)
        {
            if (PromptLibraryModels != null)
            {
                return PromptLibraryModels.FirstOrDefault(item => item.Id == id);
            }
            return null;
        }

        /// <summary>
        /// The document gets at least one paragraph first, so lastBlock is never null here and
        /// DisplayMessage takes its appending path. An unknown id or an empty template leaves only
        /// that paragraph. Repeated calls append after earlier content, because only reassigning
        /// RichTextBoxRef clears the document.
        /// </summary>
        public void LoadTemplateById(string id)
        {
            var template = GetTemplateById(id);

            if (RichTextBoxRef != null)
            {
                if (RichTextBoxRef.Document.Blocks.FirstBlock == null)
                {
                    RichTextBoxRef.Document.Blocks.Add(new Paragraph()
                    {
                        Foreground = Brushes.Black
                    });
                }
                lastBlock = RichTextBoxRef.Document.Blocks.FirstBlock;

                if (template != null && !String.IsNullOrEmpty(template.Template))
                {
                    DisplayMessage(ParseTemplateMessage(template.Template));
                }
            }
        }

        /// <summary>
        /// Does nothing when the id is not in the current filtered list. Otherwise it sends the raw
        /// template text with UpdateSelecttion.
        /// </summary>
        public async void PublishTemplateEvent(string id)
        {
            var template = GetTemplateById(id);

            if (template != null)
            {
                _promptLibraryEventHandler.PublishEvent(this, new PromptLibraryEventArgs(PromptLibraryTypeEvent.UpdateSelecttion, template.Template));
            }
        }

        #endregion


        #region Event handle

        /// <summary>
        /// Requests page 1 with size 100 and an empty name. Callers do not await it, so they
        /// continue before the load finishes.
        /// </summary>
        private async void ReloadPromptLibrary()
        {
            await LoadPromptLibraryAsync(1, 100, "");

        }

        /// <summary>
        /// Clearing SearchText first refilters against the old original list; the reload then
        /// replaces both lists when it completes.
        /// </summary>
        private async void HandlePromptLibraryEvent(object sender, PromptLibraryEventArgs e)
        {
            if (e.EventType == PromptLibraryTypeEvent.LoadSolution)
            {
                SearchText = String.Empty;
                ReloadPromptLibrary();
            }

        }
        #endregion

        #region Action Close
        /// <summary>
        /// Each read of the property builds a new DelegateCommand.
        /// </summary>
        public System.Windows.Input.ICommand ActionClosePromptLibrary => new DelegateCommand(() =>
        {
            ClosePromptLibrary();
        });

        /// <summary>
        /// Clearing the search restores the full list before ClosePromptLibrary is published with
        /// an empty payload.
        /// </summary>
        private async void ClosePromptLibrary()
        {
            SearchText = String.Empty;
            _promptLibraryEventHandler.PublishEvent(this, new PromptLibraryEventArgs(PromptLibraryTypeEvent.ClosePromptLibrary, ""));
        }
        #endregion

        #region Handle Event

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Parse and view data From Template

        /// <summary>
        /// Both ``` and ~~~ act as fences, and segments alternate text, code, text, and so on,
        /// starting with text. Index counts from 1. For example, "Intro ```csharp\nvar x;``` end"
        /// gives three blocks: text "Intro", code with Header "csharp" and Content "\nvar x;", then
        /// text " end". A template that starts with a fence yields an empty first text block. Text
        /// after an unclosed fence becomes code.
        /// </summary>
        public ParseMessage ParseTemplateMessage(String message)
        {
            ParseMessage parseMessage = new ParseMessage();

            int index = 1;
            bool isCode = false;
            BlockMessage block;
            foreach (var segment in message.Split(new string[] { "```", "~~~" }, StringSplitOptions.None))
            {
                block = new BlockMessage();
                block.Index = index;
                if (isCode)
                {
                    block.TypeOfMessage = BlockMessageType.Code;
                    String firstLine;

                    // Only the first line is tested as a language name. Without a newline the
                    // whole segment is tested, so "```sql```" yields Header "sql" and empty
                    // Content.
                    int newLineIndex = segment.IndexOf("\n");
                    if (newLineIndex >= 0)
                    {
                        firstLine = segment.Substring(0, newLineIndex);
                    }
                    else
                    {
                        firstLine = segment;
                    }
                    if (languages.Contains(firstLine))
                    {
                        block.Header = firstLine;
                        // The content keeps the newline that followed the language name.
                        block.Content = segment.TrimEnd().Substring(firstLine.Length);
                    }
                    else
                    {
                        block.Content = segment.TrimEnd();
                    }
                }
                else
                {
                    block.Content = segment.TrimEnd();
                    block.TypeOfMessage = BlockMessageType.Text;
                }
                // Toggling once per segment is what makes the fences pair up, whichever of the two
                // markers is used.
                isCode = !isCode;
                parseMessage.ParseMessages.Add(block);
                index++;
            }


            return parseMessage;
        }


        //View data
        public void DisplayMessage(ParseMessage parseMessage)
        {
            // Each parsed block becomes one paragraph, built line by line with a Run per
            // space-separated word and a LineBreak after each non-heading line.
            Paragraph paragraph;
            BlockUIContainer headerBlock = null;
            foreach (var block in parseMessage.ParseMessages)
            {

                headerBlock = null;
                paragraph = new Paragraph();
                switch (block.TypeOfMessage)
                {
                    case BlockMessageType.Text:
                        foreach (var line in block.Content.EachLine())
                        {

                            // Every "###" in the line is removed, and the whole line gets one
                            // bold, caption-size run.
                            if (line.StartsWith("###"))
                            {
                                paragraph.Inlines.Add(new Run(line.Replace("###", "") ?? "")
                                {
                                    Background = Brushes.Transparent,
                                    FontWeight = FontWeights.Bold,
                                    FontSize = SystemFonts.CaptionFontSize
                                });

                            }
                            else
                            {
                                // A backtick anywhere marks the word, and that check runs before
                                // the one for bold. "`foo`" shows "foo" in orange, and "**bold**"
                                // shows "bold " with every asterisk removed.
                                foreach (var word in line.Split(' '))
                                {
                                    if (word.Contains("`"))
                                    {
                                        paragraph.Inlines.Add(new Run(word.Replace("`", "") ?? "")
                                        {
                                            Foreground = Brushes.Orange,
                                            FontWeight = FontWeights.Normal,
                                        });
                                        // The space after an orange word goes in its own run with
                                        // a transparent foreground.
                                        paragraph.Inlines.Add(new Run(" ")
                                        {
                                            Foreground = Brushes.Transparent,
                                            FontWeight = FontWeights.Normal,
                                        });
                                    }
                                    else if (word.Contains("**"))
                                    {
                                        paragraph.Inlines.Add(new Run(word.Replace("*", "") + " ")
                                        {
                                            Background = Brushes.Transparent,
                                            FontWeight = FontWeights.Bold
                                        });
                                    }
                                    else
                                    {
                                        paragraph.Inlines.Add(new Run(word + " ")
                                        {
                                            Background = Brushes.Transparent,
                                            FontWeight = FontWeights.Normal
                                        });

                                    }
                                }

                                paragraph.Inlines.Add(new LineBreak());
                            }

                        }
                        break;
                    case BlockMessageType.Code:
                        // This replaces the paragraph made at the top of the loop, so code blocks
                        // get their own background, border brush and padding.
                        paragraph = new Paragraph

                        {
                            Background = Brushes.LightGray,
                            BorderBrush = Brushes.Black,
                            Foreground = Brushes.Black,
                            Padding = new Thickness(10, 0, 10, 0),
                        };
                        foreach (var line in block.Content.EachLine())
                        {
                            int doubleSlashIndex = line.IndexOf("//");
                            if (doubleSlashIndex >= 0 && (doubleSlashIndex == 0 || char.IsWhiteSpace(line[doubleSlashIndex - 1])))
                            {
                                isCommentLine = true;
                            }
                            else { isCommentLine = false; }

                            foreach (var word in line.Split(' '))
                            {
                                if (isCommentLine)
                                {
                                    paragraph.Inlines.Add(new Run(word + " ")
                                    {
                                        Foreground = Brushes.Green,
                                        Background = Brushes.Transparent,
                                        FontWeight = FontWeights.Normal
                                    });
                                }
                                else
                                {
                                    if (keywords.Contains(word.ToLower().Trim()))
                                    {
                                        lock (_itemsLockDoc)
                                        {
                                            paragraph.Inlines.Add(new Run(word + " ")
                                            {
                                                Foreground = Brushes.Blue,
                                                FontWeight = FontWeights.Normal
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // Runs of spaces split into empty words, and each one
                                        // becomes a single-space run. So "    int" gives four
                                        // space runs followed by "int ", which keeps the
                                        // indentation.
                                        if (word.Length > 0)
                                        {
                                            paragraph.Inlines.Add(new Run(word + " ")
                                            {
                                                Background = Brushes.Transparent,
                                                Foreground = Brushes.Black,
                                                FontWeight = FontWeights.Normal
                                            });
                                        }
                                        else
                                        {
                                            paragraph.Inlines.Add(new Run(" ")
                                            {
                                                Background = Brushes.Transparent,
                                                Foreground = Brushes.Black,
                                                FontWeight = FontWeights.Normal
                                            });
                                        }
                                    }
                                }
                            }
                            paragraph.Inlines.Add(new LineBreak());
                        }
                        break;

                }

                //Displaying message
                if (lastBlock == null)
                {
                    // With no insertion point, the built paragraph is appended to the document as
                    // it is.
                    RichTextBoxRef.Document.Blocks.Add(paragraph);
                }
                else
                {
                    if (headerBlock != null)
                    {
                        //Add the flowdocument
                        RichTextBoxRef.Document.Blocks.InsertAfter(lastBlock, headerBlock);
                        lastBlock = headerBlock;
                    }

                    // Only the inlines, Background and Padding are carried over, so the code
                    // paragraph's Foreground and BorderBrush are not on the appended copy.
                    Paragraph newParagraph = new Paragraph();
                    // ToList snapshots the inlines first, because an inline can belong to only one
                    // paragraph and adding it to newParagraph takes it out of paragraph while the loop would
                    // still be reading it.
                    newParagraph.Inlines.AddRange(paragraph.Inlines.ToList());
                    newParagraph.Background = paragraph.Background;
                    newParagraph.Padding = paragraph.Padding;
                    //Add message
                    RichTextBoxRef.Document.Blocks.Add(newParagraph);
                    lastBlock = newParagraph;



                    // Runs after every block over the whole document, so all paragraphs, including
                    // earlier ones, end with zero margin and padding. That also removes the
                    // padding just copied onto code blocks.
                    foreach (var item in RichTextBoxRef.Document.Blocks)
                    {
                        if (item is Paragraph documentParagraph)
                        {
                            // Remove margins
                            documentParagraph.Margin = new Thickness(0);
                            // Remove padding
                            documentParagraph.Padding = new Thickness(0);
                        }

                    }
                }

            }

        }

        #endregion







    }
}
