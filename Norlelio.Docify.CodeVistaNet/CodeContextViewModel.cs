/*
 * Builds and drives a checkbox tree of the open Visual Studio solution's projects and files, lets
 * the user pick files to index, and tracks each file's upload status and the auto-sync toggle.
 * LoadSolution rebuilds the tree from DTE, overlays each file's saved selection and upload state
 * fetched from the code-context service, then restores the stored auto-sync toggle. ApplyIndex
 * sends the selected files to the service and writes success, failure and removal back into the
 * tree. HandleEventUpdateFileStatus applies status pushed through CodeContextEventHandler. Two
 * static flags are shared by every instance: one mutes selection recounts during a rebuild, the
 * other keeps index runs from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EnvDTE;
using System.ComponentModel;
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.PlatformUI;
using Norlelio.Docify.CodeVistaNet.Model.Commons;
using System.Windows.Input;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using EnvDTE80;
using Norlelio.Docify.Domain.CodeContext.Model;
using System.IO;
using System.Windows.Media;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.CodeVistaNet.EventBroker.UpdateFileStatus;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.Application.Data.Entity.CodeContext;
using Norlelio.Docify.CodeVistaNet.Model;
using Mapster;
using System.Text.RegularExpressions;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// View model for WPF binding; every property change goes out through OnPropertyChanged, and
    /// caught errors go to the inherited ExceptionHandler.
    /// </summary>
    public class CodeContextViewModel : ExeptionHandler, INotifyPropertyChanged
    {
        #region Variable
        private DTE2 _dte;
        private readonly ICodeContextUseCase _codeContextService;
        private readonly ILogin _loginService;
        private readonly IUserUseCase _userService;

        private readonly CodeContextEventHandler _updateFileStatusEventHandler;
        private readonly ChatEventListenHandler _chatEventListenHandler;
        private int _selectedItemCount;
        public SolutionModel SolutionModel { get; set; }
        /// <summary>
        /// Static, so a rebuild in any instance mutes OnItemSelectionChanged for all instances
        /// until it is cleared again.
        /// </summary>
        private static bool IsChangeEventDisabled = false;
        public EventHandler<CodeContextEventArgs> EventPublishedUpdateFileStatus;
        /// <summary>
        /// Starting brush for the toggle; LoadAutoSyncState and SwitchButton replace it to match
        /// the toggle position.
        /// </summary>
        private SolidColorBrush _autoSyncChangesBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93a2ba"));
        /// <summary>
        /// Backing store for IsUseAutoSyncChanges; the alignment doubles as the toggle state and is
        /// persisted as its integer value.
        /// </summary>
        private HorizontalAlignment isUseAutoSyncChanges { get; set; } = HorizontalAlignment.Right;
        private Visibility _showMessage = Visibility.Collapsed;
        private Visibility _showMessageSuccess = Visibility.Collapsed;
        private string _message;
        private Visibility _iconLoadingNeverVisibility = Visibility.Collapsed;
        /// <summary>
        /// Static re-entry guard for ApplyIndex, shared across all instances.
        /// </summary>
        private static bool isIndexing = false;
        /// <summary>
        /// Matches a '[' at the start or a ']' at the end, so a payload "[{...}]" becomes "{...}"
        /// before JSON deserialization.
        /// </summary>
        private const string patternContent = @"^\[|\]$";
        #endregion

        /// <summary>
        /// Services come from ServiceLocator and are assumed non-null; the EventListen subscription
        /// comes last, so HandleEventUpdateFileStatus is attached only after every field is set.
        /// </summary>
        public CodeContextViewModel()
        {
            _codeContextService = ServiceLocator.Resolve<ICodeContextUseCase>()!;
            _loginService = ServiceLocator.Resolve<ILogin>()!;
            _userService = ServiceLocator.Resolve<IUserUseCase>()!;
            SolutionModel = new SolutionModel();

            _updateFileStatusEventHandler = ServiceLocator.Resolve<CodeContextEventHandler>()!;
            _chatEventListenHandler = ServiceLocator.Resolve<ChatEventListenHandler>()!;
            _updateFileStatusEventHandler.EventListen += HandleEventUpdateFileStatus;
        }

        #region Action
        /// <summary>
        /// A new command object is created each time the property is read.
        /// </summary>
        public ICommand ActionLoadSolution => new DelegateCommand(() => LoadSolution());

        private void LoadSolution()
        {
            SolutionModel = LoadSolutionStructure();
            OnPropertyChanged(nameof(SolutionModel));
            // The stored integer is cast back to HorizontalAlignment, so it must be a value
            // SwitchButton saved; LoadAutoSyncState then picks the brush from it.
            IsUseAutoSyncChanges = (HorizontalAlignment)_codeContextService.GetAutoSyncState();
            LoadAutoSyncState();
        }

        #endregion

        #region Function
        /// <summary>
        /// Must run on the UI thread because it walks DTE automation objects; it replaces
        /// SolutionModel, adds one top-level node per project and returns the new model after
        /// recounting the selected files.
        /// </summary>
        public SolutionModel LoadSolutionStructure()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(LoadSolutionStructure));
            SolutionModel = new SolutionModel();
            var dte = (DTE)Package.GetGlobalService(typeof(DTE));
            // Blocks on the service task for the saved file records, mapped with Mapster into
            // SolutionItemModel so they can be matched against tree nodes by FilePath.
            var selectedFiles = _codeContextService.GetListFileIndexeds().Result.Adapt<List<SolutionItemModel>>();
            // Without this, marking files selected during the build would fire a full recount for
            // each one.
            IsChangeEventDisabled = true;
            foreach (Project project in dte.Solution.Projects)
            {
                // Project nodes are not subscribed to OnItemSelectionChanged; only the nodes
                // beneath them are.
                var projectViewModel = new SolutionItemModel { Name = project.Name };
                // If is Python project: MUST use file system to load files and directories
                if ((project?.Object)?.GetType().ToString() == "Microsoft.VisualStudioTools.Project.Automation.OAVSProject")
                {
                    // Python files are read from disk under the project's FullPath and attached
                    // flat under the project node, with no folder nodes.
                    LoadPythonProjectItems(project, projectViewModel, selectedFiles);
                }
                else if (project.ProjectItems != null)
                {
                    LoadProjectItems(project.ProjectItems, projectViewModel, selectedFiles);
                }

                // The project node is added even when it ends up with no children.
                SolutionModel.SolutionItems.Add(projectViewModel);
            }
            IsChangeEventDisabled = false;
            // One recount after the build, because per-item notifications were muted while it ran.
            SelectedItemCount = SolutionModel.CountCheckedItems();

            return SolutionModel;
        }

        /// <summary>
        /// Recurses through the DTE item hierarchy, adding a node for each item under
        /// parentViewModel; the recursive calls below are not awaited.
        /// </summary>
        private async void LoadProjectItems(ProjectItems projectItems, SolutionItemModel parentViewModel, List<SolutionItemModel> selectedFiles)
        {
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
            foreach (ProjectItem item in projectItems)
            {
                var itemViewModel = new SolutionItemModel { Name = item.Name, Parent = parentViewModel };
                // Every node, folder or file, reports its property changes to
                // OnItemSelectionChanged.
                itemViewModel.PropertyChanged += OnItemSelectionChanged;

                if (item.Kind == "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}")  //If is a file
                {
                    bool isAllowedFileType = await _codeContextService.IsAllowFileType(item.Name);    //Is Allow to load file type | exclusion file types
                    // A file of a disallowed type gets no node; only allowed files are matched
                    // against the saved records.
                    if (isAllowedFileType)
                    {
                        itemViewModel.IsFile = true;
                        // Takes the path at index 1 of EnvDTE's FileNames, which is indexed from
                        // 1.
                        itemViewModel.FilePath = item.FileNames[1];
                        // Find selected file
                        SolutionItemModel file;
                        if (selectedFiles.Count > 0)
                        {
                            // Matching uses ordinal string equality on the full path, so any
                            // difference in case or separators counts as no match.
                            file = selectedFiles.FirstOrDefault(p => p.FilePath == itemViewModel.FilePath);
                            if (file != null)
                            {
                                itemViewModel.IsUploaded = file.IsUploaded;
                                itemViewModel.IsSelected = file.IsSelected;
                            }
                            else
                            {
                                // A file with no saved record starts unselected and with no upload
                                // status.
                                itemViewModel.IsSelected = false;
                                itemViewModel.IsUploaded = null;
                            }

                        }
                        else
                        {
                            itemViewModel.IsSelected = false;
                            itemViewModel.IsUploaded = null;
                        }
                        parentViewModel.Children.Add(itemViewModel);
                        if (itemViewModel.IsSelected == false)
                        {
                            // Only unselected files trigger a parent checked-state update here.
                            itemViewModel.UpdateParentCheckedState();
                        }
                    }
                }
                else
                {
                    // Non-file items are always added, whatever their children turn out to be.
                    parentViewModel.Children.Add(itemViewModel);
                }

                if (item.ProjectItems != null && item.ProjectItems.Count > 0)
                {
                    LoadProjectItems(item.ProjectItems, itemViewModel, selectedFiles);
                };

                if (item.SubProject != null)
                {
                    // The nested project's items are attached under this same node.
                    LoadProjectItems(item.SubProject.ProjectItems, itemViewModel, selectedFiles);
                }

            }
        }

        /// <summary>
        /// Ignores the DTE item tree and scans the project directory and all subfolders for *.py
        /// files; saved records are matched by exact path, as in LoadProjectItems.
        /// </summary>
        private void LoadPythonProjectItems(Project project, SolutionItemModel parentViewModel, List<SolutionItemModel> selectedFiles)
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(LoadPythonProjectItems));
            string[] files = Directory.GetFiles(project.Properties.Item("FullPath").Value.ToString()!, "*.py", SearchOption.AllDirectories);
            foreach (var filePath in files)
            {
                var fileName = Path.GetFileName(filePath);
                var itemViewModel = new SolutionItemModel
                {
                    Name = fileName,
                    IsFile = true,
                    FilePath = filePath,
                    Parent = parentViewModel
                };
                itemViewModel.PropertyChanged += OnItemSelectionChanged;
                // Find selected file
                var file = selectedFiles.FirstOrDefault(p => p.FilePath == itemViewModel.FilePath);
                if (file != null)
                {
                    itemViewModel.IsUploaded = file.IsUploaded;
                    itemViewModel.IsSelected = file.IsSelected;
                }
                else
                {
                    itemViewModel.IsSelected = false;
                    itemViewModel.IsUploaded = null;
                }

                parentViewModel.Children.Add(itemViewModel);
            }
        }

        /// <summary>
        /// Count of checked file nodes shown in the UI; raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public int SelectedItemCount
        {
            get => _selectedItemCount;
            set
            {
                if (_selectedItemCount != value)
                {
                    _selectedItemCount = value;
                    OnPropertyChanged(nameof(SelectedItemCount));
                }
            }
        }

        /// <summary>
        /// Recounts the whole tree whenever a file node's IsSelected changes, unless a rebuild is
        /// in progress; changes on non-file nodes do not trigger a recount.
        /// </summary>
        private void OnItemSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsChangeEventDisabled) return;
            if (e.PropertyName == nameof(SolutionItemModel.IsSelected))
            {
                if (sender is SolutionItemModel item && item.IsFile)
                {
                    SelectedItemCount = SolutionModel.CountCheckedItems();
                }
            }
        }

        #region Support sub-functions
        /// <summary>
        /// Depth-first walk that appends selected file nodes to selectedFiles; a null IsSelected
        /// counts as unselected, and non-file nodes are skipped but their children are still
        /// visited.
        /// </summary>
        private void CollectSelectedFiles(SolutionItemModel item, List<SolutionItemModel> selectedFiles)
        {
            if (item.IsSelected.GetValueOrDefault() && item.IsFile)
            {
                selectedFiles.Add(item);
            }
            foreach (var child in item.Children)
            {
                CollectSelectedFiles(child, selectedFiles);
            }
        }

        #endregion

        #endregion

        #region Action
        /// <summary>
        /// Collapses the whole tree by walking each project subtree and clearing IsExpanded
        /// recursively.
        /// </summary>
        public ICommand CollapseAllCommand => new DelegateCommand(CollapseAll);

        public ICommand ActionSwitchButtonByName => new DelegateCommand(() => SwitchButton());
        private void CollapseAll()
        {
            CollapseTree(SolutionModel);
        }
        #region Support-Sub Function
        private void CollapseTree(SolutionModel model)
        {
            foreach (var solution in model.SolutionItems)
            {
                CollapseItem(solution);
            }
        }

        /// <summary>
        /// Clears IsExpanded on the node before its children, so the entire subtree ends up closed.
        /// </summary>
        private void CollapseItem(SolutionItemModel item)
        {
            item.IsExpanded = false;
            foreach (var child in item.Children)
            {
                CollapseItem(child);
            }
        }
        #endregion


        #endregion

        #region Button Auto Sync Changes
        #region Proprety
        /// <summary>
        /// Toggle brush; set only by SwitchButton and LoadAutoSyncState in this class.
        /// </summary>
        public SolidColorBrush AutoSyncChangesBackground
        {
            get => _autoSyncChangesBackground;
            set
            {
                _autoSyncChangesBackground = value;
                OnPropertyChanged(nameof(AutoSyncChangesBackground));
            }
        }


        /// <summary>
        /// Right and Left are the only values the toggle code sets; the setter notifies even when
        /// the value is unchanged.
        /// </summary>
        public HorizontalAlignment IsUseAutoSyncChanges
        {
            get => isUseAutoSyncChanges;
            set
            {
                isUseAutoSyncChanges = value;
                OnPropertyChanged(nameof(IsUseAutoSyncChanges));
            }
        }
        #endregion

        #region Action
        public ICommand ActionCloseCodeContext => new DelegateCommand(() => CloseCodeContext());

        /// <summary>
        /// Publishes the current toggle alignment to the chat listener as an UpdateFileStatus
        /// event; nothing in the method is awaited.
        /// </summary>
        private async void CloseCodeContext()
        {
            _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs("Hello", ChatEventType.UpdateFileStatus, IsUseAutoSyncChanges));
        }
        #endregion

        #region Supprort
        /// <summary>
        /// Flips the toggle and persists it. From Right it moves to Left with the "#93a2ba" brush
        /// and saves Left's integer value; from any other value it becomes Right with "#3B82F6".
        /// </summary>
        private async void SwitchButton()
        {
            if (IsUseAutoSyncChanges == HorizontalAlignment.Right)
            {
                IsUseAutoSyncChanges = HorizontalAlignment.Left;
                AutoSyncChangesBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93a2ba"));
            }
            else
            {
                IsUseAutoSyncChanges = HorizontalAlignment.Right;
                AutoSyncChangesBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));
            }
            _codeContextService.SaveAutoSync((int)IsUseAutoSyncChanges);
        }

        /// <summary>
        /// Chooses the brush from the current alignment without changing it: Right gets "#3B82F6"
        /// and anything else gets "#93a2ba", the same pairing SwitchButton uses.
        /// </summary>
        private async void LoadAutoSyncState()
        {

            if (IsUseAutoSyncChanges == HorizontalAlignment.Right)
            {
                AutoSyncChangesBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3B82F6"));
            }
            else
            {
                AutoSyncChangesBackground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93a2ba"));
            }
        }

        #endregion
        #endregion

        #region Message Properties & Action
        /// <summary>
        /// Info banner visibility; ApplyIndex shows it for three seconds, and CloseMessage hides
        /// it.
        /// </summary>
        public Visibility ShowMessage
        {
            get => _showMessage;
            set
            {
                _showMessage = value;
                OnPropertyChanged(nameof(ShowMessage));
            }
        }

        /// <summary>
        /// Success banner visibility, shown for two seconds after files are removed.
        /// </summary>
        public Visibility ShowMessageSuccess
        {
            get => _showMessageSuccess;
            set
            {
                _showMessageSuccess = value;
                OnPropertyChanged(nameof(ShowMessageSuccess));
            }
        }

        /// <summary>
        /// Loading icon, visible from the start of an index run with selected files until three
        /// seconds after the results are applied.
        /// </summary>
        public Visibility IconLoadingNeverVisibility
        {
            get => _iconLoadingNeverVisibility;
            set
            {
                _iconLoadingNeverVisibility = value;
                OnPropertyChanged(nameof(IconLoadingNeverVisibility));
            }
        }

        /// <summary>
        /// Text shared by the info and success banners.
        /// </summary>
        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        #endregion

        #region Action Button Indexing
        /// <summary>
        /// The command parameter is ignored and the returned task is discarded, so errors surface
        /// only through the catch inside ApplyIndex.
        /// </summary>
        public ICommand ActionApplyIndex => new DelegateCommand((buttonName) => ApplyIndex());

        /// <summary>
        /// Returns true at once when another run holds the guard. The finally block of the run that
        /// took the guard releases it, including after an exception.
        /// </summary>
        private async Task<bool> ApplyIndex()
        {
            if (isIndexing)
            {
                return true;
            }
            isIndexing = true;
            try
            {
                // Short pause before the selection is read.
                await Task.Delay(300);
                List<SolutionItemModel> selectedFiles = SolutionModel.GetAllSelectedItems();

                //1. Publish event to chat UI
                if (selectedFiles.Count > 0)
                {
                    _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.CodeContextBeginAppyIndex));
                    IconLoadingNeverVisibility = Visibility.Visible;

                    Message = "We are indexing your file";
                    ShowMessage = Visibility.Visible;
                    await Task.Delay(3000);
                    ShowMessage = Visibility.Collapsed;

                }
                //2. Prepare new or update file Indexing
                SolutionFileStateModel resultIndex = await _codeContextService.IndexFile(selectedFiles.Adapt<List<FileModel>>(), ActionType.FromSettingPaged);

                var listFileSuccess = resultIndex.ListFileUnChange.Select(p => p.FullFilePath); //File is same: not index file again
                // Each removed file is marked not uploaded in the tree, and the list's count feeds
                // the success message.
                List<string> listFileRemove = resultIndex.ListFileRemove.Select(p => p.FullFilePath).ToList();
                foreach (string removedFile in listFileRemove)
                {
                    SolutionModel.SetItemUnUploaded(removedFile);
                }

                #region Handle Result
                // The same variable is reassigned to hold the failed paths.
                listFileSuccess = resultIndex.ListFileFailed.Select(p => p.FullFilePath);
                foreach (string failedFile in listFileSuccess)
                {
                    // Each failed file is marked in the tree with false, and a status record built
                    // from its path is serialized to JSON and queued as failed.
                    SolutionModel.SetItemUnUploaded(failedFile, false);


                    ContextIndexedSocketResponse contextIndexed = new ContextIndexedSocketResponse(failedFile);
                    await _codeContextService.UpdateIndexedStatusQueue(Newtonsoft.Json.JsonConvert.SerializeObject(contextIndexed), false);

                }

                listFileSuccess = resultIndex.ListFileSuccess.Select(p => p.FullFilePath);
                foreach (string fileSuccess in listFileSuccess)
                {
                    // Each successful file is marked uploaded in the tree.
                    SolutionModel.SetItemUploaded(fileSuccess);
                }
                #endregion

                //3. Publish event to chat UI
                _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.CodeContextAppyIndex));
                // If the service reports 2 removed files, the banner reads "Remove  2 file(s)
                // successfully" for two seconds, then a CodeContextRemoveFile event is published.
                if (listFileRemove.Count > 0)
                {
                    Message = "Remove  " + listFileRemove.Count.ToString() + " file(s) successfully";

                    ShowMessageSuccess = Visibility.Visible;
                    await Task.Delay(2000);
                    ShowMessageSuccess = Visibility.Collapsed;

                    _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.CodeContextRemoveFile));
                }
                await Task.Delay(3000);
                IconLoadingNeverVisibility = Visibility.Collapsed;
                // Tells bindings the tree changed so the views refresh their status markers.
                OnPropertyChanged(nameof(SolutionModel));
                return true;
            }
            catch (Exception e)
            {
                // The inherited handler reports the error, and the method then returns false.
                ExceptionHandler(e);
                return false;
            }
            finally
            {
                isIndexing = false;
            }
        }
        #endregion

        #region Action Handler Data

        public event EventHandler<ConversationHistoryEventArgs> EventPublished;
        /// <summary>
        /// Handles status events: LoadSolution rebuilds the tree, AutoSync runs an automatic index
        /// with an empty file list, and IndexFileSuccess or IndexFileFailed update a single file.
        /// Any other event type is ignored.
        /// </summary>
        private async void HandleEventUpdateFileStatus(object? sender, CodeContextEventArgs e)
        {
            switch (e.EventType)
            {
                case CodeContextEventType.LoadSolution:
                    LoadSolution();
                    break;
                case CodeContextEventType.AutoSync:
                    await _codeContextService.IndexFile(new List<FileModel>(), ActionType.FromSettingAuto);
                    break;
                case CodeContextEventType.IndexFileSuccess:
                    // The brackets are stripped only for deserialization, which supplies
                    // Metadata.FilePath; the unmodified e.Data is what gets queued.
                    ContextIndexedSocketResponse context = Newtonsoft.Json.JsonConvert.DeserializeObject<ContextIndexedSocketResponse>(Regex.Replace(e.Data, patternContent, string.Empty));
                    await _codeContextService.UpdateIndexedStatusQueue(e.Data, true);
                    SolutionModel.SetItemUploaded(context.Metadata.FilePath);
                    break;
                case CodeContextEventType.IndexFileFailed:
                    ContextIndexedSocketResponse error = Newtonsoft.Json.JsonConvert.DeserializeObject<ContextIndexedSocketResponse>(Regex.Replace(e.Data, patternContent, string.Empty));
                    await _codeContextService.UpdateIndexedStatusQueue(e.Data, false);
                    // Mirrors the success case, but queues the record as failed and marks the file
                    // not uploaded, passing false.
                    SolutionModel.SetItemUnUploaded(error.Metadata.FilePath, false);
                    break;
            }
        }

        #endregion

        #region HideMessage

        public ICommand CloseMessage_Click => new DelegateCommand(() => CloseMessage());

        /// <summary>
        /// Hides only the info banner; the success banner is left as it is.
        /// </summary>
        private async void CloseMessage()
        {
            ShowMessage = Visibility.Collapsed;
        }
        #endregion
        #region Preview File in PreviewButton
        /// <summary>
        /// Bound with a SolutionItemModel parameter; null and non-file nodes are ignored.
        /// </summary>
        public ICommand OpenFileCommand => new DelegateCommand<SolutionItemModel>(OpenFileAction);

        private void OpenFileAction(SolutionItemModel item)
        {
            if (item?.IsFile == true)
            {
                PreviewFile(item.FilePath);
            }
        }

        #region external function
        /// <summary>
        /// Starts a process for the file path; any exception is caught and ignored, so a failed
        /// open leaves the UI unchanged.
        /// </summary>
        private void PreviewFile(string filePath)
        {
            try
            {
                System.Diagnostics.Process.Start(filePath);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion


        #region Call portapty when notifypropertychanged
        /// <summary>
        /// Raises PropertyChanged for the named property; every setter in this class goes through
        /// here.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion


    }
}
