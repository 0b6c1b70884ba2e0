/*
 * An attached property lets a WPF RichTextBox forward its scroll changes to a bound ICommand.
 * Setting the property to a command hooks a ScrollChangedEvent handler on the box, while clearing
 * it removes that handler. On each scroll change, the handler reads the box's current command and
 * runs it if it can execute. Elements other than RichTextBox store the value but never get a
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Norlelio.Docify.CodeVistaNet
{
    public static class ScrollBehavior
    {
        // Define a Dependency Property for the ICommand
        public static readonly DependencyProperty ScrollCommandProperty =
            DependencyProperty.RegisterAttached(
                "ScrollCommand",
                typeof(ICommand),
                typeof(ScrollBehavior),
                new PropertyMetadata(null, OnScrollCommandChanged));

        // Getter and Setter for the ScrollCommand property
        public static ICommand GetScrollCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ScrollCommandProperty);
        }

        public static void SetScrollCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ScrollCommandProperty, value);
        }

        // Callback to attach scroll event handler
        private static void OnScrollCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RichTextBox richTextBox)
            {
                // A null or non-command value falls to the else branch and unhooks scrolling.
                if (e.NewValue is ICommand)
                {
                    // Removed first, so a command replacing another one keeps a single handler.
                    richTextBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                    richTextBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                }
                else
                {
                    richTextBox.RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
                }
            }
        }

        // Method to handle the scroll event
        private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (sender is RichTextBox richTextBox)
            {
                var command = GetScrollCommand(richTextBox);
                // CanExecute receives the bare sender, but Execute receives a Tuple of sender and
                // ScrollChangedEventArgs, so the command must accept both parameter shapes.
                if (command != null && command.CanExecute(sender))
                {
                    command.Execute(Tuple.Create(sender as DependencyObject, e));
                }
            }
        }
    }
}
