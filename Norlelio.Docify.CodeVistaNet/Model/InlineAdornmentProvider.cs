/*
 * Hooks into every document text view of "text" content. It chains a TabCustomCommandFilter into
 * the view's command handling and subscribes to the view's buffer changes. On a buffer change it
 * compares the live clipboard with the value the logging service returns from GetClipboard, and on
 * a match it passes the active document path and that text to GitLogging. It also declares the
 * "InlineAdornment" layer, drawn beneath the text layer.
 */
#pragma warning disable VSTHRD010
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Shell;
using Norlelio.Docify.Domain.Logging.UseCase;
using EnvDTE;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole("DOCUMENT")]
    internal class InlineAdornmentProvider : IVsTextViewCreationListener
    {
        private ILogging _loggingService;
        /// <summary>
        /// Overwritten each time a view is created, so it holds the most recent view, while the
        /// Changed handlers of earlier views stay subscribed.
        /// </summary>
        private IWpfTextView wpfTextView = null;
        private DTE _dte;
        /// <summary>
        /// Defines the editor adornment layer for the "InlineAdornment" adornment.
        /// This layer is ordered before the text layer in the Z-order
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name("InlineAdornment")]
        [Order(Before = PredefinedAdornmentLayers.Text)]
        public AdornmentLayerDefinition editorAdornmentLayer = null;

        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService = null;

        [Import]
        internal IEditorOptionsFactoryService EditorOptionsFactoryService { get; set; }
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            // Views with no WPF view behind them get neither the command filter nor the change
            // handler.
            wpfTextView = AdapterService.GetWpfTextView(textViewAdapter);

            if (wpfTextView == null)
                return;

            var commandFilter = new TabCustomCommandFilter(wpfTextView);

            // AddCommandFilter returns the previous head of the view's command chain, and the
            // filter is given it at once as its next target.
            textViewAdapter.AddCommandFilter(commandFilter, out var next);
            commandFilter.SetNextCommandTarget(next);
            wpfTextView.TextBuffer.Changed += TextBuffer_Changed;
            _loggingService = ServiceLocator.Resolve<ILogging>();
            // Null when the global service is not a DTE, in which case the change handler skips
            // GitLogging.
            _dte = Package.GetGlobalService(typeof(SDTE)) is not DTE dte ? null : dte;
        }

        private async void TextBuffer_Changed(object sender, TextContentChangedEventArgs e)
        {
            // Reading the clipboard through System.Windows.Clipboard needs the UI thread, hence
            // the switch before any clipboard access.
            await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            foreach (var change in e.Changes)
            {
                // Only an event with exactly one non-empty change qualifies. A paste over a
                // selection passes as one change with new text, while a pure deletion has empty
                // NewText and is skipped. Because of the count check, the body runs at most once
                // per event.
                if (!string.IsNullOrEmpty(change.NewText) && e.Changes.Count == 1)
                {
                    if (System.Windows.Clipboard.ContainsText())
                    {
                        var clipboardContent = System.Windows.Clipboard.GetText();
                        var loggedClipboardText = await _loggingService.GetClipboard();
                        if (clipboardContent == loggedClipboardText)
                        {
                            if (_dte is not null)
                                await _loggingService.GitLogging(_dte.ActiveDocument.FullName, clipboardContent);
                        }
                    }
                }
            }
        }
    }
}
