/*
 * Draws a pending code suggestion as grey-backed text blocks on the view's "InlineAdornment"
 * layer, and keeps that suggestion until it is inserted or dismissed. Each hint line gets its own
 * block, stacked downward from a trigger point. ShowInlineHint stores the hint and sets the shown
 * flag that HasHint checks, InsertHint writes the stored text at the caret, and ClearHints removes
 * the blocks and drops the hint. TabCustomCommandFilter creates one instance per filter and calls
 * these methods from keyboard commands. A separate path inserts blank lines after the trigger line
 * and records them in _lineBreaks, so RemoveInsertedLines can delete them all in one edit.
 */
using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    class InlineAdornmentManager
    {
        private readonly IWpfTextView _textView;
        private readonly IAdornmentLayer _adornmentLayer;
        /// <summary>
        /// TabCustomCommandFilter reads this for logging after a TAB accept; ClearHints sets it to
        /// null.
        /// </summary>
        public string _currentHint;
        /// <summary>
        /// Set on each ShowInlineHint that finishes drawing; it is null when the buffer has no file
        /// behind it.
        /// </summary>
        public string _filePath;
        /// <summary>
        /// InsertLineBreaks adds spans here, and RemoveInsertedLines deletes each one and then
        /// empties the list.
        /// </summary>
        private List<SnapshotSpan> _lineBreaks = new List<SnapshotSpan>();
        private SnapshotPoint _lastTriggerPoint = new SnapshotPoint();
        private bool _isReapplying;
        private bool _isShowHint;
        private readonly ILogging _loggingService;
        public InlineAdornmentManager(IWpfTextView textView)
        {
            _textView = textView;
            _adornmentLayer = textView.GetAdornmentLayer("InlineAdornment");

            // Registration runs on a separate STA thread, so the property may not exist yet when
            // the constructor returns.
            var registrationThread = new Thread(() =>
            {
                // The view's property bag is keyed by this type, and AddProperty rejects a key
                // that is already present, so this check stops a second manager on the same view
                // from throwing.
                if (!textView.Properties.ContainsProperty(typeof(InlineAdornmentManager)))
                {
                    textView.Properties.AddProperty(typeof(InlineAdornmentManager), this);
                }
            });
            registrationThread.SetApartmentState(ApartmentState.STA);
            registrationThread.Start();
            _loggingService = ServiceLocator.Resolve<ILogging>();
        }

        public void ShowInlineHint(SnapshotPoint triggerPoint, string hint, string ideVersion, Dictionary<string, object> otherData, CancellationToken token)
        {
            // A hint already on screen is cleared first, so only one suggestion is shown at a
            // time.
            if (_isShowHint)
            {
                ClearHints();
            }
            _currentHint = hint;
            _lastTriggerPoint = triggerPoint;

            // This also removes blocks left by an earlier call that failed part way and so never
            // set the shown flag.
            _adornmentLayer.RemoveAllAdornments();

            try
            {
                token.ThrowIfCancellationRequested();
                // "\r\n" comes first in the separator list so a Windows line ending counts as one
                // break, not two. For example, "a\r\nb" gives two lines, and a trailing newline
                // gives an empty last line that still gets a block.
                var hintLines = hint.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

                var lineHeight = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(triggerPoint).Height;

                for (int i = 0; i < hintLines.Length; i++)
                {
                    var hintLine = hintLines[i];
                    TextBlock hintTextBlock = CreateHintTextBlock(hintLine);

                    TextBounds textBounds = _textView.TextViewLines.GetCharacterBounds(triggerPoint);
                    // Each line sits one line height below the previous one; with a top of 100 and
                    // a height of 20, the third hint line is placed at 140.
                    double top = textBounds.Top + (i * lineHeight);

                    if (i == 0)
                    {
                        // Position the hintTextBlock at the left of the text
                        Canvas.SetLeft(hintTextBlock, textBounds.Left);
                    }

                    Canvas.SetTop(hintTextBlock, top);

                    // The zero-length span ties each block to the trigger point. With
                    // OwnerControlled positioning, the layer keeps the Canvas positions set here
                    // instead of moving the blocks itself.
                    SnapshotSpan span = new SnapshotSpan(triggerPoint, 0);

                    _adornmentLayer.AddAdornment(AdornmentPositioningBehavior.OwnerControlled, span, null, hintTextBlock, null);
                }
                // This is set only after every line is placed, so HasHint stays false if drawing
                // was cancelled or threw.
                _isShowHint = true;
                _filePath = GetPath(_textView);
                if (otherData != null)
                {
                    // The response is logged only when the caller passes data to log.
                    _loggingService.LogEvent(ideVersion, "AUTOCOMPLETE", "RESPONSE_AUTOCOMPLETE_CODE", otherData);
                }
            }
            catch (OperationCanceledException)
            {
                // This removes any partly drawn blocks. _currentHint already holds the new text,
                // but HasHint returns false because the shown flag is false at this point.
                _adornmentLayer.RemoveAllAdornments();
            }
            catch (Exception)
            {
                // ignore other exceptions to avoid crash
            }
        }

        /// <summary>
        /// Compares the number of tracked break spans with the number of lines the adornment would
        /// cover. For example, a height of 50 over lines of 20 rounds up to 3, so fewer than 3
        /// spans means more breaks are needed.
        /// </summary>
        private bool NeedsLineBreaks(SnapshotPoint triggerPoint, double adornmentHeight)
        {
            var lineHeight = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(triggerPoint).Height;
            var totalLines = (int)Math.Ceiling(adornmentHeight / lineHeight);
            return _lineBreaks.Count < totalLines;
        }

        private void InsertLineBreaks(SnapshotPoint triggerPoint, double adornmentHeight, CancellationToken token)
        {
            var buffer = _textView.TextBuffer;

            using (ITextEdit edit = buffer.CreateEdit())
            {
                // Calculate the number of lines needed
                var lineHeight = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(triggerPoint).Height;
                var totalLines = (int)Math.Ceiling(adornmentHeight / lineHeight);

                // Get the end of the current line
                ITextSnapshotLine currentLine = triggerPoint.GetContainingLine();
                // Inserting at the end of the line leaves the trigger line's own text unchanged;
                // each newline adds one empty line below it.
                int position = currentLine.End.Position;

                // Insert the required number of line breaks
                for (int i = 0; i < totalLines; i++)
                {
                    // If cancelled here, the exception leaves before Apply, and disposing an edit
                    // that was never applied leaves the buffer unchanged.
                    token.ThrowIfCancellationRequested();
                    edit.Insert(position, "\n");
                }

                edit.Apply();
                //Track the inserted line break
                ITextSnapshot currentSnapshot = buffer.CurrentSnapshot;
                var line = triggerPoint.GetContainingLine();
                // The line is read again from the snapshot that Apply produced, because
                // triggerPoint still refers to the older snapshot.
                SnapshotPoint startPoint = currentSnapshot.GetLineFromLineNumber(line.LineNumber).End; // End of the current line
                var endPoint = startPoint + totalLines * (currentLine.End.Position - currentLine.Start.Position);
                _lineBreaks.Add(new SnapshotSpan(startPoint, endPoint));
            }
        }

        /// <summary>
        /// Rebinds a point from an older snapshot to the same numeric offset instead of tracking it
        /// through the edits. A point already on the current snapshot is left as it is.
        /// </summary>
        private void UpdateSnapshotPoint(ref SnapshotPoint point)
        {
            ITextSnapshot currentSnapshot = _textView.TextSnapshot;
            if (point.Snapshot != currentSnapshot)
            {
                point = new SnapshotPoint(currentSnapshot, point.Position);
            }
        }

        /// <summary>
        /// Deletes every tracked span in one edit and then empties the list, so a second call
        /// deletes nothing.
        /// </summary>
        public void RemoveInsertedLines()
        {
            using (ITextEdit edit = _textView.TextBuffer.CreateEdit())
            {
                foreach (SnapshotSpan span in _lineBreaks)
                {
                    edit.Delete(span);
                }

                edit.Apply();
            }

            _lineBreaks.Clear();
        }

        public bool HasHint()
        {
            // Both checks are needed, because a cancelled ShowInlineHint can set the text without
            // setting the flag.
            return !string.IsNullOrEmpty(_currentHint) && _isShowHint;
        }

        public void InsertHint()
        {
            if (_currentHint != null)
            {
                SnapshotPoint caretPos = _textView.Caret.Position.BufferPosition;
                var line = _textView.TextSnapshot.GetLineFromPosition(caretPos.Position);
                var beforeText = line.GetText().Substring(0, caretPos.Position - line.Start.Position);
                var leadingWhitespace = Regex.Match(beforeText, @"^\s*").Value;
                var hintLines = _currentHint.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                // This normalises line endings: "a\nb" becomes "a", then Environment.NewLine, then
                // "b", so a suggestion with mixed endings is inserted with uniform ones.
                var hint = string.Join(Environment.NewLine, hintLines);
                using (ITextEdit edit = _textView.TextBuffer.CreateEdit())
                {
                    edit.Insert(caretPos, hint);
                    edit.Apply();
                }
            }
        }

        public void ClearHints()
        {
            // _lineBreaks is not touched here; inserted blank lines stay until RemoveInsertedLines
            // runs.
            _adornmentLayer.RemoveAllAdornments();
            _currentHint = null;
            _isShowHint = false;
        }

        public string GetPath(IWpfTextView textView)
        {
            // TryGetProperty leaves buffer null when the property is absent, and the as-cast then
            // gives null, so a view whose buffer is not file-backed returns a null path.
            textView.TextBuffer.Properties.TryGetProperty(typeof(IVsTextBuffer), out IVsTextBuffer buffer);
            var persistFileFormat = buffer as IPersistFileFormat;
            if (persistFileFormat == null)
            {
                return null;
            }

            // The second out value, the format index, is discarded.
            persistFileFormat.GetCurFile(out string filePath, out _);

            return filePath;
        }

        private TextBlock CreateHintTextBlock(string hint)
        {
            return new TextBlock
            {
                Text = hint,
                Foreground = new SolidColorBrush(Colors.Black),
                Background = new SolidColorBrush(Colors.LightGray),
                Opacity = 0.8,
                FontSize = 14,
                FontFamily = new FontFamily("Consolas"),
            };
        }
    }
}
