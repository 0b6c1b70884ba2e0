/*
 * Runs the generate-comment command. It takes the selected code, or the whole file when nothing is
 * selected, in a supported source file and sends it to the comment service. The result appears in
 * a diff window, with Apply/Discard buttons on the editor view. ExecuteAsync checks login, the
 * extension, emptiness and a 2000-newline limit, starts a background progress loop, logs request
 * and response events, opens the diff from two temp files, and hands the frame, DTE and selection
 * to the view's ButtonAdornment. The isProcessing flag is shared with the progress loop, which
 * stops once the flag is cleared. GetSelectedCode must run before the adornment is set up, since
 * it fills the textSelection field.
 */
using Community.VisualStudio.Toolkit;
using EnvDTE;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Differencing;
using Microsoft.VisualStudio.TextManager.Interop;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ILogging = Norlelio.Docify.Domain.Logging.UseCase.ILogging;
using ICommentCodeUseCase = Norlelio.Docify.Domain.CommentCode.UseCase.ICommentCodeUseCase;
using ILogin = Norlelio.Docify.Domain.Users.UserCase.ILogin;
using MessageBox = System.Windows.Forms.MessageBox;
using Task = System.Threading.Tasks.Task;
using TextDocument = EnvDTE.TextDocument;
using EditPoint = EnvDTE.EditPoint;
using DomainException = Norlelio.Docify.Domain.Exceptions.DomainException;
using CommentCodeModel = Norlelio.Docify.Domain.CommentCode.Model.CommentCodeModel;

namespace Norlelio.Docify.CodeVistaNet.Commands
{
    /// <summary>
    /// The attribute binds this class to command ID PackageIds.GenerateComment; the toolkit runs
    /// ExecuteAsync when that command is invoked.
    /// </summary>
    [Command(PackageIds.GenerateComment)]
    internal sealed class CommentCodeCommand : BaseCommand<CommentCodeCommand>
    {
        private DTE _dte;
        private NLog.Logger _logger;
        /// <summary>
        /// Filled by GetSelectedCode and passed to the ButtonAdornment, whose Apply handler
        /// replaces this selection's text.
        /// </summary>
        private TextSelection textSelection;
        private readonly ILogging _loggingService;
        private readonly ILogin _loginService;
        private readonly ICommentCodeUseCase _commentService;
        /// <summary>
        /// Also read by the background loop in ShowStatusBarMessage, which stops once the flag
        /// turns false.
        /// </summary>
        private bool isProcessing;

        /// <summary>
        /// Extensions are compared with Contains' default equality, which is case-sensitive and
        /// includes the dot; ".CS" would not match ".cs".
        /// </summary>
        private string[] supportedExtensions = new[] { ".java", ".jsp", ".py", ".php", ".js", ".rb", ".cs", ".c", ".cpp", ".go", ".rs", ".kt", ".ts" };

        public CommentCodeCommand()
        {
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _loginService = ServiceLocator.Resolve<ILogin>();
            _commentService = ServiceLocator.Resolve<ICommentCodeUseCase>();
            _logger = NLog.LogManager.GetCurrentClassLogger();
        }

        protected override async Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            // DTE, the editor services and message boxes are used on the UI thread, so the handler
            // switches to it before anything else.
            await Microsoft.VisualStudio.Shell.ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

