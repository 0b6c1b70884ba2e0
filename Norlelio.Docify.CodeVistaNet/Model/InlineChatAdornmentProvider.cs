#pragma warning disable CS0067
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// Runs for every document text view whose content type derives from "text"; each view gets its
    /// own adornment created lazily on first view creation.
    /// </summary>
    [Export(typeof(IWpfTextViewCreationListener))]
    [ContentType("text")]
    [TextViewRole("DOCUMENT")]
    public class InlineChatAdornmentProvider : IWpfTextViewCreationListener
    {
        /// <summary>
        /// Defines the editor adornment layer for the "InlineChatAdornment" adornment.
        /// This layer is ordered after the caret layer and before the text layer in the Z-order
        /// </summary>
        [Export(typeof(AdornmentLayerDefinition))]
        [Name("InlineChatAdornment")]
        [Order(After = PredefinedAdornmentLayers.Caret, Before = PredefinedAdornmentLayers.Text)]
        public AdornmentLayerDefinition editorAdornmentLayer = null;

        /// <summary>
        /// Filled in by MEF when the export is composed; stays null if this class is constructed
        /// directly instead of through the catalog.
        /// </summary>
        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService = null;

        [Import]
        internal IEditorOptionsFactoryService EditorOptionsFactoryService { get; set; }

        public void TextViewCreated(IWpfTextView textView)
        {
            // GetOrCreateSingletonProperty keys on the adornment type, so a view that raises
            // creation twice still holds one InlineChatAdornment.
            textView.Properties.GetOrCreateSingletonProperty(() => new InlineChatAdornment(textView));
        }
    }
}
