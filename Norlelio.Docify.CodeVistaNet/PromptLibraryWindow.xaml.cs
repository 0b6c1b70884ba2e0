/*
 * Code-behind for a prompt library panel where a user can search, expand and insert prompt
 * templates. Template buttons carry a template id in CommandParameter, and the handlers pass it to
 * the PromptLibraryViewModel taken from DataContext, which publishes or loads the template. A
 * "Search" placeholder is drawn over txtPromptLibrary as an adorner. The single
 * _placeholderAdorner field is shared by the load, unload, insert and add-placeholder paths, and
 * each of them removes the current adorner before replacing or dropping it. The view model can
 * call back into AddPlaceholder through the action wired in the constructor.
 */
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.CodeVistaNet.Model;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Interaction logic for PromptLibraryWindow.xaml
    /// </summary>
    public partial class PromptLibraryWindow : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a template insert click and after an add-placeholder click.
        /// </summary>
        public event EventHandler AddPlaceHolderClick;
        private readonly PromptLibraryEventHandler _promptLibraryEventHandler;
        /// <summary>
        /// The adorner currently placed on txtPromptLibrary's adorner layer, or null; kept so an
        /// older one can be removed before a new one is added.
        /// </summary>
        private PlaceholderAdorner _placeholderAdorner;
        /// <summary>
        /// Starts true and follows IsVisible; txtPromptLibrary_Loaded reads it to take the
        /// placeholder back off when loading while hidden.
        /// </summary>
        private bool isWindowVisible = true;


        public PromptLibraryWindow()
        {
            InitializeComponent();
            _promptLibraryEventHandler = ServiceLocator.Resolve<PromptLibraryEventHandler>();
            // DataContext is read only once here, so the view model gets the AddPlaceholder
            // callback only if it is already set and of this type.
            PromptLibraryViewModel vm =this.DataContext as PromptLibraryViewModel;
            if (vm != null)
            {
                vm.AddPlaceholderAction = AddPlaceholder;
            }
            promptLibraryWindow.IsVisibleChanged += PromptLibraryWindow_IsVisibleChanged;
        }

        private void PromptLibraryWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            isWindowVisible = promptLibraryWindow.IsVisible;
        }

        /// <summary>
        /// The template is published only when the button's CommandParameter is a non-empty string,
        /// but the placeholder removal and the AddPlaceHolderClick event happen on every click.
        /// </summary>
        private void InsertTemplate_Click(object sender, RoutedEventArgs e)
        {

            var button = sender as Button;
            string templateId = button?.CommandParameter as string;

            if (!string.IsNullOrEmpty(templateId))
            {
                var viewModel = this.DataContext as PromptLibraryViewModel;
                viewModel?.PublishTemplateEvent(templateId);
            }
            // Remove placeholder text
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(txtPromptLibrary);
            if (adornerLayer is not null && _placeholderAdorner is not null)
            {
                // The field is not cleared here, so it still refers to the removed adorner.
                adornerLayer.Remove(_placeholderAdorner);
            }
            AddPlaceHolderClick?.Invoke(this, EventArgs.Empty);

        }

        /// <summary>
        /// Toggles the template panel beside the clicked button, updates its expand icon, then
        /// loads the template into the view model.
        /// </summary>
        private void DisplayTemplate_Click(object sender, RoutedEventArgs e)
        {
            var target = sender as Button;
            var commandParameter = target?.CommandParameter as string;
            if (commandParameter != null)
            {
                // Find the FrameworkElement parent of the Button
                var parentFrameworkElement = VisualTreeHelper.GetParent(target) as FrameworkElement;
                // FindName resolves within the parent's namescope, so each templated row finds its
                // own TemplateStackPanel.
                var templateStackPanel = parentFrameworkElement?.FindName("TemplateStackPanel") as StackPanel;
                if (templateStackPanel is not null)
                {
                    var viewModel = this.DataContext as PromptLibraryViewModel;
                    if (viewModel is not null)
                    {
                        // IsOpen is flipped once per click, alongside the panel's visibility
                        // toggle below.
                        viewModel.IsOpen = !viewModel.IsOpen;
                    }

                    if (templateStackPanel.Visibility == Visibility.Visible)
                    {
                        templateStackPanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        templateStackPanel.Visibility = Visibility.Visible;
                    }

                    // The icon is set after the toggle: a now-visible panel shows CollapseUp, and
                    // a now-collapsed panel shows ExpandDown.
                    var expandIcon = FindVisualChild<Microsoft.VisualStudio.Imaging.CrispImage>(target);
                    if (expandIcon is not null)
                    {
                        if (templateStackPanel.Visibility == Visibility.Visible)
                        {
                            expandIcon.Moniker = Microsoft.VisualStudio.Imaging.KnownMonikers.CollapseUp;
                        }
                        else
                        {
                            expandIcon.Moniker = Microsoft.VisualStudio.Imaging.KnownMonikers.ExpandDown;
                        }
                    }
                }

                // This part runs even when no TemplateStackPanel was found, as long as the
                // parameter is a string.
                var vm = this.DataContext as PromptLibraryViewModel;
                if (parentFrameworkElement?.FindName("richTextBox") is RichTextBox richTextBox)
                {
                    // The rich text box is handed over before LoadTemplateById so that the load
                    // has a target box.
                    vm.RichTextBoxRef = richTextBox;
                }
                vm?.LoadTemplateById(commandParameter);

            }
        }


        /// <summary>
        /// Depth-first search that returns the first descendant of type T, or null. Each child is
        /// tested, then searched into, before its next sibling; for Button &gt; Grid &gt;
        /// CrispImage the Grid fails the test and its CrispImage child is returned.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }

        private void AddPlaceHolder_Click(object sender, RoutedEventArgs e)
        {
            AddPlaceHolderClick?.Invoke(this, EventArgs.Empty);
            // Clearing the text raises TextChanged, which shows the still-attached adorner; it is
            // then removed and the field nulled, so the placeholder returns only through
            // AddPlaceholder or txtPromptLibrary_Loaded.
            txtPromptLibrary.Text = string.Empty;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(txtPromptLibrary);
            if (adornerLayer is not null && _placeholderAdorner is not null)
            {
                // Remove placeholder text
                adornerLayer.Remove(_placeholderAdorner);
                _placeholderAdorner = null;
            }

        }
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void txtPromptLibrary_Loaded(object sender, RoutedEventArgs e)
        {
            
            // Builds a fresh placeholder each time the text box loads.
            string placeholderText = "Search";

            // Add new placeholder text
            TextBox textBox = sender as TextBox;
            PlaceholderAdorner placeholderAdorner = new PlaceholderAdorner(textBox, placeholderText);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(textBox);
            // Without an adorner layer nothing is attached, and the field keeps its previous
            // value.
            if (adornerLayer is null)
            {
                // Adorner layer not found
                return;
            }            
            // Removing the old adorner first keeps at most one placeholder on the layer.
            if(this._placeholderAdorner is not null)
            {
                adornerLayer?.Remove(_placeholderAdorner);
            }
            _placeholderAdorner = placeholderAdorner;
            adornerLayer.Add(_placeholderAdorner);
            if (!isWindowVisible)
            {
                // When hidden, the adorner is added and then taken off at once, but the field
                // still refers to it.
                adornerLayer.Remove(_placeholderAdorner);
            }
            UpdatePlaceholderVisibility();
        }
        /// <summary>
        /// The adorner shows only while the text is null or empty; typing "a" collapses it.
        /// </summary>
        private void UpdatePlaceholderVisibility()
        {
            if (_placeholderAdorner is not null)
            {
                _placeholderAdorner.Visibility = string.IsNullOrEmpty(txtPromptLibrary.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Detaches the adorner and clears the field so the next load starts from nothing.
        /// </summary>
        private void txtPromptLibrary_UnLoaded(object sender, RoutedEventArgs e)
        {
            var textbox = this.txtPromptLibrary;
            if (textbox is not null && _placeholderAdorner is not null)
            {
                AdornerLayer.GetAdornerLayer(textbox)
                    ?.Remove(_placeholderAdorner);
                _placeholderAdorner = null;
            }
        }

        /// <summary>
        /// Same replacement as the load handler, but with no visibility check and no
        /// UpdatePlaceholderVisibility call, so the new adorner keeps its own initial visibility.
        /// </summary>
        private void AddPlaceholder()
        {
            string placeholderText = "Search";
            // Add new placeholder text
            PlaceholderAdorner placeholderAdorner = new PlaceholderAdorner(txtPromptLibrary, placeholderText);
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(txtPromptLibrary);
            if (adornerLayer is null)
            {
                // Adorner layer not found
                return;
            }
            if (this._placeholderAdorner is not null)
            {
                adornerLayer?.Remove(_placeholderAdorner);
            }
            _placeholderAdorner = placeholderAdorner;
            adornerLayer.Add(_placeholderAdorner);
        }

        /// <summary>
        /// Keeps the placeholder in step with every edit.
        /// </summary>
        private void txtPromptLibrary_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePlaceholderVisibility();
        }
    }
}
