/*
 * Shows a pending code suggestion as grey intra-text adornment in any text view and lets TAB
 * accept it. InlineTaggerProvider, found through MEF, gives each view one InlineHintsTagger and
 * chains one TabCustomCommandTagger into that view's command handling. A caller sets the
 * completion flag with TriggerFromCompletionSource and passes the span, hint text and log data to
 * UpdateSpans, which raises TagsChanged. The editor then calls GetTags, which yields one adornment
 * at the first span; once that tag has been consumed, it marks the hint as showing and logs the
 * response. Caret moves and the command filter call ClearHints, which empties the spans and
 * removes the tag.
 */
using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("text")]
    [TagType(typeof(IntraTextAdornmentTag))]
    public class InlineTaggerProvider : IViewTaggerProvider
    {
        /// <summary>
        /// MEF composition fills this in; it is null only if the provider is constructed without
        /// MEF.
        /// </summary>
        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService = null;

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            // Tags are produced only for the view's top buffer; a request for any other buffer
            // shown in the view gets null.
            if (textView.TextBuffer != buffer)
            {
                return null;
            }

            // The tagger is stored in the view's property bag, so every consumer asking for this
            // view shares one tagger and one hint state.
            InlineHintsTagger tagger = textView.Properties.GetOrCreateSingletonProperty(() => new InlineHintsTagger(textView));
            var viewAdapter = AdapterService.GetViewAdapter(textView);
            // One command filter per view, however many consumers ask for a tagger.
            if (viewAdapter != null && !textView.Properties.ContainsProperty(typeof(TabCustomCommandTagger)))
            {
                var filter = new TabCustomCommandTagger(tagger);
                // Add the command filter to the editor
                viewAdapter.AddCommandFilter(filter, out IOleCommandTarget next);
                filter.SetNextCommandTarget(next);
                textView.Properties.AddProperty(typeof(TabCustomCommandTagger), filter);
            }
            // The cast gives null for any T that this tagger's type cannot be viewed as.
            return tagger as ITagger<T>;
        }
    }

    public class InlineHintsTagger : ITagger<IntraTextAdornmentTag>
    {
        private readonly ITextView _textView;
        private List<SnapshotSpan> _spans;
        /// <summary>
        /// ClearHints keeps this value, so the accept path can still read it after the adornment is
        /// gone.
        /// </summary>
        public string _currentHint;
        public string _filePath;
        private string _ideVersion;
        /// <summary>
        /// UpdateSpans replaces this dictionary and the TAB handler adds to it; UpdateSpans can set
        /// it to null, which turns off response logging.
        /// </summary>
        public Dictionary<string, object> _otherData = new Dictionary<string, object>();
        /// <summary>
        /// Only GetTags sets this, after it has yielded a tag; ClearHints resets it.
        /// </summary>
        public bool _isShowHint;
        /// <summary>
        /// This is a one-shot flag: the completion source raises it, and the next GetTags that
        /// yields a tag consumes it.
        /// </summary>
        private bool _isCompletionTriggered;
        private readonly ILogging _loggingService;
        /// <summary>
        /// Because the field is static, the first measured line height is reused for every later
        /// hint in every view.
        /// </summary>
        private static double _lineHeight;

        public InlineHintsTagger(ITextView textView)
        {
            _textView = textView;
            _spans = new List<SnapshotSpan>();
            ServiceLocatorSingleton.Initialize();
            _loggingService = ServiceLocator.Resolve<ILogging>();
            // Any caret move, including typing, dismisses the hint.
            textView.Caret.PositionChanged += CaretPositionChanged;
        }

        private void CaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
        {
            ClearHints();
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        /// <summary>
        /// This must be called with true before UpdateSpans raises TagsChanged, or no new hint
        /// appears; GetTags yields nothing while both this flag and _isShowHint are false.
        /// </summary>
        public void TriggerFromCompletionSource(bool isTriggered)
        {
            _isCompletionTriggered = isTriggered;
        }

        public IEnumerable<ITagSpan<IntraTextAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (!_isCompletionTriggered && !_isShowHint)
            {
                yield break;
            }
            if (_spans.Count > 0)
            {
                SnapshotPoint caretPos = _textView.Caret.Position.BufferPosition;
                string lineText = _textView.TextSnapshot.GetLineFromPosition(caretPos.Position).GetText();
                // An empty or whitespace-only caret line gets a tag with default sizing. Otherwise
                // the adornment is given an explicit height so all the hint's lines fit.
                var isLineTextEmpty = string.IsNullOrWhiteSpace(lineText);
                var lineHeight = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(caretPos).Height;
                var lineBaseline = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(caretPos).Baseline;
                if (_lineHeight == 0) _lineHeight = lineHeight;
                // The caret line's text is used only to find how much indentation to strip from
                // the hint.
                var hintTextBlock = CreateTextBlock(lineText, out int hintLinesCount);
                if (isLineTextEmpty)
                {
                    var tag = new IntraTextAdornmentTag(
                           hintTextBlock,
                           null,
                           PositionAffinity.Successor);
                    // Only the first span is used; _spans is non-empty here, so FirstOrDefault
                    // always returns a real span.
                    yield return new TagSpan<IntraTextAdornmentTag>(_spans.FirstOrDefault(), tag);
                }
                else
                {
                    // For example, a 3-line hint with a stored line height of 18 gets 54 units of
                    // text height. It has no extra space above or below, and its baseline matches
                    // the caret line's baseline.
                    var adornmentHeight = _lineHeight * hintLinesCount;
                    var tag = new IntraTextAdornmentTag(
                        hintTextBlock,
                        null,
                        0d, lineBaseline,
                        adornmentHeight, 0d,
                        PositionAffinity.Successor);
                    yield return new TagSpan<IntraTextAdornmentTag>(_spans.FirstOrDefault(), tag);
                }


                // These statements run only after the consumer moves past the yielded tag, and
                // they repeat on each full enumeration while the hint is showing. The response is
                // logged only on the first one after the completion source triggered it.
                var isNewHint = _isCompletionTriggered;
                _isShowHint = true;
                _isCompletionTriggered = false;
                // The path is resolved when the tag is shown, and the TAB handler later logs this
                // value.
                _filePath = GetPath(_textView);
                if (isNewHint && _otherData != null)
                {
                    _loggingService.LogEvent(_ideVersion, "AUTOCOMPLETE", "RESPONSE_AUTOCOMPLETE_CODE", _otherData);
                }
            }
        }

        /// <summary>
        /// Returns null when the buffer has no IVsTextBuffer property or that object is not an
        /// IPersistFileFormat; the format index from GetCurFile is discarded.
        /// </summary>
        public string GetPath(ITextView textView)
        {
            textView.TextBuffer.Properties.TryGetProperty(typeof(IVsTextBuffer), out IVsTextBuffer buffer);
            var persistFileFormat = buffer as Microsoft.VisualStudio.Shell.Interop.IPersistFileFormat;
            if (persistFileFormat == null)
            {
                return null;
            }

            persistFileFormat.GetCurFile(out string filePath, out _);

            return filePath;
        }

        public void UpdateSpans(List<SnapshotSpan> newSpans, string hint, string ideVersion, Dictionary<string, object> otherData, System.Threading.CancellationToken token)
        {
            // A cancelled request throws before any field changes, so the previous hint stays
            // intact.
            token.ThrowIfCancellationRequested();
            _spans = newSpans;
            _currentHint = hint;
            _ideVersion = ideVersion;
            _otherData = otherData;
            var snapshot = _textView.TextSnapshot;
            // The whole snapshot is reported as changed, so the editor queries tags again
            // everywhere and drops any old adornment.
            var changedSpan = new SnapshotSpanEventArgs(new SnapshotSpan(snapshot, 0, snapshot.Length));
            TagsChanged?.Invoke(this, changedSpan);
        }

        public bool HasHint()
        {
            // _isShowHint becomes true only after GetTags runs past its yield, so TAB is not
            // intercepted for a hint the editor never asked for.
            return !string.IsNullOrEmpty(_currentHint) && _isShowHint;
        }

        public void InsertHint()
        {
            // The full stored hint is inserted with its original indentation and endings
            // normalised to Environment.NewLine; the whitespace stripping in CreateTextBlock
            // affects only the display.
            if (_currentHint != null)
            {
                SnapshotPoint caretPos = _textView.Caret.Position.BufferPosition;
                var line = _textView.TextSnapshot.GetLineFromPosition(caretPos.Position);
                var beforeText = line.GetText().Substring(0, caretPos.Position - line.Start.Position);
                var leadingWhitespace = Regex.Match(beforeText, @"^\s*").Value;
                var hintLines = _currentHint.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                var hint = string.Join(Environment.NewLine, hintLines);
                using (ITextEdit edit = _textView.TextBuffer.CreateEdit())
                {
                    edit.Insert(caretPos, hint);
                    edit.Apply();
                }
            }
        }

        /// <summary>
        /// The spans are copied before clearing because TagsChanged handlers may call GetTags. Each
        /// event is a zero-length span at the old start translated to the current snapshot, so an
        /// edit that shortened the text does not put it past the end. _currentHint is kept.
        /// </summary>
        public void ClearHints()
        {
            // With no spans, nothing is shown, so no event is raised.
            if (_spans.Count > 0)
            {
                var snapshot = _textView.TextSnapshot;
                var oldSpans = new List<SnapshotSpan>(_spans);
                _spans.Clear();
                _isShowHint = false;
                foreach (SnapshotSpan span in oldSpans)
                {
                    var changedSpan = new SnapshotSpanEventArgs(new SnapshotSpan(span.Start.TranslateTo(snapshot, PointTrackingMode.Negative), 0));
                    TagsChanged?.Invoke(this, changedSpan);
                }
            }
        }

        private TextBlock CreateTextBlock(string lineText, out int hintLinesCount)
        {
            // This is the caret line's leading whitespace, for example four spaces for "    x =
            // 1;".
            var leadingWhitespace = Regex.Match(lineText, @"^\s*").Value;
            var hintLines = _currentHint.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // The loop starts at 1 because the first hint line continues at the caret. Each later
            // line longer than the indent loses that many leading characters, so "    bar();"
            // becomes "bar();", while a line no longer than the indent is kept whole.
            for (int i = 1; i < hintLines.Length; i++)
            {
                if (!string.IsNullOrEmpty(hintLines[i]) && hintLines[i].Length > leadingWhitespace.Length)
                {
                    hintLines[i] = hintLines[i].Substring(leadingWhitespace.Length, hintLines[i].Length - leadingWhitespace.Length);
                }
            }
            // The count includes empty lines, so a trailing newline adds one line of height to the
            // adornment.
            hintLinesCount = hintLines.Length;
            var hint = string.Join(Environment.NewLine, hintLines);
            return new TextBlock
            {
                Text = hint,
                Foreground = new SolidColorBrush(Colors.Gray),
                Opacity = 0.5,
                FontSize = 14,
                FontFamily = new FontFamily("Consolas"),
            };
        }
    }
}