            // The flag is set before the login check is awaited, so a second run started meanwhile
            // is turned away here, before the finally block that belongs to the running one.
            if (isProcessing)
            {
                ShowMessageBox($"Another process is running please wait for it to complete");
                return;
            }
            isProcessing = true;
            try
            {
                // The DTE is looked up once and kept for later runs.
                if (_dte == null)
                {
                    _dte = GetDte();
                }

                if (await _loginService.IsLogined(true))
                {
                    var selectedCode = GetSelectedCode(out bool SelectedAllFile, out bool SupportedFile, out string ExtensionFile, out string FilePath);
                    if (!SupportedFile)
                    {
                        ShowMessageBox($"The file extention {ExtensionFile} is not supported!");
                        return;
                    }
                    // Text made only of whitespace counts as empty. So does the empty string
                    // GetSelectedCode returns when there is no DTE or no active document.
                    if (selectedCode.Trim().Length < 1)
                    {
                        ShowMessageBox($"The selected code is empty!");
                        return;
                    }
                    // The count is of '\n' characters, not of lines. For example, "a\nb\nc" gives
                    // 2, and the limit rejects any text with more than 2000.
                    int NumLine = selectedCode.Count(c => c.Equals('\n'));
                    if (NumLine > 2000)
                    {
                        ShowMessageBox($"The selected code is too long!");
                        return;
                    }
                    // This also sets isProcessing and starts the progress loop.
                    ShowStatusBarMessage(_dte, NumLine);
                    // The two request events differ only in docify_comment_option: "file_code" for
                    // a whole-file selection, "selected_code" otherwise.
                    if (SelectedAllFile)
                    {
                        var logData = new Dictionary<string, object>
                        {
                            { "docify_file_path", FilePath },
                            { "docify_comment_option", "file_code" }
                        };
                        _loggingService.LogEvent("Microsoft Visual studio 2022", "DOCIFY_AUTODOC", "REQUEST_GENERATE_DOCIFY_AUTODOC", logData);
                    }
                    else
                    {
                        var logData = new Dictionary<string, object>
                        {
                            { "docify_file_path", FilePath },
                            { "docify_comment_option", "selected_code" }
                        };
                        _loggingService.LogEvent("Microsoft Visual studio 2022", "DOCIFY_AUTODOC", "REQUEST_GENERATE_DOCIFY_AUTODOC", logData);
                    }
                    CommentCodeModel resultCode = await _commentService.GetCommentCode(selectedCode, GetPathFileOfSelectionCode());
                    // Splitting with StringSplitOptions.None keeps empty entries, so a trailing
                    // newline counts as a line. For example, 10 current lines and 14 generated
                    // lines give num_loc 4.
                    int CurrentCodeLineCount = resultCode.CurrentCode.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None).Length;
                    int NewCodeLineCount = resultCode.GeneratedCode.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None).Length;
                    var logDataResponse = new Dictionary<string, object>
                    {
                        { "num_loc", NewCodeLineCount - CurrentCodeLineCount }
                    };
                    _loggingService.LogEvent("Microsoft Visual studio 2022", "DOCIFY_AUTODOC", "RESPONSE_GENERATE_DOCIFY_AUTODOC", logDataResponse);

