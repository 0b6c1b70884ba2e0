/*
 * Code-behind for a WPF tool window that hosts a chat: it sizes the chat document and side panels
 * from the grid height, counts tokens in the input box after a 300 ms pause and blocks sending
 * above 15500, and runs two pick lists, one for '/' commands and one for '@' code targets, that
 * rewrite the input text. Pick handlers set _isSuggestionSelected just before writing the text, so
 * the TextChanged event that the write raises skips the suggestion logic. Many handlers share
 * _placeholderAdorner, the single tracked hint over txtHumanMessage, and remove it before adding a
 * replacement. A drag on MyBorder stores an extra input height in txtHumanMessageHeight, which
 * UpdateRtbChatHeight subtracts from the chat height. A related-questions list hides itself after
 * 5 seconds unless the pointer is over it.
 */
using Norlelio.Docify.Application;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.CodeContext.Model;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Community.VisualStudio.Toolkit;
using Tiktoken;
using Window = System.Windows.Window;
using Task = System.Threading.Tasks.Task;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Used only by PreviewFile, to record exceptions thrown while opening a file in the
        /// editor.
        /// </summary>
        private Logger log { get; set; } = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Debounce source for token counting. Each text change cancels the previous source and
        /// makes a new one, so only the last edit within 300 ms goes on to count tokens and update
        /// the suggestions.
        /// </summary>
        private CancellationTokenSource cancellationTokenCount;

        /// <summary>
        /// Fixed '/' command list, filtered in txtHumanMessage_TextChangedAsync by a
        /// case-insensitive substring match on Command. The typed text can match anywhere in a
        /// command, so "fe" shows all four /feedback_ entries.
        /// </summary>
        readonly List<CommandSuggestion> _suggestedCommands = new List<CommandSuggestion>
            {
                new CommandSuggestion{Command = "/web_search", Description= "query web before composing answers"},
                new CommandSuggestion{Command = "/explain", Description = "explain step-by-step code"},
                new CommandSuggestion{Command = "/fix", Description = "find issues and propose fix"},

                new CommandSuggestion{Command = "/feedback_bug", Description = "Report bugs; please include a screenshot."},
                new CommandSuggestion{Command = "/feedback_feature", Description = "Recommend a new feature."},
                new CommandSuggestion{Command = "/feedback_support_ticket", Description = "Request support from the team to resolve issues."},
                new CommandSuggestion{Command = "/feedback_comments", Description = "General comments." },
            };

        /// <summary>
        /// Set by the pick handlers just before they write txtHumanMessage.Text. The next
        /// TextChanged event consumes it and returns early, so the rewritten text does not reopen a
        /// list or restart the token count.
        /// </summary>
        private bool _isSuggestionSelected = false;

        /// <summary>
        /// Mouse position and input-box height taken when a drag starts. MyBorder_MouseMove
        /// measures each move from these values, not from the previous move, so the height follows
        /// the pointer without adding up rounding steps.
        /// </summary>
        private Point _startPoint;
        private double _startHeight;



        /// <summary>
        /// Cancels the pending 5 s auto-hide of the related-questions list. StartAutoCollapse
        /// replaces it on each call, and MouseEnter cancels whichever source is current.
        /// </summary>
        CancellationTokenSource _collapseCancellationTokenSource;

        /// <summary>
        /// The one tracked hint adorner over txtHumanMessage. Every handler that builds a new hint
        /// first removes this one from the layer. It is null after Unloaded, or after
        /// CheckPlaceholderVisibility drops it, and UpdatePlaceholderVisibility does nothing while
        /// it is null.
        /// </summary>
        private PlaceholderAdorner _placeholderAdorner;
        /// <summary>
        /// Hint adorner for txtErrorList, kept separately from the chat-input hint but handled the
        /// same way.
        /// </summary>
        private PlaceholderAdorner _placeholderErrorCodeContextAdorner;

        /// <summary>
        /// Wires the child windows' placeholder and close events to this control. The subscription
        /// to SystemEvents.UserPreferenceChanged is a static event, so it keeps a reference to this
        /// control.
        /// </summary>
        public MyToolWindowControl()
        {
            InitializeComponent();
            codeContextWindow.AddPlaceHolderClick += AddPlaceholder;
            promptLibraryWindow.AddPlaceHolderClick += AddPlaceholder;
            historyConversationWindow.CloseButtonClicked += HistoryConversationWindow_CloseClicked;
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // The loading-dots animation starts only if the loading screen is already visible when
            // the control is built. Nothing here starts it again later.
            if (LoadingScreen.Visibility == Visibility.Visible)
            {
                Storyboard updateDotsLoadingStoryboard = (Storyboard)FindResource("UpdateDotsLoadingStoryboard");
                updateDotsLoadingStoryboard.Begin(this);
            }
        }

        /// <summary>
        /// Ignores selection changes that only remove items. The first added item goes to the view
        /// model through an 'as' cast, so an item of another type arrives there as null.
        /// </summary>
        private async void cbbActiveProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MyToolWindowViewModel viewModel && e.AddedItems.Count > 0)
            {
                await viewModel.ChangeProfileAsync(e.AddedItems[0] as Norlelio.Docify.Domain.Users.Model.ProfileConfig);
            }
        }



        /// <summary>
        /// On a system color change, re-themes each message bubble whose Border name starts with
        /// "BackgroundMessage". It walks only the top-level Paragraph blocks of rtbChat and their
        /// direct inlines, so bubbles nested deeper are not reached. Theme colors are copied
        /// channel by channel into WPF Color values.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            if (e.Category == UserPreferenceCategory.Color)
            {
                // Convert the system color to a media color
                var backgroundColor = VSColorTheme.GetThemedColor(EnvironmentColors.AccentPaleBrushKey);
                // The caption color becomes the foreground for the labels and text boxes inside
                // each bubble.
                var captionColor = VSColorTheme.GetThemedColor(EnvironmentColors.SystemCaptionTextBrushKey);

                var backgroundBrush = new SolidColorBrush(Color.FromArgb(backgroundColor.A, backgroundColor.R, backgroundColor.G, backgroundColor.B));
                var captionBrush = new SolidColorBrush(Color.FromArgb(captionColor.A, captionColor.R, captionColor.G, captionColor.B));

                // Set the Border Background or Foreground property to the media color
                foreach (var block in rtbChat.Document.Blocks)
                {
                    if (block is Paragraph paragraph)
                    {
                        foreach (var inline in paragraph.Inlines)
                        {
                            if (inline is InlineUIContainer container && container.Child is Border border && border.Name.StartsWith("BackgroundMessage"))
                            {
                                border.Background = backgroundBrush;

                                // Implicit styles keyed by type: the Label style applies to every
                                // Label under the border, and the TextBox style to every TextBox
                                // under its StackPanel child. Each key is removed before it is
                                // added again, because adding a key that already exists throws.
                                Style labelStyle = new Style(typeof(Label));
                                labelStyle.Setters.Add(new Setter(Control.ForegroundProperty, captionBrush));

                                Style styleTextBox = new Style(typeof(TextBox));
                                styleTextBox.Setters.Add(new Setter(Control.ForegroundProperty, captionBrush));

                                border.Resources.Remove(typeof(Label));
                                border.Resources.Add(typeof(Label), labelStyle);

                                // The TextBox style is installed only when the border's direct
                                // child is a StackPanel. Other layouts keep their current TextBox
                                // foreground.
                                if (border.Child is UIElement child)
                                {
                                    if (child is StackPanel stackPanel)
                                    {
                                        stackPanel.Resources.Remove(typeof(TextBox));
                                        stackPanel.Resources.Add(typeof(TextBox), styleTextBox);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enter sends unless Shift is held. Otherwise Up and Down go to whichever suggestion list
        /// is visible, and the '/' list is checked before the '@' list.
        /// </summary>
        private async void txtHumanMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Check if Shift key is pressed
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    // Allow newline insertion
                    return;
                }

                // Suppress default behavior (newline insertion)
                e.Handled = true;

                // Perform the desired action here
                if (!string.IsNullOrEmpty(txtHumanMessage.Text) && int.TryParse(lblMessageTokenCount.Content.ToString(), out int count) && count <= 15500 && btnSendMessage.Visibility == Visibility.Visible)
                {
                    // The send check reads the label instead of recounting, so it uses the count
                    // from the last completed 300 ms debounce. Enter is already marked handled, so
                    // when any condition fails nothing happens: no send and no newline. After a
                    // send the label is reset to 0 at once.
                    btnSendMessage.Command.Execute(null);
                    lblMessageTokenCount.Content = 0;
                }
            }
            else
            if (SuggestionsListBox.Visibility == Visibility.Visible)
            {
                // Only Up and Down are taken over while a list is open. Any other key reaches the
                // text box as usual.
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    e.Handled = true;

                    HandleSuggestionsListBoxNavigation(e);
                }
            }
            else if (SuggestionsSelectedCodeAndCurrentFile.Visibility == Visibility.Visible)
            {
                if (e.Key == Key.Down || e.Key == Key.Up)
                {
                    e.Handled = true;

                    HandleSuggestionsListBoxNavigationSelectedCode(e);
                }
            }
        }
        /// <summary>
        /// Height changes recompute the panel sizes. Width changes also refresh the hint adorner so
        /// its text reflows. If both dimensions change, UpdateRtbChatHeight runs twice.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
             if (e.PreviousSize.Height != e.NewSize.Height)
            {
                UpdateRtbChatHeight();
            }

            if (e.PreviousSize.Width != e.NewSize.Width)
            {
                if (_placeholderAdorner != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
                    // The Contains check skips the refresh when the hint is still tracked but
                    // another handler has already taken it off the layer.
                    if (layer != null && layer.GetAdorners(txtHumanMessage)?.Contains(_placeholderAdorner) == true)
                    {
                        layer.Update(txtHumanMessage);
                    }
                }

                UpdateRtbChatHeight();
            }
        }

        /// <summary>
        /// Passes mainGrid's height through the HeightConverter resource to get an available
        /// height, then sizes the side panels from it and gives rtbChat what is left after a
        /// reserved block and the dragged extra input height, floored at 0. It does nothing if the
        /// grid is null, the converter is missing, or the result is not a double.
        /// </summary>
        private void UpdateRtbChatHeight()
        {
            if (mainGrid != null)
            {
                double mainGridActualHeight = mainGrid.ActualHeight;
                var heightConverter = this.Resources["HeightConverter"] as IValueConverter;

                if (heightConverter != null)
                {
                    var result = heightConverter.Convert(mainGridActualHeight, typeof(double), null, CultureInfo.CurrentCulture);
                    if (result is double)
                    {
                        double availableHeight = (double)result;
                        double reservedHeight = 0;
                        // Reserves 90 more when the related-question list and MyButton are both
                        // showing. IsVisible is false whenever an ancestor is hidden as well.
                        if (SuggestionsQuestionListBox.IsVisible && MyButton.IsVisible)
                        {
                            reservedHeight = 340;
                        }
                        else
                        {
                            reservedHeight = 250;
                        }

                        // The overlay panels take the available height plus 80. The tree view gets
                        // 230 less and the file error list 150 less, both floored at 0.
                        codeContextWindow.Height = availableHeight + 80;
                        errorListCodeContext.Height = availableHeight + 80;
                        codeContextWindow.TreeViewHeight = Math.Max(0, availableHeight - 230);
                        historyConversationWindow.Height = availableHeight + 80;
                        listFileError.Height = Math.Max(0, availableHeight - 150);
                        promptLibraryWindow.Height = availableHeight + 80;
                        // Example: available 600 with both controls visible reserves 340, and
                        // before any drag txtHumanMessageHeight is 0, so rtbChat is 260. After
                        // dragging the input to a minimum height of 150, the extra is 70 and
                        // rtbChat becomes 190.
                        rtbChat.Height = availableHeight - reservedHeight - txtHumanMessageHeight <= 0 ? 0 : availableHeight - reservedHeight - txtHumanMessageHeight;
                    }
                }
            }
        }

        /// <summary>
        /// The hint visibility updates at once on every change. The token count, the '/'
        /// suggestions and the prompt-fill caret handling run only after the 300 ms debounce, and
        /// they are skipped entirely for the one change caused by a suggestion pick.
        /// </summary>
        private async void txtHumanMessage_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            UpdatePlaceholderVisibility();

            if (_isSuggestionSelected)
            {
                _isSuggestionSelected = false; // Reset flag
                return;
            }

            // Cancel any ongoing CancellationTokenSource
            cancellationTokenCount?.Cancel();
            // An earlier call still waiting on Task.Delay gets a TaskCanceledException from the
            // cancel above. The catch below swallows it, so only the latest edit continues.
            cancellationTokenCount = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenCount.Token;
            try
            {
                await Task.Delay(300, cancellationToken);

                if (!cancellationToken.IsCancellationRequested)
                {
                    // Counts tokens with the Tiktoken encoder for the named model. A count above
                    // 15500 turns the count, separator and maximum labels red and disables Send
                    // with a No cursor. Any other count restores black labels and enables Send.
                    int tokenCount = ModelToEncoder.For("gpt-3.5-turbo").CountTokens(txtHumanMessage.Text);
                    lblMessageTokenCount.Content = tokenCount;

                    if (tokenCount > 15500)
                    {
                        lblMessageTokenCount.Foreground = new SolidColorBrush(Colors.Red);
                        lblTokenSeparator.Foreground = new SolidColorBrush(Colors.Red);
                        lblMaxTokenCount.Foreground = new SolidColorBrush(Colors.Red);
                        btnSendMessage.IsEnabled = false;
                        btnSendMessage.Cursor = Cursors.No;
                    }
                    else
                    {
                        lblMessageTokenCount.Foreground = new SolidColorBrush(Colors.Black);
                        lblTokenSeparator.Foreground = new SolidColorBrush(Colors.Black);
                        lblMaxTokenCount.Foreground = new SolidColorBrush(Colors.Black);
                        btnSendMessage.IsEnabled = true;
                        btnSendMessage.Cursor = Cursors.Hand;
                    }

                }

                // Check for the "/" character
                string trimmedText = txtHumanMessage.Text.Trim();

                // A '/' anywhere in the trimmed text triggers this branch, not only at the start.
                // The list opens only when there is exactly one slash. Everything after that slash
                // in the untrimmed text is the search text: "please /ex" matches only "/explain",
                // a lone "/" matches all seven commands, and "//" leaves the list hidden.
                if (trimmedText.Contains("/"))
                {
                    // Show the suggestions ListBox
                    string temp = txtHumanMessage.Text;

                    int slashCount = trimmedText.Count(c => c == '/');

                    List<CommandSuggestion> filteredSuggestions = null;

                    if (slashCount == 1)
                    {
                        string searchText = temp.Substring(temp.IndexOf("/") + 1);
                        filteredSuggestions = _suggestedCommands.Where(cmd => cmd.Command.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
                    }

                    if (filteredSuggestions != null && filteredSuggestions.Any())
                    {
                        SuggestionsListBox.ItemsSource = filteredSuggestions;
                        SuggestionsListBox.Visibility = Visibility.Visible;
                        // Moves the caret to the end, then selects and focuses the first item.
                        // Focusing the item takes keyboard focus away from the text box. If the
                        // item container has not been generated yet, ContainerFromIndex returns
                        // null and nothing is preselected.
                        txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;
                        txtHumanMessage.Focus();

                        // Select the first item in the suggestions list
                        var firstItem = (ListBoxItem)SuggestionsListBox.ItemContainerGenerator.ContainerFromIndex(0);
                        if (firstItem != null)
                        {
                            firstItem.IsSelected = true;
                            firstItem.Focus();
                        }

                    }
                    else
                    {
                        SuggestionsListBox.Visibility = Visibility.Collapsed;
                    }
                    
                }
                else
                {
                    // Hide the suggestions ListBox
                    SuggestionsListBox.Visibility = Visibility.Collapsed;
                }

                // When the view model has just filled the text from a prompt, this moves the caret
                // to the end, focuses the box and scrolls it. It then clears the flag so later
                // edits do not repeat this. It runs only after the debounce has completed.
                MyToolWindowViewModel viewModel = this.DataContext as MyToolWindowViewModel;
                if (viewModel != null && viewModel.IsFillingFromPrompt == true)
                {
                    txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;
                    txtHumanMessage.Focus();
                    viewModel.IsFillingFromPrompt = false;
                    txtHumanMessage.ScrollToEnd();
                }
            }
            catch (TaskCanceledException)
            {
                
            }

        }

        /// <summary>
        /// Extra input height from dragging, equal to the dragged minimum height minus 80. It
        /// starts at 0 and is subtracted from the chat height in UpdateRtbChatHeight.
        /// </summary>
        private double txtHumanMessageHeight { get; set; }

        /// <summary>
        /// True only between the left-button press and release on MyBorder.
        /// </summary>
        private bool _isResizing { get; set;} = false;


        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to MyBorder after the
        /// pointer leaves it, so the drag still ends on release.
        /// </summary>
        private void MyBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _isResizing = true;
            _startPoint = e.GetPosition(this);
            _startHeight = txtHumanMessage.ActualHeight;
            MyBorder.CaptureMouse();
        }

        /// <summary>
        /// Dragging up gives a negative deltaY, which grows the box. The height is clamped between
        /// 70 and one third of the grid height. Example: a start of 100 dragged up 50 gives 150,
        /// but in a grid 300 tall the maximum is 100, so it becomes 100. If the third is below 70,
        /// then 70 wins. The chat height is recomputed on every move, even when no drag is in
        /// progress.
        /// </summary>
        private void MyBorder_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isResizing)
            {
                double maxHeight = mainGrid.ActualHeight / 3;

                Point currentPoint = e.GetPosition(this);
                double deltaY = currentPoint.Y - _startPoint.Y;

                double newHeight = Math.Max(70, Math.Min(_startHeight - deltaY, maxHeight));
                txtHumanMessage.MinHeight = newHeight;
                HeightDynamic(newHeight);
            }
            UpdateRtbChatHeight();
        }

        /// <summary>
        /// Stores the height less 80. At the 70 floor this is -10, which makes rtbChat 10 taller
        /// than before any drag.
        /// </summary>
        private double HeightDynamic(double newHeight)
        {
            newHeight-= 80; 
            txtHumanMessageHeight = newHeight;
            return newHeight;
        }

        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isResizing = false;
            MyBorder.ReleaseMouseCapture();
        }
        /// <summary>
        /// Marking the event handled stops it from routing further after the shell has opened the
        /// link.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            var startInfo = new ProcessStartInfo(e.Uri.ToString())
            {
                UseShellExecute = true // This is required for the URL to open in the default browser
            };
            Process.Start(startInfo);
            e.Handled = true;
        }

        /// <summary>
        /// Background priority lets the loaded document finish layout before the scroll, so the
        /// scroll reaches the real end.
        /// </summary>
        private void rtbChat_Loaded(object sender, RoutedEventArgs e)
        {
            rtbChat.Dispatcher.InvokeAsync(() => { rtbChat.ScrollToEnd(); }, DispatcherPriority.Background);
        }

        /// <summary>
        /// btnAuthorizeOld is enabled only while the terms box is checked. A null IsChecked counts
        /// as unchecked, and Cursors.None hides the pointer over the disabled button.
        /// </summary>
        private async void checkTermsOfService_Click(object sender, RoutedEventArgs e)
        {
            if (chkTermsOfService.IsChecked ?? false)
            {
                btnAuthorizeOld.IsEnabled = true;
                btnAuthorizeOld.Cursor = Cursors.Hand;
            }
            else
            {
                btnAuthorizeOld.IsEnabled = false;
                btnAuthorizeOld.Cursor = Cursors.None;
            }
        }

        /// <summary>
        /// Mouse pick from the '/' list. The text from the last '/' before the caret to the end is
        /// replaced by the command, so anything after the caret is lost. A '/' just before that
        /// slash is included. Example: "tell /ex" with the caret at 8 finds the slash at 5 and
        /// becomes "tell /explain".
        /// </summary>
        private void SuggestionsListBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SuggestionsListBox.SelectedItem != null)
            {
                var selectedSuggestion = SuggestionsListBox.SelectedItem as CommandSuggestion;
                if (selectedSuggestion != null)
                {
                    _isSuggestionSelected = true;
                    string currentText = txtHumanMessage.Text;
                    int caretIndex = txtHumanMessage.CaretIndex;

                    // Find the last occurrence of '/' before the caret position
                    if (caretIndex > 0)
                    {
                        int slashIndex = currentText.LastIndexOf('/', Math.Max(0, caretIndex - 1));
                        // If no '/' comes before the caret, slashIndex is -1, the text stays as it
                        // is, and the list still closes below.
                        if (slashIndex > 0 && (slashIndex - 1) >= 0 && currentText[slashIndex - 1] == '/')
                        {
                            slashIndex--;
                        }

                        if (slashIndex >= 0)
                        {
                            string part = currentText.Substring(0, slashIndex);

                            // Replace from the slash to the caret with the selected suggestion
                            part += selectedSuggestion.Command;

                            txtHumanMessage.Text = part;

                            // Set caret index to the position after the inserted suggestion
                            txtHumanMessage.CaretIndex = part.Length;
                        }
                    }
                }

                // Hide the suggestions ListBox
                SuggestionsListBox.Visibility = Visibility.Collapsed;
                SuggestionsListBox.SelectedItem = null;
                txtHumanMessage.Focus();
            }

            // Runs whether or not an item was picked. Any text that does not start with '/' closes
            // the list, so a pick inside "tell /ex" always leaves it closed.
            if (!txtHumanMessage.Text.StartsWith("/") && (!txtHumanMessage.Text.StartsWith("//")))
            {
                SuggestionsListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keyboard pick from the '/' list, using the same replacement as the mouse path. Enter is
        /// always marked handled here, so it does not reach the text box.
        /// </summary>
        private void SuggestionsListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (SuggestionsListBox.SelectedItem != null)
                {
                    var selectedSuggestion = SuggestionsListBox.SelectedItem as CommandSuggestion;
                    if (selectedSuggestion != null)
                    {
                        _isSuggestionSelected = true;
                        string currentText = txtHumanMessage.Text;
                        int caretIndex = txtHumanMessage.CaretIndex;

                        // Find the last occurrence of '/' before the caret position
                        int slashIndex = caretIndex > 0 ? currentText.LastIndexOf('/', caretIndex - 1) : -1;

                        if (slashIndex > 0 && currentText[slashIndex - 1] == '/')
                        {
                            slashIndex--;
                        }

                        if (slashIndex >= 0)
                        {
                            string part = currentText.Substring(0, slashIndex);

                            part += selectedSuggestion.Command;

                            txtHumanMessage.Text = part;

                            txtHumanMessage.CaretIndex = part.Length;

                            txtHumanMessage.Focus();
                        }
                    }

                    // Hide the suggestions ListBox
                    SuggestionsListBox.Visibility = Visibility.Collapsed;
                    txtHumanMessage.Focus();

                }

                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Up)
            {
                e.Handled = true;

                HandleSuggestionsListBoxNavigation(e);
            }
        }

        /// <summary>
        /// Moves the selection with wrap-around. With 3 items, Down from index 2 goes to 0 and Up
        /// from 0 goes to 2. With nothing selected (-1), Down picks 0 and Up picks the last item.
        /// Focusing the item container keeps the following keys going to the list's own KeyDown
        /// handler.
        /// </summary>
        private void HandleSuggestionsListBoxNavigation(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (SuggestionsListBox.SelectedIndex < SuggestionsListBox.Items.Count - 1)
                {
                    SuggestionsListBox.SelectedIndex++;
                }
                else
                {
                    SuggestionsListBox.SelectedIndex = 0; // Wrap around to the first item
                }
            }
            else if (e.Key == Key.Up)
            {
                if (SuggestionsListBox.SelectedIndex > 0)
                {
                    SuggestionsListBox.SelectedIndex--;
                }
                else
                {
                    SuggestionsListBox.SelectedIndex = SuggestionsListBox.Items.Count - 1; // Wrap around to the last item
                }
            }

            // Ensure the selected item is in view
            if (SuggestionsListBox.SelectedIndex >= 0 && SuggestionsListBox.SelectedIndex < SuggestionsListBox.Items.Count)
            {
                var selectedListBoxItem = SuggestionsListBox.ItemContainerGenerator.ContainerFromIndex(SuggestionsListBox.SelectedIndex) as ListBoxItem;
                if (selectedListBoxItem != null)
                {
                    selectedListBoxItem.Focus();
                }
            }
        }

        /// <summary>
        /// Replaces the whole input with the chosen related question's ToString text, puts the
        /// caret at the end, and hides the list. Hiding it gives back the 80 it took from the chat
        /// height.
        /// </summary>
        private void SuggestionsListBoxRelated_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SuggestionsQuestionListBox.SelectedItem != null)
            {
                txtHumanMessage.Text = SuggestionsQuestionListBox.SelectedItem.ToString();
                txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;
                txtHumanMessage.Focus();
                SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Toggles the related-question list. Showing it shrinks the chat and starts the auto-hide,
        /// both through the IsVisibleChanged handler.
        /// </summary>
        private async void RelatedQuestion_Click(object sender, RoutedEventArgs e)
        {
            if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
            {
                SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                SuggestionsQuestionListBox.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keys off Visibility, not IsVisible. Showing the list takes 80 from the chat height,
        /// floored at 0, and starts the 5 s auto-hide; hiding gives the 80 back. The scroll is
        /// queued at Background priority so it runs after the new height is laid out.
        /// </summary>
        private void SuggestionsQuestionListBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
            {
                rtbChat.Height = Math.Max(0, rtbChat.Height - 80);
                rtbChat.Dispatcher.InvokeAsync(() => { (rtbChat).ScrollToEnd(); }, DispatcherPriority.Background);

                StartAutoCollapse();
            }
            else
            {
                rtbChat.Height = rtbChat.Height + 80;
                rtbChat.Dispatcher.InvokeAsync(() => { (rtbChat).ScrollToEnd(); }, DispatcherPriority.Background);

            }


        }

        /// <summary>
        /// In this control, starting a new conversation only closes the related-question list.
        /// </summary>
        private async void NewConversation_Click(object sender, RoutedEventArgs e)
        {
            if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
            {
                SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Makes a new token source before starting the delay, so DelayCollapseListBox awaits the
        /// token of the source that MouseEnter will cancel. The delay runs as a fire-and-forget
        /// async void.
        /// </summary>
        private void StartAutoCollapse()
        {
            _collapseCancellationTokenSource = new CancellationTokenSource();
            DelayCollapseListBox();
        }

        /// <summary>
        /// After 5000 ms the list is hidden if it is still visible. Hiding it raises
        /// IsVisibleChanged, which gives back the 80 taken from the chat height.
        /// </summary>
        private async void DelayCollapseListBox()
        {
            try
            {
                await Task.Delay(5000, _collapseCancellationTokenSource.Token);
                if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
                {
                    SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
                }
            }
            catch (TaskCanceledException)
            {
                // Do nothing, the delay was cancelled
            }
        }

        /// <summary>
        /// Hovering over the list stops the pending auto-hide.
        /// </summary>
        private void SuggestionsQuestionListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            _collapseCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Leaving the list starts a new full 5 s countdown, not the time that was left.
        /// </summary>
        private void SuggestionsQuestionListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
            {
                StartAutoCollapse();
            }
        }

        /// <summary>
        /// When the button appears the chat scrolls to the end. When it disappears the
        /// related-question list is closed, which also restores the chat height.
        /// </summary>
        private void Button_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                if (button.IsVisible)
                {
                    // Set the ScrollViewer to scroll to the bottom
                    rtbChat.ScrollToEnd();
                }
                else
                {
                    SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Builds the input hint, replaces any earlier one, passes it to the view model and
        /// subscribes CheckPlaceholderVisibility. WPF can raise Loaded more than once, and each
        /// time the hint is rebuilt.
        /// </summary>
        private void txtHumanMessage_Loaded(object sender, RoutedEventArgs e)
        {
            string placeholder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";
            var textBox = sender as TextBox;
            var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);

            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderAdorner != null)
            {
                layer?.Remove(_placeholderAdorner);
            }

            _placeholderAdorner = placeholderAdorner;
            layer.Add(_placeholderAdorner);

            MyToolWindowViewModel viewModel = this.DataContext as MyToolWindowViewModel;
            if (viewModel != null)
            {
                viewModel.SetPlaceholderAdorner(placeholderAdorner);
                viewModel.EventTriggerPlaceHolder += CheckPlaceholderVisibility;
                // While any overlay, loading or login panel is showing, the hint is taken off the
                // layer but stays in _placeholderAdorner, so UpdatePlaceholderVisibility keeps
                // setting the visibility of a hint that is not on the layer.
                if (historyConversationWindow.Visibility == Visibility.Visible || viewModel.CodeContextVisibility == Visibility.Visible || viewModel.LoadingScreenVisibility == Visibility.Visible || viewModel.WorkspaceStatusVisibility == Visibility.Visible 
                    || viewModel.ErrorListCodeContextVisibility == Visibility.Visible || viewModel.PromptLibraryVisibility == Visibility.Visible || viewModel.StkLoginSSOVisibility == Visibility.Visible || viewModel.StkLoginVisibility == Visibility.Visible
                    )
                {
                    layer?.Remove(_placeholderAdorner);
                }
            }

            UpdatePlaceholderVisibility();


        }

        /// <summary>
        /// Drops the hint so the next Loaded can build a fresh one.
        /// </summary>
        private void txtHumanMessage_Unloaded(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderAdorner != null)
            {
                layer?.Remove(_placeholderAdorner);
                _placeholderAdorner = null;
            }
        }


        /// <summary>
        /// Shows the hint only for empty text. Text made only of spaces counts as text and hides
        /// it.
        /// </summary>
        private void UpdatePlaceholderVisibility()
        {
            if (_placeholderAdorner != null)
            {
                _placeholderAdorner.Visibility = string.IsNullOrEmpty(txtHumanMessage.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Called through the view model's EventTriggerPlaceHolder. When the chat is hidden or
        /// either login panel is showing, it removes the hint and clears the field. Otherwise it
        /// replaces the hint with a new one.
        /// </summary>
        private void CheckPlaceholderVisibility()
        {
            if (rtbChat.Visibility == Visibility.Collapsed || stkLogin.Visibility == Visibility.Visible || stkLoginOld.Visibility == Visibility.Visible)
            {
                var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
                if (_placeholderAdorner != null)
                {
                    layer?.Remove(_placeholderAdorner);
                    _placeholderAdorner = null;
                }
            }
            else
            {
                string placeholder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";
                var textBox = txtHumanMessage;
                var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);

                var layer = AdornerLayer.GetAdornerLayer(textBox);
                if (_placeholderAdorner != null)
                {
                    layer?.Remove(_placeholderAdorner);
                }

                _placeholderAdorner = placeholderAdorner;
                layer.Add(_placeholderAdorner);
            }

        }

        /// <summary>
        /// Logout takes the hint off the layer but keeps the reference, so later calls to
        /// UpdatePlaceholderVisibility still reach it.
        /// </summary>
        private void bntLogout_Click(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
            if (layer != null && _placeholderAdorner != null)
            {
                layer.Remove(_placeholderAdorner);
            }
        }

        /// <summary>
        /// Rebuilds the input hint, swapping out the old one, and sets its visibility from the
        /// current text.
        /// </summary>
        private void AddPlaceHolder_Click(object sender, RoutedEventArgs e)
        {
            string placeholder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";
            var textBox = txtHumanMessage;
            var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);
            
            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderAdorner != null)
            {
                layer?.Remove(_placeholderAdorner);
            }

            _placeholderAdorner = placeholderAdorner;
            layer.Add(_placeholderAdorner);

            UpdatePlaceholderVisibility();
        }
        private void SuggestionsSelectedCodeAndCurrentFile_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (SuggestionsSelectedCodeAndCurrentFile.SelectedItem != null)
            {
                var selectedSuggestion = SuggestionsSelectedCodeAndCurrentFile.SelectedItem as SearchCodeContextModel;
                if (selectedSuggestion != null)
                {
                    _isSuggestionSelected = true;
                    MyToolWindowViewModel viewModel = this.DataContext as MyToolWindowViewModel;
                    if (viewModel != null)
                    {
                        // The view model's _isShowSuggestion is held true across the text write
                        // below and cleared after the list closes.
                        viewModel._isShowSuggestion = true;
                    }
                    string uniqueName = selectedSuggestion.UniqueName;
                    string currentText = txtHumanMessage.Text;
                    int caretIndex = txtHumanMessage.CaretIndex;

                    // Find the last occurrence of '@' before the caret position
                    int atIndex = caretIndex > 0 ? currentText.LastIndexOf('@', caretIndex - 1) : -1;

                    if (atIndex > 0 && currentText[atIndex - 1] == '@')
                    {
                        atIndex--;
                    }

                    if (atIndex >= 0)
                    {
                        string newText = currentText.Substring(0, atIndex) + uniqueName ;

                        // The number of Split pieces minus one is the number of times UniqueName
                        // occurs. If the name would appear twice, e.g. "use Foo.Bar and @F", the
                        // pick is dropped and only the '@' fragment is removed, giving "use
                        // Foo.Bar and " with no new mark.
                        if(newText.Split(new[] {uniqueName}, StringSplitOptions.None).Length - 1 > 1)
                        {
                            newText = currentText.Substring(0, atIndex);
                        }
                        else
                        {
                            // The pick is recorded as the span ending at its last character.
                            viewModel.AddMarkedIndex(newText.Length - 1, uniqueName, selectedSuggestion.SymbolId);
                        }
                        txtHumanMessage.Text = newText;

                        txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;

                        txtHumanMessage.Focus();
                    }
                }

                // Hide the suggestions ListBox
                SuggestionsSelectedCodeAndCurrentFile.Visibility = Visibility.Collapsed;
                MyToolWindowViewModel viewModelOld = this.DataContext as MyToolWindowViewModel;
                if (viewModelOld != null)
                {
                    viewModelOld._isShowSuggestion = false;
                }

                SuggestionsSelectedCodeAndCurrentFile.SelectedItem = null;
                txtHumanMessage.Focus();
            }

            // Closes the list whenever the text does not start with '@', whether or not a pick
            // happened.
            if (!txtHumanMessage.Text.StartsWith("@") && (!txtHumanMessage.Text.StartsWith("@@")))
            {
                SuggestionsSelectedCodeAndCurrentFile.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Keyboard pick from the '@' list, with the same replacement, duplicate check and marking
        /// as the mouse path. Unlike the mouse path, it leaves SelectedItem set after closing the
        /// list.
        /// </summary>
        private void SuggestionsSelectedCodeAndCurrentFile_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                if (SuggestionsSelectedCodeAndCurrentFile.SelectedItem != null)
                {
                    var selectedSuggestion = SuggestionsSelectedCodeAndCurrentFile.SelectedItem as SearchCodeContextModel;
                    if (selectedSuggestion != null)
                    {
                        _isSuggestionSelected = true;
                        MyToolWindowViewModel viewModel = this.DataContext as MyToolWindowViewModel;
                        if (viewModel != null)
                        {
                            viewModel._isShowSuggestion = true;
                        }
                        string uniqueName = selectedSuggestion.UniqueName;
                        string currentText = txtHumanMessage.Text;
                        int caretIndex = txtHumanMessage.CaretIndex;

                        // Find the last occurrence of '@' before the caret position
                        int atIndex = caretIndex > 0 ? currentText.LastIndexOf('@', caretIndex - 1) : -1;

                        if (atIndex > 0 && currentText[atIndex - 1] == '@')
                        {
                            atIndex--;
                        }

                        if (atIndex >= 0)
                        {
                            string newText = currentText.Substring(0, atIndex) + uniqueName;

                            if (newText.Split(new[] { uniqueName }, StringSplitOptions.None).Length - 1 > 1)
                            {
                                newText = currentText.Substring(0, atIndex);
                            }
                            else
                            {
                                viewModel.AddMarkedIndex(newText.Length - 1, uniqueName, selectedSuggestion.SymbolId);
                            }

                            txtHumanMessage.Text = newText;

                            txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;

                            txtHumanMessage.Focus();
                        }
                    }

                    // Hide the suggestions ListBox
                    SuggestionsSelectedCodeAndCurrentFile.Visibility = Visibility.Collapsed;
                    MyToolWindowViewModel viewModelOld = this.DataContext as MyToolWindowViewModel;
                    if (viewModelOld != null)
                    {
                        viewModelOld._isShowSuggestion = false;
                    }
                    txtHumanMessage.Focus();

                }

                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Up)
            {
                e.Handled = true;

                HandleSuggestionsListBoxNavigationSelectedCode(e);
            }
        }

        /// <summary>
        /// Wrap-around navigation for the '@' list, with the same rules as the '/' list, including
        /// Down from no selection picking item 0.
        /// </summary>
        private void HandleSuggestionsListBoxNavigationSelectedCode(KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (SuggestionsSelectedCodeAndCurrentFile.SelectedIndex < SuggestionsSelectedCodeAndCurrentFile.Items.Count - 1)
                {
                    SuggestionsSelectedCodeAndCurrentFile.SelectedIndex++;
                }
                else
                {
                    SuggestionsSelectedCodeAndCurrentFile.SelectedIndex = 0; // Wrap around to the first item
                }
            }
            else if (e.Key == Key.Up)
            {
                if (SuggestionsSelectedCodeAndCurrentFile.SelectedIndex > 0)
                {
                    SuggestionsSelectedCodeAndCurrentFile.SelectedIndex--;
                }
                else
                {
                    SuggestionsSelectedCodeAndCurrentFile.SelectedIndex = SuggestionsSelectedCodeAndCurrentFile.Items.Count - 1; // Wrap around to the last item
                }
            }

            // Ensure the selected item is in view
            if (SuggestionsSelectedCodeAndCurrentFile.SelectedIndex >= 0 && SuggestionsSelectedCodeAndCurrentFile.SelectedIndex < SuggestionsSelectedCodeAndCurrentFile.Items.Count)
            {
                var selectedListBoxItem = SuggestionsSelectedCodeAndCurrentFile.ItemContainerGenerator.ContainerFromIndex(SuggestionsSelectedCodeAndCurrentFile.SelectedIndex) as ListBoxItem;
                if (selectedListBoxItem != null)
                {
                    selectedListBoxItem.Focus();
                }
            }
        }
        /// <summary>
        /// Handler for the code-context and prompt-library windows' AddPlaceHolderClick events. It
        /// rebuilds the input hint, passes the new one to the view model, subscribes
        /// CheckPlaceholderVisibility, and sets visibility from the text.
        /// </summary>
        private void AddPlaceholder(object sender, EventArgs e)
        {
            string placeholder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";
            var textBox = txtHumanMessage;
            var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);

            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderAdorner != null)
            {
                layer?.Remove(_placeholderAdorner);
            }

            _placeholderAdorner = placeholderAdorner;
            layer.Add(_placeholderAdorner);

            MyToolWindowViewModel viewModel = this.DataContext as MyToolWindowViewModel;
            if (viewModel != null)
            {
                viewModel.SetPlaceholderAdorner(placeholderAdorner);
                viewModel.EventTriggerPlaceHolder += CheckPlaceholderVisibility;
            }

            UpdatePlaceholderVisibility();
        }

        

        /// <summary>
        /// Removes the input hint and keeps the reference. The related-question list is closed only
        /// when it and MyButton both report IsVisible.
        /// </summary>
        private void RemovePlaceHolder_Click(object sender, EventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
            if (layer != null && _placeholderAdorner != null)
            {
                layer.Remove(_placeholderAdorner);
            }
            if (SuggestionsQuestionListBox.IsVisible && MyButton.IsVisible)
            {
                SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Copies the clicked TextBlock's text into the input and puts the caret at the end, which
        /// raises the debounced TextChanged logic.
        /// </summary>
        private void TextBlock_Click(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                // Get the text content of the selected TextBlock
                // Assign the text content to the corresponding property
                txtHumanMessage.Text = textBlock.Text;

                txtHumanMessage.CaretIndex = txtHumanMessage.Text.Length;
                txtHumanMessage.Focus();
            }
        }

        /// <summary>
        /// Loads the history through the history view model's command when one is set, then shows
        /// the history panel. It also closes the related list, hides the send area and the
        /// new-context control, and removes the input hint.
        /// </summary>
        private void HistoryConversation_Click(object sender, EventArgs e)
        {
            HistoryConversationViewModel viewModel = historyConversationWindow.DataContext as HistoryConversationViewModel;
            if (viewModel != null)
            {
                viewModel.ActionLoadHistoryConversation.Execute(null);

            }

            if (SuggestionsQuestionListBox.Visibility == Visibility.Visible)
            {
                SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
                rtbChat.ScrollToEnd();
            }
            historyConversationWindow.Visibility = Visibility.Visible;
            
            stkSendMessage.Visibility = Visibility.Collapsed;
            newCodeContext.Visibility = Visibility.Collapsed;
            
            var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
            if (layer != null && _placeholderAdorner != null)
            {
                layer.Remove(_placeholderAdorner);
            }
        }

        /// <summary>
        /// Restores the send area and the new-context control. It then builds a fresh hint, added
        /// only when an adorner layer exists, scrolls the chat to the end, and sets the hint's
        /// visibility from the text.
        /// </summary>
        private async void HistoryConversationWindow_CloseClicked(object sender, EventArgs e)
        {
            stkSendMessage.Visibility = Visibility.Visible;
            newCodeContext.Visibility = Visibility.Visible;

            string placeholder = "Prompt a question or a task. Use '/' for common actions and '@' for code targets";
            var textBox = txtHumanMessage;
            if (textBox != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(textBox);
                if (layer != null)
                {
                    _placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);
                    layer.Add(_placeholderAdorner);
                }
            }

            rtbChat.ScrollToEnd();
            UpdatePlaceholderVisibility();
        }

        /// <summary>
        /// FindResource throws if "UpdateDotsStoryboard" is not found in the resources.
        /// </summary>
        private void StartUpdate_Click(object sender, RoutedEventArgs e)
        {
            Storyboard updateDotsStoryboard = (Storyboard)FindResource("UpdateDotsStoryboard");
            updateDotsStoryboard.Begin(this);
        }

        /// <summary>
        /// Mirrors UpdatePlaceholderVisibility for txtErrorList: the hint shows only while that box
        /// is empty.
        /// </summary>
        private void UpdatePlaceholderErrorListVisibility()
        {
            if (_placeholderErrorCodeContextAdorner != null)
            {
                _placeholderErrorCodeContextAdorner.Visibility = string.IsNullOrEmpty(txtErrorList.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the error-list hint and removes the chat-input hint, which the error panel
        /// covers. Clearing txtErrorList last raises its TextChanged event, which shows the new
        /// hint.
        /// </summary>
        private void AddPlaceHolderErrorCodeContext_Click(object sender, RoutedEventArgs e)
        {
            string placeholder = "Search by keyword or task code";
            var textBox = txtErrorList;
            var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);

            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderErrorCodeContextAdorner != null)
            {
                layer?.Remove(_placeholderErrorCodeContextAdorner);
            }

            _placeholderErrorCodeContextAdorner = placeholderAdorner;
            layer.Add(_placeholderErrorCodeContextAdorner);

            UpdatePlaceholderErrorListVisibility();

            var layerMessage = AdornerLayer.GetAdornerLayer(txtHumanMessage);
            if (layerMessage != null && _placeholderAdorner != null)
            {
                layerMessage.Remove(_placeholderAdorner);
            }

            txtErrorList.Text = "";
        }

        /// <summary>
        /// Keeps the error-list hint in step with each edit, and does not debounce.
        /// </summary>
        private void txtErrorList_TextChangedAsync(object sender, TextChangedEventArgs e)
        {
            UpdatePlaceholderErrorListVisibility();
        }

        private void RemovePlaceHolderErrorCodeContext_Click(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(txtErrorList);
            if (layer != null && _placeholderErrorCodeContextAdorner != null)
            {
                layer.Remove(_placeholderErrorCodeContextAdorner);
            }
        }

        /// <summary>
        /// Builds the error-list hint on load. If the error panel is collapsed, the hint is taken
        /// straight off the layer but kept in the field for later visibility updates.
        /// </summary>
        private void txtErrorList_Loaded(object sender, RoutedEventArgs e)
        {
            string placeholder = "Search by keyword or task code";
            var textBox = sender as TextBox;
            var placeholderAdorner = new PlaceholderAdorner(textBox, placeholder);

            var layer = AdornerLayer.GetAdornerLayer(textBox);
            if (_placeholderErrorCodeContextAdorner != null)
            {
                layer?.Remove(_placeholderErrorCodeContextAdorner);
            }

            _placeholderErrorCodeContextAdorner = placeholderAdorner;
            layer.Add(_placeholderErrorCodeContextAdorner);

            if (errorListCodeContext.Visibility == Visibility.Collapsed)
            {
                layer?.Remove(_placeholderErrorCodeContextAdorner);
            }

            UpdatePlaceholderErrorListVisibility();

        }

        /// <summary>
        /// Opens the FileModel bound to the clicked TextBlock. Clicks on a TextBlock bound to
        /// anything else are ignored.
        /// </summary>
        private void OpenFileError_Click(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                FileModel codeFile = textBlock.DataContext as FileModel;
                if (codeFile != null)
                {
                    OpenFileAction(codeFile);
                }
            }
        }

        private void OpenFileAction(FileModel item)
        {
            PreviewFile(item.FullFilePath);
        }

        /// <summary>
        /// Errors from VS.Documents.OpenAsync are logged and not shown to the user. Because the
        /// method is async void, its caller continues without waiting for the file to open.
        /// </summary>
        private async void PreviewFile(string filePath)
        {
            try
            {
                await VS.Documents.OpenAsync(filePath);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// When the loading screen collapses, the scroll is queued at Background priority so it
        /// runs after the chat has been laid out again.
        /// </summary>
        private void OnLoadingScreenVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (LoadingScreen.Visibility == Visibility.Collapsed)
            {
                rtbChat.Dispatcher.InvokeAsync(() => { (rtbChat).ScrollToEnd(); }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Removes the input hint and keeps the reference, then always collapses the
        /// related-question list, which gives back its 80 of chat height if it was showing.
        /// </summary>
        private void RemovePlaceHolerPromtLibary_Click(object sender, RoutedEventArgs e)
        {
            var layer = AdornerLayer.GetAdornerLayer(txtHumanMessage);
            if (layer != null && _placeholderAdorner != null)
            {
                layer.Remove(_placeholderAdorner);
            }
            SuggestionsQuestionListBox.Visibility = Visibility.Collapsed;
        }
    }
}
