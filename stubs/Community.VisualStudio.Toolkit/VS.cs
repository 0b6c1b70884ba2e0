// Stand-in for the NuGet package Community.VisualStudio.Toolkit (not served by the package
// registry here), with only the members this extension calls. Written over the real VS SDK.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Community.VisualStudio.Toolkit
{
    /// <summary>An editor view of a document: its WPF text view, buffer and file.</summary>
    public class DocumentView
    {
        internal DocumentView(IWpfTextView textView)
        {
            TextView = textView;
            TextBuffer = textView.TextBuffer;
            ITextBuffer documentBuffer = textView.TextDataModel?.DocumentBuffer ?? textView.TextBuffer;
            if (documentBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document)
                || TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out document))
            {
                FilePath = document.FilePath;
            }
        }

        public IWpfTextView TextView { get; }

        public ITextBuffer TextBuffer { get; }

        /// <summary>The file shown, or null when the buffer has no ITextDocument.</summary>
        public string FilePath { get; }
    }

    public static class VS
    {
        public static class Documents
        {
            /// <summary>
            /// The most recently active editor view (it need not have focus, so a tool window
            /// button can reach the editor), or null when there is none.
            /// </summary>
            public static async Task<DocumentView> GetActiveDocumentViewAsync()
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                var textManager = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsTextManager)) as IVsTextManager;
                if (textManager == null)
                    return null;
                if (ErrorHandler.Failed(textManager.GetActiveView(0, null, out IVsTextView view)) || view == null)
                    return null;
                return await ToDocumentViewAsync(view);
            }

            /// <summary>
            /// Opens <paramref name="file"/> in its default editor and returns the view of its
            /// window; null when the file does not exist or has no text view.
            /// </summary>
            public static async Task<DocumentView> OpenAsync(string file)
            {
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    return null;
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                VsShellUtilities.OpenDocument(ServiceProvider.GlobalProvider, file, VSConstants.LOGVIEWID.Primary_guid,
                    out IVsUIHierarchy _, out uint _, out IVsWindowFrame frame);
                if (frame == null)
                    return null;
                frame.Show();
                IVsTextView view = VsShellUtilities.GetTextView(frame);
                return view == null ? null : await ToDocumentViewAsync(view);
            }

            private static async Task<DocumentView> ToDocumentViewAsync(IVsTextView view)
            {
                var componentModel = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SComponentModel)) as IComponentModel;
                IVsEditorAdaptersFactoryService adapters = componentModel?.GetService<IVsEditorAdaptersFactoryService>();
                IWpfTextView wpfView = adapters?.GetWpfTextView(view);
                return wpfView == null ? null : new DocumentView(wpfView);
            }
        }

        public static class Services
        {
            /// <summary>The shell's settings manager (SVsSettingsManager).</summary>
            public static async Task<IVsSettingsManager> GetSettingsManagerAsync()
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                return await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsSettingsManager)) as IVsSettingsManager;
            }
        }
    }
}