                    // The editor's view, taken before the diff window opens and becomes the active
                    // view.
                    var wpfTextView = GetWpfTextView();
                    // The left, "Current" side gets the original code and the right, "New" side
                    // gets the generated code. Apply later reads the right side.
                    IVsWindowFrame frame = ShowDiffWindow(selectedCode, resultCode.GeneratedCode);
                    frame.Show();
                    // Clearing the flag stops the background progress loop, which then posts
                    // "Process completed!".
                    isProcessing = false;
                    _dte.StatusBar.Clear();
                    // The editor view's own adornment, the one the view-creation listener made.
                    ButtonAdornment buttonAdornment = wpfTextView.Properties.GetOrCreateSingletonProperty(() => new ButtonAdornment(wpfTextView));
                    buttonAdornment.SetFrame(frame, _dte, textSelection);
                    buttonAdornment.ShowButtons();
                    ClearStatusBarFromAnotherThread(_dte);
                    _dte.StatusBar.Clear();
                }
                else
                {
                    ShowMessageBox("Please login first");
                }
                // Reached after the login-failure message or a finished run; it makes sure the
                // flag is cleared before the finally block.
                if (isProcessing)
                {
                    isProcessing = false;
                }
            }
            catch (Exception ex)
            {
                // For a DomainException, the error code is logged to both sinks and picks what the
                // user sees.
                if (ex is DomainException domainException)
                {
                    var eLog = new Domain.Logging.Model.ErrorModel(Domain.Logging.Model.ErrorType.Handler, domainException?.ErrorCode, ex.Message);
                    _loggingService.LogError(eLog);
                    _loggingService.SplunkLogError(eLog);
                    switch (domainException.ErrorCode)
                    {
                        // An empty error code ends the command without showing a message.
                        case "":
                            return;
                        // For this code, the exception's own message is shown; every other code
                        // gets the general retry message.
                        case "ER_12001":
                            ShowMessageBox(domainException.Message);
                            return;
                        default:
                            ShowMessageBox("Have an error please try again later");
                            return;
                    }
                }
                else
                {
                    // Exceptions other than DomainException are logged, and the user sees the
                    // general error message.
                    var eLog = new Domain.Logging.Model.ErrorModel(Domain.Logging.Model.ErrorType.Other, ex.Message, ex.StackTrace);
                    _loggingService.LogError(eLog);
                    _loggingService.SplunkLogError(eLog);
                    ShowMessageBox("Have an error please try again later");
                }
            }
            finally
            {
                // Runs on every exit, including the early returns after validation messages and
                // after the catch blocks, so the status bar is always reset.
                ClearStatusBarFromAnotherThread(_dte);
                _dte.StatusBar.Clear();
                if (isProcessing)
                {
                    isProcessing = false;
                }
            }
        }
        // Run StatusBarMessage on another thread
        public void ShowStatusBarMessage(DTE dte, int NumberLineOfCode)
        {
            // The progress loop below runs while the flag stays set.
            isProcessing = true;
            // Sets the number of 50 ms progress ticks from the newline count. Counts below 60
            // become 100, counts 71–999 become 150, and counts above 1000 become half of
            // themselves. Counts 60–70 and exactly 1000 stay as they are. For example, 30 → 100,
            // 500 → 150, 1500 → 750.
            int processingTimes = NumberLineOfCode;
            if (processingTimes > 70 && processingTimes < 1000)
            {
                processingTimes = 150;
            }
            if (processingTimes < 60)
            {
                processingTimes = 100;
            }
            if (NumberLineOfCode > 1000)
            {
                processingTimes = NumberLineOfCode / 2;
            }
            // The loop runs off the UI thread and posts each progress update back to it. Its
            // sleeps never block the UI.
            Task.Run(() =>
            {
                for (int i = 0; i <= processingTimes; i++)
                {
                    // Copying the counter gives each queued delegate its own value, rather than
                    // whatever i holds when the delegate runs.
                    int progress = i;
                    ThreadHelper.Generic.BeginInvoke(delegate ()
                    {
                        dte.StatusBar.Progress(true, "Processing your request...", progress, processingTimes);
                    });
                    System.Threading.Thread.Sleep(50);
                    // The flag is checked after each sleep, so the loop ends at most one tick
                    // after isProcessing is cleared.
                    if (!isProcessing)
                    {
                        break;
                    }
                }
                // The completion message and the delayed clear are posted only when the loop ended
                // because the flag was cleared, not when it ran out of ticks.
                if (!isProcessing)
                {
                    ThreadHelper.Generic.BeginInvoke(delegate ()
                    {
                        dte.StatusBar.Progress(false, "", 0, 0);
                        dte.StatusBar.Text = "Process completed!";
                    });
                    ThreadHelper.Generic.BeginInvoke(async () =>
                    {
                        await Task.Delay(2000);
                        dte.StatusBar.Clear();
                    });
                }
            });
        }
        /// <summary>
        /// Posts a progress-bar reset with "Process completed!" to the UI thread, then queues a
        /// clear of the status bar two seconds later.
        /// </summary>
        public void ClearStatusBarFromAnotherThread(DTE dte)
        {
            ThreadHelper.Generic.BeginInvoke(delegate ()
            {
                dte.StatusBar.Progress(false, "", 0, 0);
                dte.StatusBar.Text = "Process completed!";
            });
            Task.Run(() =>
            {
                ThreadHelper.Generic.BeginInvoke(async () =>
                {
                    await Task.Delay(2000);
                    dte.StatusBar.Clear();
                });
            });
        }

        /// <summary>
        /// Lấy ra the document path
        /// </summary>
        private string GetPathFileOfSelectionCode()
        {
            // Null when there is no DTE or no active document; the comment service receives that
            // value as the file path.
            return _dte?.ActiveDocument?.FullName;
        }

        /// <summary>
        /// Lấy đối tượng Dte(Development Tools Extensibility) từ package
        /// </summary>
        private static EnvDTE.DTE GetDte()
        {
            // Returns the shell's DTE, or null when the service is missing or is not a DTE.
            var result = Package.GetGlobalService(typeof(SDTE)) as EnvDTE.DTE;
            if (result is not null)
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Get the TextSelection object and maybe the TextSelection of file
        /// </summary>
        private TextSelection GetTextSelection()
        {
            // The active document's selection as a TextSelection, or null if there is no DTE, no
            // active document, or the cast fails.
            return _dte?.ActiveDocument?.Selection as EnvDTE.TextSelection;
        }

        /// <summary>
        /// Get text of TextSelection object
        /// </summary>
        /// <param name="SelectedAllFile">See if it is SelectedAllFile</param>
        /// <param name="SupportedFile">check whether the file is supported</param>
        /// <param name="ExtensionFile">extension of file</param>
        /// <param name="FilePath">path of file</param>

        private string GetSelectedCode(out bool SelectedAllFile, out bool SupportedFile, out string ExtensionFile, out string FilePath)
        {
            // Defaults are set first so the out values are defined on every return. SupportedFile
            // starts true, so a missing DTE or document is reported as empty code, not as an
            // unsupported file.
            SelectedAllFile = false;
            SupportedFile = true;
            ExtensionFile = string.Empty;
            FilePath = string.Empty;
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetSelectedCode));
            if (_dte is not null)
            {
                var activeDocument = this._dte.ActiveDocument;
                if (activeDocument is null)
                {
                    return string.Empty;
                }
                ExtensionFile = GetFileExtension(activeDocument.FullName);
                FilePath = activeDocument.FullName;
                // An unsupported extension returns before textSelection is touched, with
                // SupportedFile false and the extension and path filled in for the message.
                if (!supportedExtensions.Contains(ExtensionFile))
                {
                    SupportedFile = false;
                    return string.Empty;
                }
                textSelection = activeDocument!.Selection as TextSelection;
                if (textSelection is not null)
                {
                    // A non-empty selection is used as it stands.
                    if (textSelection.Text.Length > 0)
                    {
                        SelectedAllFile = false;
                        return textSelection.Text;
                    }
                    else
                    {
                        // With nothing selected, the selection is moved to the document start and
                        // extended to its end. The whole file becomes the selection, and Apply
                        // later replaces the whole file.
                        TextDocument textDocument = activeDocument!.Object("TextDocument") as TextDocument;

                        if (textDocument != null)
                        {
                            EditPoint startPoint = textDocument!.StartPoint.CreateEditPoint();
                            EditPoint endPoint = textDocument!.EndPoint.CreateEditPoint();

                            textSelection = activeDocument!.Selection as TextSelection;
                            if (textSelection is not null)
                            {
                                textSelection.MoveToPoint(startPoint);
                                textSelection.MoveToPoint(endPoint, true);
                            }
                            SelectedAllFile = true;
                            return textSelection.Text;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the WPF text view of the active editor through the adapters service; the first
        /// argument of 1 asks for the view that has focus.
        /// </summary>
        private Microsoft.VisualStudio.Text.Editor.IWpfTextView GetWpfTextView()
        {
            IComponentModel componentModel = (IComponentModel)Package.GetGlobalService(typeof(SComponentModel));
            IVsEditorAdaptersFactoryService editorAdaptersFactoryService = componentModel.GetService<IVsEditorAdaptersFactoryService>();
            IVsTextManager textManager = (IVsTextManager)Package.GetGlobalService(typeof(SVsTextManager));

            // Biến đối tượng textView Visual Studio thành đối tượng textView WPF
            textManager.GetActiveView(1, null, out IVsTextView viewAdapter);
            return editorAdaptersFactoryService.GetWpfTextView(viewAdapter);
        }

        /// <summary>
        /// Same lookup as ButtonAdornment.GetDiffViewer: null on a failed DocView read or when the
        /// DocView is not a difference code window.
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

        /// <summary>
        /// Returns null when the diff service is unavailable. Otherwise it writes both strings to
        /// temp files and opens a "Preview changes" comparison that treats both files as temporary.
        /// </summary>
        private IVsWindowFrame ShowDiffWindow(string oldStr, string newStr)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(ShowDiffWindow));

            IVsDifferenceService diffService = Package.GetGlobalService(typeof(SVsDifferenceService)) as IVsDifferenceService;

            if (diffService == null)
            {
                return null;
            }

            var leftFileName = CreateTempFile(oldStr);
            var rightFileName = CreateTempFile(newStr);

            return diffService.OpenComparisonWindow2(
                leftFileName,
                rightFileName,
                "Preview changes",
                "tooltip",
                "Current",
                "New",
                null,
                null,
                (uint)(__VSDIFFSERVICEOPTIONS.VSDIFFOPT_DetectBinaryFiles | __VSDIFFSERVICEOPTIONS.VSDIFFOPT_LeftFileIsTemporary | __VSDIFFSERVICEOPTIONS.VSDIFFOPT_RightFileIsTemporary));
        }

        /// <summary>
        /// create temp file
        /// </summary>
        private string CreateTempFile(string text)
        {
            // A Guid name avoids clashes between runs; the files have no extension and are not
            // deleted here: the diff window, told they are temporary, deletes them when it closes.
            var fileName = Path.GetTempPath() + Guid.NewGuid().ToString();
            // WriteLine appends a newline after the text; ButtonAdornment trims trailing newlines
            // off the right pane when applying.
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                writer.WriteLine(text);
            }
            return fileName;
        }

        /// <summary>
        /// Show Message Box
        /// </summary>
        public void ShowMessageBox(string message)
        {
            // The dialog is owned by the Visual Studio main window. When the DTE or its main
            // window is missing, nothing is shown.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(ShowMessageBox));
            DTE dte = (DTE)Package.GetGlobalService(typeof(EnvDTE.DTE));
            if (dte is not null && dte.MainWindow is not null)
            {
                MessageBox.Show(
                    new WindowWrapper(dte.MainWindow.HWnd),
                    message,
                    $"CodeVista - AI Coding Assistant",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information
                );
            }
        }

        /// <summary>
        /// Returns the extension with its dot, only when the last dot comes after the last
        /// backslash. For example, "C:\src\a.cs" gives ".cs", while "C:\my.dir\file" gives an empty
        /// string.
        /// </summary>
        private static string GetFileExtension(string filePath)
        {
            int lastDotIndex = filePath.LastIndexOf('.');
            if (lastDotIndex != -1 && lastDotIndex > filePath.LastIndexOf('\\'))
            {
                return filePath.Substring(lastDotIndex);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Wrap to show MessageBox
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// The Visual Studio main window's handle, exposed as a WinForms IWin32Window so it can own
        /// a MessageBox.
        /// </summary>
        private readonly IntPtr _hwnd;

        public WindowWrapper(IntPtr hwnd)
        {
            _hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }
}
