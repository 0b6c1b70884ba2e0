/*
 * Code-behind for a conversation-history panel. It keeps a placeholder adorner over the search box
 * in step with the typed text and passes the search text to the view model. It also turns clicks
 * into events on the conversation-history broker. The _placeholderAdorner field is shared by the
 * load, unload, re-add and close paths, and each path that adds an adorner first removes the one
 * stored before. Closing, starting a new conversation and opening an entry all raise
 * CloseButtonClicked, collapse the panel and take the placeholder off before publishing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Norlelio.Docify.CodeVistaNet.EventBroker;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.NewConversation.Model;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Interaction logic for HistoryConversationWindow.xaml
    /// </summary>
    public partial class HistoryConversationWindow : System.Windows.Controls.UserControl
    {
        private readonly ConversationHistoryEventHandler _eventBroker;
        private readonly IChatUserCase _chatService;
        public event EventHandler CloseButtonClicked;
        public ChatHistoryInfoModel ChatHistoryInfoModel { get; set; }
        /// <summary>
        /// Id of the last conversation opened from this panel. It is sent as the previous id with
        /// the next load request and stays null until an entry is first opened.
        /// </summary>
        string previousConversationId = null;
        /// <summary>
        /// Placeholder currently drawn over the search box; it is null before the first add and
        /// after the box unloads.
        /// </summary>
        private PlaceholderAdorner _placeholderAdorner;
        public HistoryConversationWindow()
        {
            InitializeComponent();
            _eventBroker = ServiceLocator.Resolve<ConversationHistoryEventHandler>();
            _chatService = ServiceLocator.Resolve<IChatUserCase>();

            // The XAML sets DataContext to this view model, so the placeholder callback is wired.
            var historyConversationViewModel = this.DataContext as HistoryConversationViewModel;
            if (historyConversationViewModel != null)
            {
                historyConversationViewModel.AddPlaceholderAction = AddPlaceholder;
            }
        }
        /// <summary>
        /// Runs once the search box is in the visual tree, where its adorner layer can be found. If
        /// no layer exists yet, it returns before touching the stored adorner, so the adorner just
        /// built is dropped.
        /// </summary>
        private void txtHistoryConversation_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var placeholderText = "Search by keyword or chat name...";

            var textBox = sender as System.Windows.Controls.TextBox;
            PlaceholderAdorner placeholderAdorner = new PlaceholderAdorner(textBox!, placeholderText);

            var adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
            if (adornerLayer == null)
                return;

            if (_placeholderAdorner != null)
            {
                adornerLayer?.Remove(_placeholderAdorner);
            }

            _placeholderAdorner = placeholderAdorner;
            adornerLayer.Add(_placeholderAdorner);

            // A panel loaded while collapsed keeps the new adorner in the field but not on screen,
            // so a later AddPlaceholder can still replace it.
            if (historyConversationWindow.Visibility == Visibility.Collapsed)
            {
                adornerLayer?.Remove(_placeholderAdorner);
            }

            UpdatePlaceholderVisibility();
        }

        /// <summary>
        /// Detaches the adorner when the search box leaves the tree and clears the field, so the
        /// next load starts with none stored.
        /// </summary>
        private void txtHistoryConversation_UnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var textBox = txtHistoryConversation;
            if (textBox != null && _placeholderAdorner != null)
            {
                var adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
                adornerLayer?.Remove(_placeholderAdorner);
                _placeholderAdorner = null;
            }
        }
        private async void txtHistoryConversation_TextChangedAsync(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Each text change first toggles the placeholder, then hands the full current text to
            // the view model to reload the history list.
            UpdatePlaceholderVisibility();
            var historyConversationViewModel = this.DataContext as HistoryConversationViewModel;
            historyConversationViewModel.LoadHistoryConversationAsync(txtHistoryConversation.Text);
        }

        /// <summary>
        /// Opening a history entry: the clicked text box's DataContext is expected to be the
        /// entry's NewConversationModel, whose Id becomes the conversation to load.
        /// </summary>
        private async void TextBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            var data = textBox?.DataContext as NewConversationModel;

            // Clicks on an entry being renamed (IsEdit false) are ignored. When the data context is
            // not this model, execution continues and the dereference of data below throws.
            if (data != null && !data.IsEdit)
                return;

            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            this.Visibility = Visibility.Collapsed;
            var adornerLayer = AdornerLayer.GetAdornerLayer(txtHistoryConversation);

            if (adornerLayer != null && _placeholderAdorner != null)
            {
                adornerLayer.Remove(_placeholderAdorner);
            }
            // Sends the previously opened id with the new one. For example, opening B after A
            // publishes previous A and target B, and the field then holds B.
            _eventBroker.PublishEvent(this, new ConversationHistoryEventArgs(previousConversationId, 0, ConversationHistoryEventArgs.ConversationHistoryType.LoadHistoryConversation, data!.Id));
            previousConversationId = data.Id;
        }

        /// <summary>
        /// Callback given to the view model. It follows the same replacement steps as the Loaded
        /// handler but always uses txtHistoryConversation and skips the panel-visibility check.
        /// </summary>
        private void AddPlaceholder()
        {
            var placeholderText = "Search by keyword or chat name...";
            var textBox = txtHistoryConversation;
            PlaceholderAdorner placeholderAdorner = new PlaceholderAdorner(textBox!, placeholderText);

            var adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
            if (adornerLayer == null)
                return;

            if (_placeholderAdorner != null)
            {
                adornerLayer?.Remove(_placeholderAdorner);
            }

            _placeholderAdorner = placeholderAdorner;
            adornerLayer.Add(_placeholderAdorner);
            UpdatePlaceholderVisibility();
        }

        private void UpdatePlaceholderVisibility()
        {
            if (_placeholderAdorner != null)
            {
                // The placeholder shows only while the search text is null or empty; any character
                // hides it.
                _placeholderAdorner.Visibility = string.IsNullOrEmpty(txtHistoryConversation.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closing publishes a CloseHistoryConversation event with null ids and a zero second
        /// argument. The adorner field stays set, so Loaded or AddPlaceholder removes it again
        /// before adding a new one.
        /// </summary>
        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            this.Visibility = Visibility.Collapsed;
            var adornerLayer = AdornerLayer.GetAdornerLayer(txtHistoryConversation);

            if (adornerLayer != null && _placeholderAdorner != null)
            {
                adornerLayer.Remove(_placeholderAdorner);
            }
            _eventBroker.PublishEvent(this, new ConversationHistoryEventArgs(null, 0, ConversationHistoryEventArgs.ConversationHistoryType.CloseHistoryConversation, null));
        }

        /// <summary>
        /// Same teardown as closing, except that the published event type is NewConversation.
        /// </summary>
        private void NewConversation_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            this.Visibility = Visibility.Collapsed;
            var adornerLayer = AdornerLayer.GetAdornerLayer(txtHistoryConversation);

            if (adornerLayer != null && _placeholderAdorner != null)
            {
                adornerLayer.Remove(_placeholderAdorner);
            }
            _eventBroker.PublishEvent(this, new ConversationHistoryEventArgs(null, 0, ConversationHistoryEventArgs.ConversationHistoryType.NewConversation, null));
        }

        /// <summary>
        /// Opens the button's own context menu just below the button; a sender that is not a
        /// button, or has no ContextMenu, does nothing.
        /// </summary>
        private void ContextButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                button.ContextMenu.IsOpen = true;
            }
        }

        private void txtName_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            var chatRenameTextBox = sender as TextBox;
            if (chatRenameTextBox != null)
            {
                // Placing the caret after the last character lets a rename continue from the end
                // of the existing name, e.g. text of length 7 puts the caret at index 7.
                chatRenameTextBox.CaretIndex = chatRenameTextBox.Text.Length;
            }
        }
    }
}
