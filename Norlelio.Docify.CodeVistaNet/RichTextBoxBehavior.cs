using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Attached behaviour of the chat RichTextBox: Document binds a FlowDocument to it
    /// (RichTextBox.Document is not a dependency property), and the box scrolls to the end as the
    /// text grows, unless DisableScrollToEnd(true) was called (while history is loaded above).
    /// </summary>
    public static class RichTextBoxBehavior
    {
        private static bool _isScrollToEndDisabled;

        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.RegisterAttached("Document", typeof(FlowDocument), typeof(RichTextBoxBehavior),
                new PropertyMetadata(null, OnDocumentChanged));

        public static FlowDocument GetDocument(DependencyObject obj)
        {
            return (FlowDocument)obj.GetValue(DocumentProperty);
        }

        public static void SetDocument(DependencyObject obj, FlowDocument value)
        {
            obj.SetValue(DocumentProperty, value);
        }

        public static void DisableScrollToEnd(bool isDisabled)
        {
            _isScrollToEndDisabled = isDisabled;
        }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RichTextBox richTextBox)
            {
                richTextBox.TextChanged -= RichTextBox_TextChanged;
                richTextBox.Document = (FlowDocument)e.NewValue ?? new FlowDocument();
                richTextBox.TextChanged += RichTextBox_TextChanged;
            }
        }

        private static void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_isScrollToEndDisabled)
            {
                ((RichTextBox)sender).ScrollToEnd();
            }
        }
    }
}
