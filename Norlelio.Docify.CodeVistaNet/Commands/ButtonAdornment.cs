/*
 * Puts an Apply/Discard button pair in the top-right corner of an editor view, so the user can
 * accept or reject generated code shown in a diff window. A MEF-exported listener creates one
 * ButtonAdornment for each document text view and stores it in the view's property bag. The
 * comment command later fetches that same instance, calls SetFrame with the diff frame, DTE and
 * selection, and then calls ShowButtons. While the visible flag is set, the panel is redrawn on
 * every layout or viewport change. Apply copies the diff's right side over the selection, logs,
 * closes the diff and formats; Discard only closes the diff.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Text.Differencing;
using System.Collections.Generic;
using EnvDTE;

namespace Norlelio.Docify.CodeVistaNet.Commands
{
    /// <summary>
    /// The editor calls TextViewCreated for each text view whose content type is "text" or derives
    /// from it and whose roles include Document.
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole(PredefinedTextViewRoles.Document)]
    public class ButtonAdornmentProvider : IWpfTextViewCreationListener
    {
        /// <summary>
        /// The attributes carry the layer definition, named "ButtonAdornment" and ordered after the
        /// Caret layer and before the Text layer. The field's own value is not read in this code.
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name("ButtonAdornment")]
        [Order(After = "Caret", Before = "Text")]
        public AdornmentLayerDefinition editorAdornmentLayer = null;

        public void TextViewCreated(IWpfTextView textView)
        {
            // The property is keyed by the ButtonAdornment type, so each view gets at most one
            // instance. CommentCodeCommand makes the same call on the active view to get that
            // instance back instead of building a second one.
            textView.Properties.GetOrCreateSingletonProperty(() => new ButtonAdornment(textView));
        }
    }

    public class ButtonAdornment
    {
        private readonly IAdornmentLayer _adornmentLayer;
        private readonly IWpfTextView _view;
        private readonly Button _applyButton;
        private readonly Button _discardButton;
        private readonly StackPanel _buttonPanel;
        /// <summary>
        /// Read by UpdateButtonVisibility on every redraw; only ShowButtons and HideButtons change
        /// it.
        /// </summary>
        private bool _isButtonVisible;
        /// <summary>
        /// Null until SetFrame runs; both click handlers close this frame, so SetFrame must come
        /// before a click.
        /// </summary>
        private IVsWindowFrame _frame;
        private TextSelection _textSelection;
        private DTE _dte;

        public ButtonAdornment(IWpfTextView view)
        {
            _view = view;
            // The name has to match the one on the layer definition exported by the provider.
            _adornmentLayer = view.GetAdornmentLayer("ButtonAdornment");

            _applyButton = new Button
            {
                Content = "Apply",
                Padding = new Thickness(5),
                Margin = new Thickness(0, 0, 5, 0),
                Background = new SolidColorBrush(Colors.Green),
                Foreground = new SolidColorBrush(Colors.White),
                FontWeight = FontWeights.Bold,
                Cursor = Cursors.Hand,
            };
            // A mouse-down that reaches this handler is marked handled, so it does not bubble on
            // to the editor view beneath the panel.
            _applyButton.MouseDown += Button_MouseDown;

            _discardButton = new Button
            {
                Content = "Discard",
                Padding = new Thickness(5),
                Cursor = Cursors.Hand,
                FontWeight = FontWeights.Bold,
            };

            _discardButton.MouseDown += Button_MouseDown;

            _applyButton.Click += OnApplyButtonClick;
            _discardButton.Click += OnDiscardButtonClick;

            // One panel is built here and reused for every redraw; UpdateButtonVisibility only
            // moves it and re-adds it.
            _buttonPanel = new StackPanel { Orientation = Orientation.Horizontal };
            _buttonPanel.Children.Add(_applyButton);
            _buttonPanel.Children.Add(_discardButton);

            // Any layout change, such as a scroll or an edit, and any viewport resize reruns
            // UpdateButtonVisibility, so the panel keeps its place at the viewport's corner.
            _view.LayoutChanged += OnLayoutChanged;
            _view.ViewportHeightChanged += OnViewportChanged;
            _view.ViewportWidthChanged += OnViewportChanged;
        }
        /// <summary>
        /// Supplies the diff frame to close, the DTE for logging and formatting, and the selection
        /// that Apply overwrites.
        /// </summary>
        public void SetFrame(IVsWindowFrame frame, EnvDTE.DTE dte, TextSelection textSelection)
        {
            _frame = frame;
            _textSelection = textSelection;
            _dte = dte;
        }
        public void ShowFrame()
        {
            _frame.Show();
        }
        /// <summary>
        /// ShowButtons and HideButtons change the flag and redraw at once, rather than waiting for
        /// the next layout event.
        /// </summary>
        public void ShowButtons()
        {
            _isButtonVisible = true;
            UpdateButtonVisibility();
        }
        public void HideButtons()
        {
            _isButtonVisible = false;
            UpdateButtonVisibility();
        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The layer is cleared on every call. A hidden state is therefore just "remove and don't
        /// re-add", and repeated redraws never stack copies of the panel.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            _adornmentLayer.RemoveAllAdornments();

            if (_isButtonVisible)
            {
                // Measuring with unbounded space gives the panel's natural size. After Arrange,
                // ActualWidth holds that width and is used for the left offset.
                _buttonPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                _buttonPanel.Arrange(new Rect(0, 0, _buttonPanel.DesiredSize.Width, _buttonPanel.DesiredSize.Height));

                double viewportRight = _view.ViewportRight;
                double viewportTop = _view.ViewportTop;

                // The panel sits 10 pixels in from the right and top edges. For example, with
                // ViewportRight 800 and a panel 150 wide, Left is 800 − 150 − 10 = 640.
                Canvas.SetLeft(_buttonPanel, viewportRight - _buttonPanel.ActualWidth - 10);
                Canvas.SetTop(_buttonPanel, viewportTop + 10);

                // No tag and no removal callback are given; the panel itself is the adornment.
                _adornmentLayer.AddAdornment(AdornmentPositioningBehavior.ViewportRelative, null, null, _buttonPanel, null);
            }
        }

        private void OnLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            UpdateButtonVisibility();
        }

        private void OnViewportChanged(object sender, EventArgs e)
        {
            UpdateButtonVisibility();
        }

        /// <summary>
        /// Writes the generated code into the editor, counts the added lines for the log, closes
        /// the diff and reformats. Any exception is logged rather than shown to the user.
        /// </summary>
        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(OnApplyButtonClick));
            try
            { 
                // The buttons are hidden first so they are gone even if a later step throws; the
                // catch block below logs the error.
                HideButtons();
                IDifferenceViewer diffViewer = GetDiffViewer(_frame);
                // The right pane holds the generated code. Trailing CR/LF characters are stripped;
                // CreateTempFile wrote the text with WriteLine, which appends a newline.
                string text = diffViewer.RightView.VisualSnapshot.GetText().TrimEnd('\r', '\n');
                // The selection's current text is replaced by the generated code. The selection is
                // the one GetSelectedCode captured, which is the whole file when nothing was
                // selected.
                _textSelection.ReplaceText(_textSelection.Text, text, 0);
                // Only non-empty lines of the diff's added spans are counted. For example, an
                // added span "a\r\n\r\nb\r\n" splits into "a" and "b", which adds 2.
                var addedSpans = diffViewer.DifferenceBuffer.CurrentSnapshotDifference.DifferenceSpans.AddedLineSpans;
                int acceptedLineCount = 0;
                foreach (var addedSpan in addedSpans)
                {
                    string addedText = addedSpan.GetSpan(addedSpan.TextBuffer.CurrentSnapshot).GetText();
                    var lines = addedText.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    acceptedLineCount += lines.Length;
                }
                Norlelio.Docify.Domain.Logging.UseCase.ILogging loggingService = ServiceLocator.Resolve<Norlelio.Docify.Domain.Logging.UseCase.ILogging>();
                // The frame closes without saving; the diff service was told both files are
                // temporary.
                _frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
                var logData = new Dictionary<string, object>
                {
                    { "docify_file_path", _dte.ActiveDocument.FullName },
                    { "docify_num_loc_accepted", acceptedLineCount }
                };
                loggingService.LogEvent("Microsoft Visual studio 2022", "DOCIFY_AUTODOC", "CLICK_ACCEPTED_DOCIFY_AUTODOC", logData);
                // Runs Visual Studio's Format Selection command on the active document.
                _dte.ExecuteCommand("Edit.FormatSelection", "");
            }
            catch (Exception ex)
            {
                ServiceLocator.Resolve<Norlelio.Docify.Domain.Logging.UseCase.ILogging>().LogError(new Norlelio.Docify.Domain.Logging.Model.ErrorModel(Norlelio.Docify.Domain.Logging.Model.ErrorType.Other, ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Hides the buttons and closes the diff without touching the editor text.
        /// </summary>
        private void OnDiscardButtonClick(object sender, RoutedEventArgs e)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(OnDiscardButtonClick));
            HideButtons();
            _frame.CloseFrame((uint)__FRAMECLOSE.FRAMECLOSE_NoSave);
        }


        /// <summary>
        /// Returns null if the frame's DocView property cannot be read or is not a difference code
        /// window; otherwise it returns that window's viewer.
        /// </summary>
        private IDifferenceViewer GetDiffViewer(IVsWindowFrame frame)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetDiffViewer));

            object codeWindowObj;
            int hr = frame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out codeWindowObj);

            if (!ErrorHandler.Succeeded(hr))
            {
                return null;
            }

            return (codeWindowObj as IVsDifferenceCodeWindow)?.DifferenceViewer;
        }
    }
}
