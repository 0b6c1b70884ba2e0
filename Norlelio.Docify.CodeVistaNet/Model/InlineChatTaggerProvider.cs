using Norlelio.Docify.CodeVistaNet.Model.InlineChat;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// A provider for InlineChatTagger instances that manages their lifecycle.
    /// </summary>
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("text")]
    [TagType(typeof(IntraTextAdornmentTag))]
    public class InlineChatTaggerProvider : IViewTaggerProvider
    {
        /// <summary>
        /// Set by MEF composition; the null start value is replaced at import.
        /// </summary>
        [Import]
        internal Microsoft.VisualStudio.Editor.IVsEditorAdaptersFactoryService AdapterService = null;

        /// <summary>
        /// Creates a InlineChatTagger for the specified text view, ensuring one instance per view.
        /// </summary>
        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            if (textView == null || buffer == null)
                return null;

            IWpfTextView wpfTextView = textView as IWpfTextView;
            if (wpfTextView == null)
                return null;

            // One InlineChatTagger per view, shared by every buffer that asks for a tagger on that
            // view.
            InlineChatTagger tagger = wpfTextView.Properties.GetOrCreateSingletonProperty(() =>
            {
                return new InlineChatTagger(wpfTextView);
            });

            // Create and add the tab key command filter.
            IVsTextView vsTextView = this.AdapterService.GetViewAdapter(textView);
            // Each call adds a new command filter to the view, even when the tagger is reused.
            if (vsTextView != null)
            {
                //Adds the command filter to the view.
                CustomCommandTagger customCommandTagger = new CustomCommandTagger(tagger);
                // The previous target comes back from AddCommandFilter, so the filter forwards
                // commands it does not handle down the chain.
                vsTextView.AddCommandFilter(customCommandTagger, out IOleCommandTarget next);

                //Subclasses the original command processing target.
                customCommandTagger.SetNextCommandTarget(next);
            }

            // Returns null when T is not a tag type the tagger supports.
            return tagger as ITagger<T>;
        }
    }
}
