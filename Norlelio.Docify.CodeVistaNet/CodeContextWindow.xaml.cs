/*
 * A WPF panel for code context. Clicking a text block bound to a solution item that is a file
 * opens that file in the Visual Studio editor through the toolkit's document service. A button
 * raises AddPlaceHolderClick so the hosting code can react. A TreeViewHeight dependency property
 * gives the XAML a height value to bind to.
 */
using Norlelio.Docify.Domain.CodeContext.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Community.VisualStudio.Toolkit;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Interaction logic for CodeContextWindow.xaml
    /// </summary>
    public partial class CodeContextWindow : UserControl
    {
        #region properties
        public CodeContextWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised by AddPlaceHolder_Click with this control as sender and EventArgs.Empty; with no
        /// subscribers nothing happens.
        /// </summary>
        public event EventHandler AddPlaceHolderClick;

        public double TreeViewHeight
        {
            get { return (double)GetValue(TreeViewHeightProperty); }
            set { SetValue(TreeViewHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to double.NaN, so a Height bound to it is left to layout until a value is set.
        /// </summary>
        public static readonly DependencyProperty TreeViewHeightProperty =
            DependencyProperty.Register("TreeViewHeight", typeof(double), typeof(CodeContextWindow), new PropertyMetadata(double.NaN));
        #endregion

        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Folders, other data contexts and non-TextBlock senders fall through silently, and
            // the mouse event is not marked handled.
            if (sender is TextBlock textBlock && textBlock.DataContext is SolutionItemModel item && item.IsFile)
            {
                OpenFileAction(item);
            }
        }

        private void OpenFileAction(SolutionItemModel item)
        {
            // The null-conditional check makes a null item a no-op.
            if (item?.IsFile == true)
            {
                PreviewFile(item.FilePath);
            }
        }

        // Hàm để xem trước file 
        private async void PreviewFile(string filePath)
        {
            // Being async void, the open runs fire-and-forget; the returned DocumentView is not
            // used afterwards.
            DocumentView document = await VS.Documents.OpenAsync(filePath);
        }

        private void AddPlaceHolder_Click(object sender, RoutedEventArgs e)
        {
            AddPlaceHolderClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
