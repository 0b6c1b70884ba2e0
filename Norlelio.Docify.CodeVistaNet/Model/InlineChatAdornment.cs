using EnvDTE;
using Norlelio.Docify.CodeVistaNet.Model.Commons;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using NLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// Provides adornments for displaying Inline Chat elements within a WPF text view,
    /// including adding, removing, and managing inline chat interactions.
    /// </summary>
    public class InlineChatAdornment : ExeptionHandler
    {
        // Reference to the adornment layer used for displaying Inline Chat elements
        private readonly IAdornmentLayer _adornmentLayer;
        private readonly IWpfTextView _textView;
        private bool isOpenInlineChat = false;
        private const int NotLine = 0;
        private NLog.Logger _logger;
        /// <summary>
        /// True while a confirmation prompt is showing or has already been answered for the current
        /// operation.
        /// </summary>
        private bool isCloseMessage;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static class that stores the state for Inline Chat
        /// </summary>
        public static class InlineChatState
        {
            /// <summary>
            /// The inserted line number for Inline Chat
            /// </summary>
            public static int InsertedLineNumber { get; set; }

            /// <summary>
            /// The selected code for Inline Chat
            /// </summary>
            public static string SelectedCode { get; set; }

            /// <summary>
            /// The current file path
            /// </summary>
            public static string CurrentFilePath { get; set; }

            /// <summary>
            /// The previous text view
            /// </summary>
            public static IWpfTextView PreviousTextView { get; set; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InlineChatAdornment"/> class, attaching it to the given text view.
        /// </summary>
        /// <param name="textView">The WPF text view to which the Inline Chat adornment is to be attached.</param>
        public InlineChatAdornment(IWpfTextView textView)
        {
            _textView = textView;
            // The layer name must match an adornment layer definition exported under this name.
            _adornmentLayer = textView.GetAdornmentLayer("InlineChatAdornment");
            _logger = LogManager.GetCurrentClassLogger();
            _textView.Closed += OnFileClosed;
        }

        /// <summary>
        /// Handles the event when a file is closed in the text editor.
        /// </summary>
        private void OnFileClosed(object sender, EventArgs args)
        {
            ThreadHelper.ThrowIfNotOnUIThread("OnFileClosed");
            // InlineChatState is static and shared by all views, so only closing the view that
            // holds the chat clears it.
            if (sender is IWpfTextView && InlineChatState.PreviousTextView == sender)
            {
                _adornmentLayer.RemoveAllAdornments();
                InlineChatState.InsertedLineNumber = NotLine;  // Reset line number
                InlineChatState.SelectedCode = string.Empty; // Reset selected code
                InlineChatState.CurrentFilePath = null;  // Reset file path
                isOpenInlineChat = false;
                isCloseMessage = false;
            }
        }

        /// <summary>
        /// Displays the Inline Chat UI at the appropriate position in the text editor.
        /// </summary>
        /// <param name="selectedCode"></param>
        public void ShowInlineChatTagger(string selectedCode)
        {
            ThreadHelper.ThrowIfNotOnUIThread("ShowInlineChatTagger");
            // This runs before the guard below, so a call made while a show is in progress still
            // clears the adornments and replaces the selected code.
            _adornmentLayer.RemoveAllAdornments();  // Remove existing adornments
            InlineChatState.SelectedCode = selectedCode;  // Store the selected code
            // isOpenInlineChat blocks re-entry while a show, close or logout is running.
            if (isOpenInlineChat)
            {
                return;
            }

            var currentFilePath = GetFilePath();
            isOpenInlineChat = true;
            try
            {
                // A nonzero line number means a chat line is still in some buffer. The prompt is
                // skipped while another confirmation is already in progress.
                if (InlineChatState.InsertedLineNumber != NotLine && !isCloseMessage)
                {
                    isCloseMessage = true;
                    if (!ShowMessageConfirm("Do you want to close the current chat to open a new one?"))
                    {
                        isCloseMessage = false;
                        return;
                    }

                    // isCloseMessage is already true here, so the close step skips its own prompt
                    // and the user is asked only once.
                    CloseInlineChatTagger(InlineChatState.InsertedLineNumber);
                    isCloseMessage = false;
                }

                // Initialize or retrieve the InlineChatTagger instance
                var tagger = _textView.Properties.GetOrCreateSingletonProperty(() =>
                    new InlineChatTagger(_textView));

                // Force a snapshot update to apply the adornment
                var snapshot = _textView.TextBuffer.CurrentSnapshot;
                // Covers the whole buffer, so the tagger is asked for tags in every part of the
                // document.
                var span = new SnapshotSpan(snapshot, new Span(0, snapshot.Length));
                var nSpans = new NormalizedSnapshotSpanCollection(span);

                // Update or display the tags
                var tags = tagger.GetTags(nSpans);
                tagger.ShowInlineChat();

                foreach (var tag in tags)
                {
                    if (tag.Tag != null)
                    {
                        var adornment = tag.Tag.Adornment;
                        var adornmentHeight = adornment.RenderSize.Height;

                        // Mark the position to insert the new line
                        var caretBufferPosition = _textView.Caret.Position.BufferPosition;
                        var textViewLine = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(caretBufferPosition);
                        var endInsert = textViewLine.End;
                        // The buffer's own line break, so the file keeps its line endings.
                        var lineBreak = caretBufferPosition.GetContainingLine().GetLineBreakText();
                        if (lineBreak.Length == 0)
                            lineBreak = _textView.Options.GetOptionValue(DefaultOptions.NewLineCharacterOptionId);

                        // Insert a new line at the marked position
                        using (var edit = _textView.TextBuffer.CreateEdit())
                        {
                            // Inserting at the end of the caret line, before its line break,
                            // leaves that line's text in place and adds an empty line directly
                            // below it. That empty line keeps the original line break.
                            edit.Insert((int)endInsert, lineBreak);  // Insert a new line at the marked end
                            edit.Apply();

                            // Record the line number of the inserted line
                            InlineChatState.InsertedLineNumber = _textView.TextBuffer.CurrentSnapshot
                                .GetLineNumberFromPosition((int)endInsert) + 1;
                            InlineChatState.CurrentFilePath = currentFilePath;
                        }

                        // Get the latest snapshot after inserting a new line
                        var latestSnapshot = _textView.TextBuffer.CurrentSnapshot;

                        // Create a new SnapshotPoint for the inserted line
                        var newSnapshotPoint = new SnapshotPoint(latestSnapshot, endInsert.Position + lineBreak.Length);
                        tag.Span.TranslateTo(latestSnapshot, SpanTrackingMode.EdgeExclusive);
                        var insertedTextViewLine = _textView.TextViewLines.GetTextViewLineContainingBufferPosition(newSnapshotPoint);
                        // The height was read before the edit. The adornment's bottom edge is
                        // aligned with the bottom of the new empty line.
                        Canvas.SetTop(adornment, insertedTextViewLine.Bottom - adornmentHeight);
                        Canvas.SetLeft(adornment, insertedTextViewLine.Left);

                        // Scroll to the inserted line
                        ScrollToLine(InlineChatState.InsertedLineNumber);
                    }
                }

                // Update the PreviousTextView
                InlineChatState.PreviousTextView = _textView;
                // Refresh the tagger for the new snapshot
                tagger.OnTagsChanged(span);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                ExceptionHandler(ex);
            }
            finally
            {
                // Runs on every path, including a declined prompt and an exception, so a later
                // call is not blocked.
                isOpenInlineChat = false;
            }
        }

        /// <summary>
        /// Gets the path of the current file of the WPF text view.
        /// </summary>
        /// <returns>The path of the file if it exists; otherwise, null</returns>
        private string GetFilePath()
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetFilePath");

            // The path is taken from the active DTE document once and then cached in the buffer's
            // property bag.
            if (!_textView.TextBuffer.Properties.ContainsProperty("FilePath"))
            {
                var dte = ServiceProvider.GlobalProvider.GetService(typeof(DTE)) as DTE;
                if (dte?.ActiveDocument != null)
                {
                    var filePath = dte.ActiveDocument.FullName;
                    _textView.TextBuffer.Properties["FilePath"] = filePath;
                }
            }

            // GetProperty throws when the key is absent, that is, when no path was cached and
            // there was no active document.
            return _textView.TextBuffer.Properties.GetProperty<string>("FilePath");
        }

        /// <summary>
        /// Scrolls the WPF text view to the specified line number.
        /// </summary>
        /// <param name="lineNumber">The line number to scroll to.</param>
        private void ScrollToLine(int lineNumber)
        {
            try
            {
                var snapshot = _textView.TextBuffer.CurrentSnapshot;
                // Out-of-range line numbers are ignored and nothing scrolls.
                if (lineNumber < 0 || lineNumber >= snapshot.LineCount)
                {
                    return;
                }

                var targetPoint = snapshot.GetLineFromLineNumber(lineNumber).Start;
                // Used with ViewRelativePosition.Top, this puts the top of the line at the middle
                // of the viewport.
                var verticalOffset = _textView.ViewportHeight / 2; // Center the line vertically

                _textView.DisplayTextLineContainingBufferPosition(targetPoint, verticalOffset, ViewRelativePosition.Top);
            }
            catch (Exception ex)
            {
                // A failed scroll is only logged and does not abort the caller.
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Removes the Inline Chat element from the specified line number in the WPF text view.
        /// </summary>
        /// <param name="lineNumber">The line number from which to remove the Inline Chat element.</param>
        public void CloseInlineChatTagger(int lineNumber)
        {
            ThreadHelper.ThrowIfNotOnUIThread("CloseInlineChatTagger");
            isOpenInlineChat = true;
            try
            {
                // The confirmation is skipped when a caller has already asked and set
                // isCloseMessage.
                if (!isCloseMessage)
                {
                    isCloseMessage = true;
                    // Ask to confirm before closing
                    if (!ShowMessageConfirm("Are you sure you want to close Inline Chat?"))
                    {
                        isCloseMessage = false;
                        return;
                    }
                    isCloseMessage = false;
                }

                _adornmentLayer.RemoveAllAdornments();  // Remove existing adornments
                var targetTextView = _textView;

                // A line number of 0 means no line was inserted, so the chat is only hidden and
                // the buffer is not edited.
                if (lineNumber != NotLine)
                {
                    var currentFilePath = GetFilePath();
                    var snapshot = _textView.TextBuffer.CurrentSnapshot;
                    // The chat was opened in a different file, so the deletion targets the view
                    // that was stored when it was opened.
                    if (!string.IsNullOrEmpty(InlineChatState.CurrentFilePath) && InlineChatState.CurrentFilePath != currentFilePath)
                    {
                        snapshot = InlineChatState.PreviousTextView.TextBuffer.CurrentSnapshot;
                        targetTextView = InlineChatState.PreviousTextView;
                    }
                    else
                    {
                        targetTextView = _textView;
                    }

                    // The stored line no longer exists, for example because the buffer shrank. The
                    // state is reset and the chat is hidden without editing.
                    if (lineNumber < 0 || lineNumber >= snapshot.LineCount)
                    {
                        InlineChatState.InsertedLineNumber = NotLine;  // Reset the line number
                        // Update the adornment
                        var tagger = targetTextView.Properties.GetOrCreateSingletonProperty(() =>
                            new InlineChatTagger(targetTextView));

                        tagger.HiddenInlineChat();
                        return;
                    }

                    var insertedLine = snapshot.GetLineFromLineNumber(lineNumber);

                    // Remove the entire line, including line break
                    using (var edit = targetTextView.TextBuffer.CreateEdit())
                    {

                        // The line is deleted only while it is still empty, so text the user typed
                        // into it is kept. If Apply is not called, disposing the edit discards it.
                        if (insertedLine.Length == 0)
                        {
                            // LengthIncludingLineBreak removes the line together with its break,
                            // so no blank line is left behind.
                            edit.Delete(insertedLine.Start, insertedLine.LengthIncludingLineBreak);
                            edit.Apply();
                        }
                    }

                    InlineChatState.InsertedLineNumber = NotLine;  // Reset the line number
                    // The path is set to the current view's file rather than cleared.
                    InlineChatState.CurrentFilePath = currentFilePath;
                }
                // Update the adornment
                var targetTagger = targetTextView.Properties.GetOrCreateSingletonProperty(() =>
                    new InlineChatTagger(targetTextView));

                targetTagger.HiddenInlineChat();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                ExceptionHandler(ex);
            }
            finally
            {
                isCloseMessage = false;
                isOpenInlineChat = false;
            }
        }

        /// <summary>
        /// Unlike CloseInlineChatTagger, this asks for no confirmation and removes the inserted
        /// line directly.
        /// </summary>
        public void Logout(int lineNumber)
        {
            isOpenInlineChat = true;
            try
            {
                _adornmentLayer.RemoveAllAdornments();
                var targetTextView = _textView;

                if (lineNumber != NotLine)
                {
                    var currentFilePath = GetFilePath();
                    var snapshot = _textView.TextBuffer.CurrentSnapshot;
                    if (!string.IsNullOrEmpty(InlineChatState.CurrentFilePath) && InlineChatState.CurrentFilePath != currentFilePath)
                    {
                        snapshot = InlineChatState.PreviousTextView.TextBuffer.CurrentSnapshot;
                        targetTextView = InlineChatState.PreviousTextView;
                    }
                    else
                    {
                        targetTextView = _textView;
                    }

                    // A stored line beyond the buffer's end, for example after lines were
                    // deleted, is not edited; the state is still reset and the chat hidden.
                    var insertedLine = lineNumber < snapshot.LineCount ? snapshot.GetLineFromLineNumber(lineNumber) : null;

                    // Remove the entire line, including line break
                    using (var edit = targetTextView.TextBuffer.CreateEdit())
                    {

                        if (insertedLine != null && insertedLine.Length == 0)
                        {
                            edit.Delete(insertedLine.Start, insertedLine.LengthIncludingLineBreak);
                            edit.Apply();
                        }
                    }

                    InlineChatState.InsertedLineNumber = NotLine;  // Reset the line number
                }
                // Update the adornment
                var tagger = targetTextView.Properties.GetOrCreateSingletonProperty(() =>
                    new InlineChatTagger(_textView));

                tagger.HiddenInlineChat();
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
            finally
            {
                isCloseMessage = false;
                isOpenInlineChat = false;
            }
        }

        /// <summary>
        /// Displays MessageBox with Yes, No buttons
        /// </summary>
        /// <param name="message"></param>
        /// <returns> true if user selected Yes, false if user didn't select or selected No</returns>
        private bool ShowMessageConfirm(string message)
        {
            return MessageBox.Show(message, "Confirm Message", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Gets the DTE instance
        /// </summary>
        /// <returns>DTE instance or null if not available</returns>
        private static DTE GetDte()
        {
            // Try to get DTE service
            if (Package.GetGlobalService(typeof(SDTE)) is DTE dte)
            {
                return dte;
            }

            return null;
        }
    }
}
