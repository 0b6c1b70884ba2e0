/*
 * Handles the tool window's feedback, prompt library, self-update, error-list search and
 * insert-code actions. Commands bound from the view call private actions that mostly switch the
 * visible panel through the SetActive methods and set properties that raise change notifications.
 * Feedback may first upload an attached image and pass the returned id into the message feedback
 * request. The feedback and prompt library panels report back through event handlers, which return
 * to the new-chat or the chat screen depending on PromptSuggestionTheFist. The update path
 * downloads a package to a fresh temp folder, then runs the installer located through vswhere on a
 * background thread.
 */
using Community.VisualStudio.Toolkit;
using EnvDTE80;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.FeedBack.Model;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using Norlelio.Docify.Domain.ForceUpdate.Model;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.Users.UserCase;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Norlelio.Docify.CodeVistaNet.Model.InlineChat;
using System.Threading;

namespace Norlelio.Docify.CodeVistaNet
{
    public partial class MyToolWindowViewModel : ObservableObject, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Lets the user pick an image and records its name and path for a later feedback upload. A
        /// file over 10 MB is rejected through the error banner, and a file of another type is
        /// rejected through a modal box.
        /// </summary>
        private void UploadImageAction()
        {
            // Create OpenFileDialog
            OpenFileDialog openFileDlg = new OpenFileDialog
            {
                // Set filter for file extension and default file extension
                Filter = "Image files (*.png;*.jpg)|*.png;*.jpg;*.jpeg"
            };

            // Display OpenFileDialog by calling ShowDialog method
            bool? result = openFileDlg.ShowDialog();

            // ShowDialog returns false or null when the dialog is cancelled, and then nothing
            // changes.
            if (result == true)
            {
                string filePath = openFileDlg.FileName;
                // Lower-casing lets "Photo.PNG" pass the extension check below.
                string fileExtension = Path.GetExtension(filePath).ToLower();
                FileInfo fileInfo = new FileInfo(filePath);

                // Check file size (10 mb = 10 * 1024 * 1024)
                if (fileInfo.Length > (long)10 * 1024 * 1024)
                {
                    // Message must be set before the banner call, because the banner only appears
                    // when Message is non-empty.
                    Message = "File size more than 10 MB";
                    // The banner hides itself after three seconds, and the upload state stays as
                    // it was.
                    CheckAndShowMessage();
                    return;
                }

                // Check if the file is a PNG or JPG image
                if (fileExtension == ".png" || fileExtension == ".jpg" || fileExtension == ".jpeg")
                {
                    // Only the file name is kept for display, not the folder part of the path.
                    UploadedImageName = System.IO.Path.GetFileName(filePath);
                    // The untruncated name is what FeedBackAction sends as the upload file name.
                    FullUploadedImageName = UploadedImageName;
                    // For example, a 25-character name is shown as its first 20 characters plus
                    // "...", 23 characters in all.
                    if (!string.IsNullOrEmpty(UploadedImageName) && UploadedImageName.Length > 20)
                    {
                        // Reduce file name display
                        UploadedImageName = UploadedImageName.Substring(0, 20) + "...";
                    }
                    UploadedImagePath = filePath; // Store local path to send for uploading
                    // Marks that an image is attached for the view.
                    IsImageUploaded = true;
                }
                else
                {
                    // Show error message if file is not an image
                    System.Windows.MessageBox.Show("Only PNG and JPG files are allowed.", "Invalid File Type", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Each read of this property builds a new DelegateCommand; the same holds for the other
        /// command properties here.
        /// </summary>
        public ICommand RemoveImageCommand => new DelegateCommand(RemoveImageAction);

        /// <summary>
        /// Demo remove image
        /// </summary>
        private void RemoveImageAction()
        {
            // Clearing UploadedImageName is what stops FeedBackAction from uploading, since that
            // method tests this field and not FullUploadedImageName.
            UploadedImageName = null;
            UploadedImagePath = null;
            IsImageUploaded = false;
        }

        /// <summary>
        /// Sends feedback in two steps: an optional image upload, then the message feedback that
        /// carries the upload's id. Returns true only when the feedback service gives back a
        /// non-null response.
        /// </summary>
        private async Task<bool> FeedBackAction()
        {
            // Stays empty when no image is attached or the upload returns null, and the message
            // feedback is still sent.
            string feedBackId = string.Empty;
            // Upload file
            if (!string.IsNullOrEmpty(UploadedImageName))
            {
                FeedBackUploadRequestModel feedBackUploadRequestModel = new FeedBackUploadRequestModel()
                {
                    FileName = FullUploadedImageName,
                    FullFilePath = UploadedImagePath
                };
                // Uploads the file from the full local path under its full, untruncated name.
                var feedBackUploadResponse = await _feedBackService.FeedBackUploadFile(feedBackUploadRequestModel);
                // A null upload response leaves feedBackId empty and does not stop the feedback
                // request.
                if (feedBackUploadResponse != null)
                {
                    feedBackId = feedBackUploadResponse.FeedBackId;
                }
            }


            // Message feedback
            FeedBackRequestModel feedBackRequestModel = new FeedBackRequestModel()
            {
                AiMsg = AiMessage,
                FeedbackType = FeedBackType,
                MessageFeedback = MessageFeedBack,
                Error = "",
                UserMsg = UserMessage,
                FeedBackId = feedBackId
            };
            // The response is also kept in the FeedBackResponseModel property.
            FeedBackResponseModel = await _feedBackService.FeedBack(feedBackRequestModel);
            if (FeedBackResponseModel != null)
            {
                // On success the input text and the attached image are cleared before the success
                // banner shows.
                HumanMessage = string.Empty;
                RemoveImageAction();
                Message = "Your feedback is sent successfully";
                await CheckAndShowMessageSuccess();
                // Returns only after the three-second success banner has closed.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the success banner for three seconds when Message is non-empty and returns true;
        /// returns false at once when Message is null or empty. Message itself is not cleared
        /// afterwards.
        /// </summary>
        private async Task<bool> CheckAndShowMessageSuccess()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                ShowMessageSuccess = System.Windows.Visibility.Visible;
                await Task.Delay(3000);
                ShowMessageSuccess = System.Windows.Visibility.Collapsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as CheckAndShowMessageSuccess, but it drives the error banner through
        /// ShowMessage.
        /// </summary>
        private async Task<bool> CheckAndShowMessage()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                ShowMessage = System.Windows.Visibility.Visible;
                await Task.Delay(3000);
                ShowMessage = System.Windows.Visibility.Collapsed;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The command discards the returned task.
        /// </summary>
        public ICommand FeedBackCommand_Click => new DelegateCommand(() => FeedBackClick());
        /// <summary>
        /// Only opens the feedback panel; it contains no awaited work.
        /// </summary>
        public async Task FeedBackClick()
        {
            SetActiveFeedBack(true);
        }

        /// <summary>
        /// Handle logic to fill text to input.
        /// Message in FeedbackType
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowFeedBack(object sender, FeedBackEventArgs e)
        {
            // The event's Key becomes the chat input text.
            HumanMessage = e.Key; // Message in FeedbackType
            // Closes the feedback panel after the input text is set.
            SetActiveFeedBack(false);
        }
        /// <summary>
        /// Dispatches feedback panel events: a selection fills the input, and closing returns to
        /// the screen that was active before.
        /// </summary>
        private async void HandleFeedBackEvent(object sender, FeedBackEventArgs e)
        {

            switch (e.EventType)
            {
                // A selection fills the input and closes the panel through ShowFeedBack.
                case FeedBackTypeEvent.UpdateSelection:
                    ShowFeedBack(sender, e);
                    break;
                case FeedBackTypeEvent.CloseFeedBack:
                    // A visible prompt suggestion marks a new conversation, so control returns to
                    // the new-chat screen rather than the chat screen.
                    if (PromptSuggestionTheFist == Visibility.Visible) // Is New Chat
                    {
                        SetActiveNewChatScreen(true);
                    }
                    else
                    {
                        SetActiveChatScreen(true);
                    }
                    break;
            }
        }
        public ICommand PromptLibraryCommand_Click => new DelegateCommand(() => PromptLibraryClick());
        public async Task PromptLibraryClick()
        {
            // The panel is made active first, and then the LoadSolution event with an empty
            // payload asks the prompt library to load its content.
            SetActivePromptLibrary(true);
            _promptLibraryEventHandler.PublishEvent(this, new PromptLibraryEventArgs(PromptLibraryTypeEvent.LoadSolution, ""));
        }

        /// <summary>
        /// Notifies the view when the input text was filled from a prompt template.
        /// </summary>
        public bool IsFillingFromPrompt
        {
            get { return _isFillingFromPrompt; }
            set
            {
                _isFillingFromPrompt = value;
                OnPropertyChanged("IsFillingFromPrompt");
            }
        }

        /// <summary>
        /// Set template select on prompt library to input.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async Task SelectPromptLibrary(object sender, PromptLibraryEventArgs e)
        {
            // The selected template replaces whatever was in the input.
            HumanMessage = e.Template; // Message in PromptLibrary
            IsFillingFromPrompt = true;

            // Both branches show the same banner and differ only in which chat screen is made
            // active.
            if (PromptSuggestionTheFist == Visibility.Visible)
            {
                SetActiveNewChatScreen(true);
                Message = "Prompt template is applied";
                await CheckAndShowMessageSuccess();
            }
            else
            {
                SetActiveChatScreen(true);
                Message = "Prompt template is applied";
                await CheckAndShowMessageSuccess();
            }
        }

        /// <summary>
        /// Handle prompt library event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void HandlePromptLibraryEvent(object sender, PromptLibraryEventArgs e)
        {

            // Event types other than the two handled ones are ignored.
            switch (e.EventType)
            {
                // Closing goes back to the new-chat or the chat screen, using the same rule as the
                // feedback panel.
                case PromptLibraryTypeEvent.ClosePromptLibrary:
                    if (PromptSuggestionTheFist == Visibility.Visible) // Is New Chat
                    {
                        SetActiveNewChatScreen(true);
                    }
                    else
                    {
                        SetActiveChatScreen(true);
                    }
                    break;
                case PromptLibraryTypeEvent.UpdateSelecttion:
                    // The returned task is not awaited, so the handler returns while the
                    // three-second banner is still showing.
                    SelectPromptLibrary(sender, e);
                    break;
            }
        }
        /// <summary>
        /// Static, so these lock objects are shared by every instance of the view model.
        /// </summary>
        private static readonly object _lockMethod = new object();
        private static readonly object _lockEvent = new object();
        /// <summary>
        /// Runs the update flow; the command discards the task, and the method handles its own
        /// errors.
        /// </summary>
        public ICommand ForceUpdateClick => new DelegateCommand(() => ForceUpdateClickActionAsync());

        /// <summary>
        /// Process to update CodeVista extension.
        /// </summary>
        /// <returns></returns>
        private async Task ForceUpdateClickActionAsync()
        {
            // Step 1: Set activate UPDATE Screen
            SetActiveUpdatingScreen(true);
            // Step 2: Download the latest extension
            string vsixUrl = string.Empty;
            // Escaping keeps the version safe as a URL path segment, and a null version becomes an
            // empty segment.
            string latestVersion = Uri.EscapeDataString(ForceUpdateResponse.LatestVersion ?? string.Empty);
            // The configured socket endpoint picks which of the two marketplace package feeds the
            // update is downloaded from.
            if (_variableConfig.NonAI_Socket_EndPoint == "https://codevista.example")
            {
                vsixUrl = $"https://marketplace.visualstudio.com/_apis/public/gallery/publishers/ALRATRA/vsextensions/CodeVistaNetInternal/{latestVersion}/vspackage";
            }
            else
            {
                vsixUrl = $"https://marketplace.visualstudio.com/_apis/public/gallery/publishers/ALRATRA/vsextensions/CodeVistaNetPublish/{latestVersion}/vspackage";
            }

            // Step 2: Download the latest extension
            string downloadFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // A random folder name gives each attempt its own directory, so FileMode.CreateNew
            // below does not find an existing file.
            Directory.CreateDirectory(downloadFolder);
            string downloadPath = Path.Combine(downloadFolder, "updatedExtension.vsix");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // The whole response is awaited before the status is checked.
                    var response = await client.GetAsync(vsixUrl);
                    // A non-success status throws, and the catch block sends the user back to the
                    // force-update screen.
                    response.EnsureSuccessStatusCode();

                    // The file is written with no sharing, and the stream is closed before the
                    // installer reads it.
                    using (var fileStream = new FileStream(downloadPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }
                // This notice is shown before the installer starts, and it blocks until the user
                // dismisses it.
                VsShellUtilities.ShowMessageBox(
                   ServiceProvider.GlobalProvider,
                   "CodeVista has been successfully installed. Visual Studio will automatically close now to complete the installation.",
                   "Installation Complete",
                   OLEMSGICON.OLEMSGICON_INFO,
                   OLEMSGBUTTON.OLEMSGBUTTON_OK,
                   OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                // Null when vswhere is not found or reports no installation; the process start
                // below then throws into the catch block.
                string vsixInstallerPath = GetVsixInstallerPathWithVsWhere();
                // The installer is started and waited on in a background task, so WaitForExit does
                // not block the UI thread.
                await Task.Run(async () =>
                {
                    Process process = new Process();
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = vsixInstallerPath,
                        Arguments = $"/quiet /force /shutdownprocesses /logFile:\"{Path.Combine(Path.GetTempPath(), "vsixInstaller.log")}\" \"{downloadPath}\"",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    process.Start();
                    // Blocks the background thread until the installer ends.
                    process.WaitForExit();

                    // A nonzero exit code means the installation failed.
                    if (process.ExitCode != 0)
                    {
                        // The message box needs the UI thread.
                        await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                        VsShellUtilities.ShowMessageBox(
                            ServiceProvider.GlobalProvider,
                            "CodeVista installation failed. Please run Visual Studio as Administrator and try again.",
                            "Installation Failed",
                            OLEMSGICON.OLEMSGICON_WARNING,
                            OLEMSGBUTTON.OLEMSGBUTTON_OK,
                            OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                        // Ends the current process after the failure notice is dismissed.
                        Process.GetCurrentProcess().Kill(); // Autoclose Visual Studio make error VSIX
                    }
                });
                // Reached only when the installer exits with code 0; a failed download or
                // installer start skips this and goes back to the force-update screen.
                SetActiveUpdateSuccessScreen(true);

            }
            catch (Exception)
            {
                // Any exception in the download or the installer start brings back the
                // force-update screen, and then the failure notice is shown.
                SetActiveForceUpdate(true);
                VsShellUtilities.ShowMessageBox(
                   ServiceProvider.GlobalProvider,
                   "CodeVista update failed. Please try again.",
                   "Update Failed",
                   OLEMSGICON.OLEMSGICON_WARNING,
                   OLEMSGBUTTON.OLEMSGBUTTON_OK,
                   OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            }
        }
        /// <summary>
        /// Finds VSIXInstaller.exe under the latest installation reported by vswhere at its fixed
        /// install path. Returns null when vswhere is missing or prints nothing.
        /// </summary>
        public string GetVsixInstallerPathWithVsWhere()
        {
            string vsWherePath = @"C:\Program Files (x86)\Microsoft Visual Studio\Installer\vswhere.exe";
            if (File.Exists(vsWherePath))
            {
                Process process = new Process();
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = vsWherePath,
                    Arguments = "-latest -property installationPath",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                process.Start();
                // With "-latest -property installationPath", the first output line is that
                // installation's root folder.
                string installationPath = process.StandardOutput.ReadLine();
                process.WaitForExit();

                if (!string.IsNullOrEmpty(installationPath))
                {
                    // The installer sits under Common7\IDE in the installation root.
                    return Path.Combine(installationPath, @"Common7\IDE\VSIXInstaller.exe");
                }
            }
            return null;
        }
        public ICommand ContextStatusClick => new DelegateCommand(() => ContextStatusAction());
        private void ContextStatusAction()
        {
            // Opens the workspace status panel, and CloseWorkspaceAction below closes it.
            SetActiveWorkspaceStatus(true);
        }

        public ICommand CloseWorkspaceClick => new DelegateCommand(() => CloseWorkspaceAction());
        private void CloseWorkspaceAction()
        {
            SetActiveWorkspaceStatus(false);
        }

        /// <summary>
        /// These statics are shared by every instance of the view model.
        /// </summary>
        private static readonly object _lock = new object();
        private static long LoginTime = 0;
        private static bool IsAutoRefreshView = true;
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                _isPopupOpen = value;
                OnPropertyChanged("IsPopupOpen");
            }
        }

        public ICommand ShowPopupCommand => new DelegateCommand(ShowPopupAction);
        /// <summary>
        /// Opens the error-list context panel; in a new conversation the prompt suggestion is
        /// hidden so the two do not show together.
        /// </summary>
        private async void ShowPopupAction()
        {
            SetActiveErrorListCodeContext(true);
            if (IsNewConversation)
            {
                PromptSuggestionTheFist = Visibility.Collapsed;
            }
        }

        public ICommand CloseErrorListClick => new DelegateCommand(() => CloseErrorListAction());
        private void CloseErrorListAction()
        {
            // Closing restores the prompt suggestion that ShowPopupAction hid in a new
            // conversation.
            SetActiveErrorListCodeContext(false);
            if (IsNewConversation)
            {
                PromptSuggestionTheFist = Visibility.Visible;
            }
        }

        public string ErrorCodeContext
        {
            get
            {
                return _errorCodeContext;
            }
            set
            {
                _errorCodeContext = value;
                // The filter runs on each assignment, after the new value is stored and before the
                // view is notified.
                SearchCodeContextError(ErrorCodeContext);
                OnPropertyChanged("ErrorCodeContext");
            }
        }

        /// <summary>
        /// Search error code context in list files error.
        /// </summary>
        /// <param name="errorCode"></param>
        private void SearchCodeContextError(string errorCode)
        {
            // Reset list to display 20 first rows
            if (string.IsNullOrWhiteSpace(errorCode))
            {
                // Empty or whitespace input resets the list to the first 20 files of the original
                // list.
                ListFileIndexErrors = new List<FileModel>(OriginalListFileErrors).Take(20).ToList();
                return;
            }
            // Filter acc to errorCode
            ListFileIndexErrors = OriginalListFileErrors
                .Where(file => (file.FullFilePath.IndexOf(errorCode, StringComparison.OrdinalIgnoreCase) >= 0)
                            || (file.FileName.IndexOf(errorCode, StringComparison.OrdinalIgnoreCase) >= 0))
                .Take(20) // Init show 20 first rows
                .ToList();
        }
        static DateTime? LastProcessValidateStateDate = default;
        /// <summary>
        /// Inserts the code shown under the clicked button at the editor caret, then logs the
        /// insert. The isBlockInsertCode flag makes a click that arrives during another insert wait
        /// 300 ms and then return without inserting.
        /// </summary>
        private async void BtnInsertCode_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(isBlockInsertCode)
            {
                Thread.Sleep(300);
                return ;
            }
            // Set before the first await, and reset in finally, so an exception or early return
            // does not leave insertion blocked.
            isBlockInsertCode = true;
            try
            {
                var doc = await VS.Documents.GetActiveDocumentViewAsync();
                // No active document view means there is nowhere to insert, and the method
                // returns.
                if (doc == null)
                {
                    return ;
                }
                // The code text is found by walking up from the button through Border, DockPanel,
                // StackPanel and BlockUIContainer to the Paragraph that follows it. If the
                // template layout changes, a cast yields null and the resulting exception goes to
                // ExceptionHandler below.
                Button button = sender as Button;
                Border border = button.Parent as Border;
                DockPanel dockPanel = border.Parent as DockPanel;
                StackPanel stackPanel = dockPanel.Parent as StackPanel;
                var headerContainer = stackPanel.Parent as BlockUIContainer;
                var codeParagraph = headerContainer.NextBlock as Paragraph;
                // Joins the paragraph's text runs, and each LineBreak becomes "\n"; other inline
                // types are skipped.
                string runContent = string.Empty;
                if (codeParagraph != null)
                {
                    foreach (var inline in codeParagraph.Inlines)
                    {
                        if (inline is Run run)
                        {
                            runContent += run.Text;
                        }
                        else if (inline is LineBreak)
                        {
                            runContent += "\n";
                        }
                    }
                }
                runContent = runContent.Trim();

                // Counts lines by splitting on "\n"; for example, "a\nb\nc" gives 3, and empty
                // text gives 1.
                int lineCount = System.Text.RegularExpressions.Regex.Split(runContent, @"\n").Count();
                var snap = doc.TextView.TextSnapshot;
                var caretPosition = doc.TextView.Caret.Position.BufferPosition;
                // The text goes into the document's text buffer at the caret offset; Apply commits
                // the edit.
                if (caretPosition != null)
                {
                    var edit = doc.TextBuffer.CreateEdit();
                    _ = edit.Insert(caretPosition.Position, runContent.Trim());
                    edit.Apply();
                }
                var customProperties = new Dictionary<string, object>
                {
                    { "num_loc", lineCount }
                };
                // The line count is sent as num_loc with the insert-code event.
                _loggingService.LogEvent(IdeVersion, Constant.Type.CODE_SUGGESTION.ToString(), Constant.Customtype.CLICK_INSERT_CODE_SUGGESTION.ToString(), customProperties);
                // Records the inserted text against the document's file path.
                _loggingService.GitLogging(doc.FilePath, runContent.Trim());
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
            finally
            {
                // Releases the guard even when the insert throws or returns early.
                isBlockInsertCode = false;
            }
        }


        /// <summary>
        /// Each call replaces ctsTriggerChat with a new source, and the caller gets that same
        /// instance.
        /// </summary>
        public CancellationTokenSource SetCtsTriggerInlineChat()
        {
            ctsTriggerChat = new CancellationTokenSource();
            return ctsTriggerChat;
        }
        /// <summary>
        /// Any exception from ChatSocket goes to ExceptionHandler, so the caller never sees it.
        /// </summary>
        public async Task StartInlineChatAsync()
        {
            try
            {
                await ChatSocket();
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
            }
        }
        /// <summary>
        /// A plain data holder for a theme's name, id and resource name.
        /// </summary>
        public class Theme
        {
            public string Name { get; set; }
            public Guid Guid { get; set; }
            public string ResourceName { get; set; }
        }
    }
}
