/*
 * Runs the inline-chat menu command. On the UI thread it takes a busy flag so that one invocation
 * runs at a time, then checks login. It reads code from the active document: the selection, or the
 * whole file when nothing is selected. It makes sure the tool window's socket client exists,
 * validates the file extension, emptiness and line count, logs a usage event, and opens an
 * InlineChatAdornment on the active WPF view with that code. The DTE, busy flag and last selection
 * are instance fields kept between invocations; the socket client is static.
 */
#pragma warning disable VSTHRD010
using Community.VisualStudio.Toolkit;
using EnvDTE;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using SocketIOClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.CodeVistaNet.Commands;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// Bound to command id PackageIds.InlineChat in the package's command set; the toolkit creates one instance, so
    /// its fields are shared across invocations.
    /// </summary>
    [Command(PackageIds.InlineChat)]
    internal sealed class InlineChatCommand : BaseCommand<InlineChatCommand>
    {
        private NLog.Logger _logger;
        private readonly ILogin _loginService;
        private readonly ILogging _loggingService;
        private DTE _dte;
        /// <summary>
        /// Last selection read by GetSelectedCode, kept between invocations.
        /// </summary>
        private TextSelection textSelection;
        /// <summary>
        /// Checked and set on the UI thread with no await in between, so two invocations cannot
        /// both pass the check.
        /// </summary>
        private bool isProcessing = false;
        private readonly InlineChatAdornmentProvider _adornmentProvider;

        /// <summary>
        /// Static, so every instance sees it, though it is re-fetched from the view model on each
        /// run.
        /// </summary>
        private static SocketIO? _socketClient { get; set; }

        /// <summary>
        /// Matched exactly against the extension with its leading dot, so a file ending in ".CS"
        /// does not match ".cs".
        /// </summary>
        private string[] supportedExtensions = { ".java", ".jsp", ".py", ".php", ".js", ".rb", ".cs", ".c", ".cpp", ".go", ".rs", ".kt", ".ts" };

        /// <summary>
        /// Services are resolved once here and reused by every invocation.
        /// </summary>
        public InlineChatCommand()
        {
            _loginService = ServiceLocator.Resolve<ILogin>();
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            _adornmentProvider = ServiceLocator.Resolve<InlineChatAdornmentProvider>();
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            // Set when this invocation takes the busy flag, so a refused invocation leaves the
            // flag of the running one alone.
            bool isOwnProcess = false;
            try
            {
                // DTE access, message boxes and the helpers' ThrowIfNotOnUIThread all need the
                // main thread.
                await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                // Cached after the first successful lookup; a null result is retried on the next
                // invocation.
                if (_dte == null)
                {
                    _dte = GetDte();
                }
                if (isProcessing)
                {
                    this.ShowMessageBox("Another process is running, please wait for it to complete.");
                    return;
                }
                isProcessing = isOwnProcess = true;
                if (await _loginService.IsLogined(true))
                {
                    // Current Code Selected
                    var selectedCode = GetSelectedCode(out var SelectedAllFile, out var SupportedFile, out var ExtensionFile,out var FilePath);

                    _socketClient = MyToolWindowViewModel.Instance.GetSocketClient();
                    if (_socketClient == null)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Please open CodeVista for the first time to use the inline chat feature.", "Confirm Message", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                        {
                            await MyToolWindow.ShowAsync();
                            // Polls every 300 ms for up to 30 seconds. Without a socket the chat
                            // still opens, and the panel starts the socket when a message is sent.
                            for (int i = 0; _socketClient == null && i < 100; i++)
                            {
                                _socketClient = MyToolWindowViewModel.Instance.GetSocketClient();
                                await Task.Delay(300);
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    // Checked after the socket step, so the user may be asked to open the tool
                    // window even for an unsupported file.
                    if (!SupportedFile)
                    {
                        this.ShowMessageBox($"The file extention {ExtensionFile} is not supported!");
                        return;
                    }
                    // Whitespace-only code counts as empty, and so does the empty string returned
                    // when there is no DTE, active document or text selection.
                    if (selectedCode.Trim().Length < 1)
                    {
                        this.ShowMessageBox("The selected code is empty!");
                        return;
                    }
                    // Counts newline characters: 2000 passes, 2001 is refused.
                    if (selectedCode.Count(c => c.Equals('\n')) > 2000)
                    {
                        this.ShowMessageBox("The selected code is too long!");
                        return;
                    }

                    // The logged option records whether the whole file ("file_code") or a
                    // selection ("selected_code") was sent.
                    if (SelectedAllFile)
                        _loggingService.LogEvent("Microsoft Visual studio 2022", "CHAT_INLINE", "CLICK_SEND_CHAT_INLINE", new Dictionary<string, object>()
                        {
                            { "docify_file_path", FilePath },
                            { "docify_inline_chat_option", "file_code" }
                        });
                    else
                        _loggingService.LogEvent("Microsoft Visual studio 2022", "CHAT_INLINE", "CLICK_SEND_CHAT_INLINE", new Dictionary<string, object>()
                        {
                            { "docify_file_path",FilePath },
                            { "docify_inline_chat_option", "selected_code" }
                        });
                    // A new adornment is built for each invocation rather than taken from the
                    // per-view singleton that InlineChatAdornmentProvider stores in the view's
                    // properties.
                    var inlineChatAdornment = new InlineChatAdornment(GetWpfTextView());
                    inlineChatAdornment?.ShowInlineChatTagger(selectedCode);

                }
                else
                {
                    // Not logged in: OK opens the tool window and Cancel returns; either way the
                    // finally block releases the busy flag.
                    if (System.Windows.Forms.MessageBox.Show("Please login first", "Confirm Message", MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                    {
                        await MyToolWindow.ShowAsync();
                    }
                    else
                    {
                        return;
                    }
                }
                if (isProcessing)
                {
                    isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and reported with the same busy message as a refused
                // invocation.
                _logger.Error(ex);
                this.ShowMessageBox("Another process is running, please wait for it to complete.");
            }
            finally
            {
                // Runs on every exit above, including the early returns after validation messages.
                if (isOwnProcess)
                {
                    isProcessing = false;
                }
            }

        }
        
        private static DTE? GetDte()
        {
            // Null when the global SDTE service is not a DTE.
            return Package.GetGlobalService(typeof(SDTE)) is not DTE dte ? null : dte;
        }

        private IWpfTextView GetWpfTextView()
        {
            // The 0 lets GetActiveView return the last active view even when a tool window has
            // focus, such as the one opened on first use.
            IVsEditorAdaptersFactoryService adapterService = ((IComponentModel)Package.GetGlobalService(typeof(SComponentModel))).GetService<IVsEditorAdaptersFactoryService>();
            ((IVsTextManager)Package.GetGlobalService(typeof(SVsTextManager))).GetActiveView(0, null, out IVsTextView view);
            return adapterService.GetWpfTextView(view);
        }
        /// <summary>
        /// Shows nothing when the DTE or its main window is unavailable; otherwise the box is
        /// parented to the IDE main window through its HWND.
        /// </summary>
        public void ShowMessageBox(string message)
        {
            ThreadHelper.ThrowIfNotOnUIThread("ShowMessageBox");

            var dte = (DTE)Package.GetGlobalService(typeof(DTE));
            if (dte is null || dte.MainWindow is null)
                return;

            System.Windows.Forms.MessageBox.Show(new WindowWrapper(dte.MainWindow.HWnd), message, "CodeVista - AI Coding Assistant", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        /// <summary>
        /// Until a later step overrides them, the out values read as a supported file, no
        /// whole-file flag, and empty extension and path. With no DTE or no active document, the
        /// caller therefore sees a supported file and empty code.
        /// </summary>
        private string GetSelectedCode(out bool SelectedAllFile, out bool SupportedFile, out string ExtensionFile, out string FilePath)
        {
            SelectedAllFile = false;
            SupportedFile = true;
            ExtensionFile = string.Empty;
            FilePath = string.Empty;
            ThreadHelper.ThrowIfNotOnUIThread("GetSelectedCode");
            if (_dte != null)
            {
                Document? document = _dte.ActiveDocument;
                if (document == null)
                    return string.Empty;
                // For example, "C:\src\app.cs" gives ".cs", and the path is reported even when the
                // extension is then rejected.
                ExtensionFile = GetFileExtension(document.FullName);
                FilePath = document.FullName;
                        
                if (                            
                    !supportedExtensions.Contains(ExtensionFile))
                {
                    SupportedFile = false;
                    return string.Empty;
                }

                // Null when the document's selection is not a TextSelection; the method then
                // returns empty text with SupportedFile still true.
                textSelection = document.Selection as TextSelection;
                if (textSelection != null)
                {
                    // Check if there is selected text
                    if (textSelection.Text.Length > 0)
                    {
                        SelectedAllFile = false;
                        // There is selected text, return it
                        return textSelection.Text;
                    }
                    else
                    {
                        // With no selection, the whole file is read between edit points at the
                        // document's start and end.
                        TextDocument textDocument = document.Object("TextDocument") as TextDocument;
                        if (textDocument != null)
                        {
                            EditPoint editPoint = textDocument.StartPoint.CreateEditPoint();

                            // Create an EditPoint at the end of the document
                            EditPoint endPoint = textDocument.EndPoint.CreateEditPoint();
                            SelectedAllFile = true;
                            return editPoint.GetText(endPoint);
                        }
                    }
                }
            }
            
            return string.Empty;
        }
        /// <summary>
        /// Returns the text from the last dot, or empty when there is no dot or the dot falls in a
        /// folder name. "C:\src\app.cs" gives ".cs", while "C:\a.b\file" gives empty, because the
        /// dot at index 4 comes before the backslash at index 6.
        /// </summary>
        private static string GetFileExtension(string filePath)
        {
            int dotIndex = filePath.LastIndexOf('.');
            if (dotIndex == -1 || dotIndex < filePath.LastIndexOf('\\'))
            {
                return string.Empty;
            }
            return filePath.Substring(dotIndex);
        }

    }
}
