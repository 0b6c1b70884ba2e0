using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// Adorner for displaying placeholder text inside the RichTextBox.
    /// </summary>
    public class PlaceholderAdorner : Adorner
    {
        private readonly TextBlock _placeholderTextBlock;
        private readonly AdornerLayer _adornerLayer;

        public PlaceholderAdorner(UIElement adornedElement, string placeholderText)
            : base(adornedElement)
        {
            // Create the placeholder text block.
            _placeholderTextBlock = new TextBlock
            {
                Text = placeholderText,
                Foreground = Brushes.Gray,
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = false,
                // This margin should match the RichTextBox's inner padding/caret position.
                Margin = new Thickness(11, 10, 0, 0),
                // Ensure long text wraps within the available width.
                TextWrapping = System.Windows.TextWrapping.Wrap
            };

            // May be null if the element has no adorner layer yet, in which case Remove does
            // nothing.
            _adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            this.AddVisualChild(_placeholderTextBlock);
        }

        /// <summary>
        /// There is only one child, so any index returns the text block.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _placeholderTextBlock;
        }

        protected override int VisualChildrenCount => 1;

        protected override Size MeasureOverride(Size constraint)
        {
            // Measure the placeholder block using the full constraint.
            _placeholderTextBlock.Measure(constraint);
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Compute the available width by subtracting the left and right margins.
            double availableWidth = finalSize.Width - _placeholderTextBlock.Margin.Left - _placeholderTextBlock.Margin.Right;
            // Ensure a non-negative width.
            _placeholderTextBlock.Width = Math.Max(0, availableWidth);
            // Arrange the placeholder block at (0,0) with the allocated size.
            _placeholderTextBlock.Arrange(new Rect(new Point(0, 0), finalSize));
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Removes the adorner from the adorner layer.
        /// </summary>
        public void Remove()
        {
            _adornerLayer?.Remove(this);
        }
    }
}
