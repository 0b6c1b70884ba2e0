/*
 * An inline chat box shown over a Visual Studio text view. The constructor builds an
 * InlineChatAdornment for that view and wraps it in an InlineChatViewModel, which becomes the
 * DataContext. HandleKeyEvent receives a key from its caller and applies editing to the
 * txtInlineChat text box itself: insertion, deletion, clipboard and caret movement. It works on a
 * snapshot of the text, caret and selection, writes the result back, and copies the final text
 * into the view model's HumanMessageInline. Two text-box handlers show a placeholder while the box
 * is empty or whitespace.
 */
using Norlelio.Docify.CodeVistaNet.Model;
using System;
using System.Windows;
using System.Windows.Input;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Interaction logic for InlineChatWindow.xaml
    /// </summary>
    public partial class InlineChatWindow : System.Windows.Controls.UserControl
    {
        private InlineChatAdornment _inlineChatAdornment;

        private readonly Microsoft.VisualStudio.Text.Editor.IWpfTextView _textView;

        public InlineChatWindow(Microsoft.VisualStudio.Text.Editor.IWpfTextView textView)
        {
            InitializeComponent();
            _textView = textView;

            // Each window creates its own adornment for the same text view it was given and hands
            // it to the view model.
            _inlineChatAdornment = new InlineChatAdornment(textView);
            this.DataContext = new InlineChatViewModel(_inlineChatAdornment);
        }

        public void HandleKeyEvent(Key key)
        {
            // Without an InlineChatViewModel as DataContext the key is ignored entirely.
            var viewModel = this.DataContext as InlineChatViewModel;
            if (viewModel == null) return;

            // Focus moves to the text box only when neither box has it, so a focused rich text box
            // keeps focus for its Ctrl+C branch.
            if (!txtInlineChat.IsFocused && !rtbInlineChat.IsFocused)
            {
                this.txtInlineChat.Focus();
            }

            // All branches edit these local copies. Keys not listed leave currentText unchanged,
            // but it is still written to the view model at the end.
            String currentText = this.txtInlineChat.Text;
            int caretIndex = txtInlineChat.CaretIndex;
            int selectionStart = txtInlineChat.SelectionStart;
            int selectionLength = txtInlineChat.SelectionLength;

            switch (key)
            {
                case Key.Tab:
                    // Tab inserts at the caret without replacing a selection: "ab|c" with caret 2
                    // becomes "ab\tc" with caret 3.
                    currentText = currentText.Insert(caretIndex, "\t");
                    caretIndex++;
                    txtInlineChat.Text = currentText;
                    txtInlineChat.CaretIndex = caretIndex;
                    break;

                case Key.Back:
                    // A selection takes priority over single-character deletion. For example,
                    // "hello" with selection start 1 and length 3 becomes "ho" with the caret at
                    // 1. With the caret at 0 and no selection, nothing changes.
                    if (selectionLength > 0)
                    {
                        currentText = currentText.Remove(selectionStart, selectionLength);
                        caretIndex = selectionStart;
                    }
                    else if (caretIndex > 0)
                    {
                        currentText = currentText.Remove(caretIndex - 1, 1);
                        caretIndex--;
                    }
                    txtInlineChat.Text = currentText;
                    txtInlineChat.CaretIndex = caretIndex;
                    break;

                case Key.Delete:
                    if (selectionLength > 0)
                    {
                        currentText = currentText.Remove(selectionStart, selectionLength);
                        caretIndex = selectionStart;
                    }
                    else if (caretIndex < currentText.Length)
                    {
                        currentText = currentText.Remove(caretIndex, 1);
                    }
                    txtInlineChat.Text = currentText;
                    txtInlineChat.CaretIndex = caretIndex;
                    break;

                case Key.A:
                    // Modifier state is read from the live keyboard, not passed in with the key.
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        txtInlineChat.Focus();
                        txtInlineChat.SelectAll();
                    }
                    break;

                case Key.C:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // Check focused control first
                        if (rtbInlineChat.IsFocused)
                        {
                            // An empty rich text selection copies nothing and leaves the clipboard
                            // as it was.
                            var rtbSelectionText = rtbInlineChat.Selection.IsEmpty ? String.Empty : rtbInlineChat.Selection.Text;
                            if (!String.IsNullOrEmpty(rtbSelectionText))
                            {
                                Clipboard.SetDataObject(rtbSelectionText);
                            }
                        }
                        else if (txtInlineChat.IsFocused)
                        {
                            // With no selection in the text box, the whole text is copied.
                            Clipboard.SetDataObject(String.IsNullOrEmpty(txtInlineChat.SelectedText) ? txtInlineChat.Text : txtInlineChat.SelectedText);
                        }
                    }
                    break;

                case Key.V:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // The paste point is selectionStart, which equals the caret when nothing
                        // is selected. For example, "abc" with selection start 1 and length 1,
                        // pasting "XY", gives "aXYc" with the caret at 3.
                        String clipboardText = Clipboard.GetText();
                        if (selectionLength > 0)
                        {
                            currentText = currentText.Remove(selectionStart, selectionLength);
                        }
                        currentText = currentText.Insert(selectionStart, clipboardText);
                        caretIndex = selectionStart + clipboardText.Length;
                        txtInlineChat.Text = currentText;
                        txtInlineChat.CaretIndex = caretIndex;
                    }
                    break;

                case Key.X:
                    if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                    {
                        // The removal below changes only currentText, which reaches the view model
                        // at the end of the method.
                        Clipboard.SetText(txtInlineChat.SelectedText);
                        if (selectionLength > 0)
                        {
                            currentText = currentText.Remove(selectionStart, selectionLength);
                            caretIndex = selectionStart;
                        }
                    }
                    break;

                case Key.Return:
                    // Return inserts a bare "\n" at the caret, leaving any selection text in
                    // place.
                    currentText = currentText.Insert(caretIndex, "\n");
                    caretIndex++;
                    txtInlineChat.Text = currentText;
                    txtInlineChat.CaretIndex = caretIndex;
                    break;

                case Key.Left:
                    // Without a selection the caret steps back one character; with a selection,
                    // the selection collapses to its start.
                    if (selectionLength == 0)
                    {
                        if (caretIndex > 0)
                        {
                            caretIndex--;
                            txtInlineChat.Text = currentText;
                            txtInlineChat.CaretIndex = caretIndex;
                        }
                    }
                    else
                    {
                        caretIndex = selectionStart;
                        txtInlineChat.CaretIndex = caretIndex;
                        txtInlineChat.SelectionLength = 0;
                    }
                    break;

                case Key.Right:
                    if (selectionLength == 0)
                    {
                        if (caretIndex < currentText.Length)
                        {
                            caretIndex++;
                            txtInlineChat.Text = currentText;
                            txtInlineChat.CaretIndex = caretIndex;
                        }
                    }
                    else
                    {
                        // A selection collapses to its end. Start 2 with length 3 puts the caret
                        // at 5.
                        caretIndex = selectionStart + selectionLength;
                        txtInlineChat.CaretIndex = caretIndex;
                        txtInlineChat.SelectionLength = 0;
                    }
                    break;

                case Key.Up:
                    if (caretIndex > 0)
                    {
                        int currentLine = txtInlineChat.GetLineIndexFromCharacterIndex(caretIndex);
                        if (currentLine > 0)
                        {
                            int newLineStartIndex = txtInlineChat.GetCharacterIndexFromLineIndex(currentLine - 1);
                            int offsetInLine = caretIndex - txtInlineChat.GetCharacterIndexFromLineIndex(currentLine);
                            int lineUpLength = txtInlineChat.GetLineLength(currentLine - 1);
                            caretIndex = newLineStartIndex + Math.Min(offsetInLine, lineUpLength);
                            txtInlineChat.CaretIndex = caretIndex;
                        }
                    }
                    break;

                case Key.Down:
                    // Down mirrors Up. There is no move on the last line or when the caret is at
                    // the end of the text.
                    int totalLines = txtInlineChat.LineCount;
                    if (caretIndex < currentText.Length)
                    {
                        int currentLineDown = txtInlineChat.GetLineIndexFromCharacterIndex(caretIndex);
                        if (currentLineDown < totalLines - 1)
                        {
                            int newLineStartIndex = txtInlineChat.GetCharacterIndexFromLineIndex(currentLineDown + 1);
                            int offsetInLine = caretIndex - txtInlineChat.GetCharacterIndexFromLineIndex(currentLineDown);
                            int lineDownLength = txtInlineChat.GetLineLength(currentLineDown + 1);
                            caretIndex = newLineStartIndex + Math.Min(offsetInLine, lineDownLength);
                            txtInlineChat.CaretIndex = caretIndex;
                        }
                    }
                    break;
            }

            // Runs after every key, including unhandled ones, so the view model always holds the
            // text as of the last call.
            viewModel.HumanMessageInline = currentText;
        }

        private void txtHumanMessage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows the placeholder only when the box starts blank or whitespace, then gives the
            // text box focus.
            if (string.IsNullOrWhiteSpace((sender as System.Windows.Controls.TextBox).Text))
            {
                txtPlaceholder.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                txtPlaceholder.Visibility = System.Windows.Visibility.Collapsed;
            }
            txtInlineChat.Focus();
        }

        private void txtHumanMessage_TextChangedAsync(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Applies the same visibility rule on every text change, so the placeholder reappears
            // when the text is cleared back to whitespace.
            if (string.IsNullOrWhiteSpace((sender as System.Windows.Controls.TextBox).Text))
            {
                txtPlaceholder.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            else
            {
                txtPlaceholder.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
