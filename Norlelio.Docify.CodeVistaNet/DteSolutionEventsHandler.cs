/*
 * Connects Visual Studio's DTE solution and document events to the code-context and logging
 * services and to the chat event broker. When a solution opens, both services are pointed at the
 * solution's folder. A FileSystemWatcher is then started under each project directory, descending
 * through solution folders to reach nested projects. Saved documents are indexed when auto sync is
 * on, and files deleted or renamed on disk are removed from the code context. Closing the solution
 * disposes the watchers, and the chat listener hears about these steps through
 * ChatEventListenHandler.
 */
using EnvDTE;
using EnvDTE80;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using Task = System.Threading.Tasks.Task;

namespace Norlelio.Docify.CodeVistaNet
{
    public class DteSolutionEventsHandler
    {
        /// <summary>
        /// The DTE event objects are kept in fields so they stay referenced while the handlers are
        /// attached; an event object that gets garbage-collected can stop raising events.
        /// </summary>
        private SolutionEvents _solutionEvents;
        private DocumentEvents _documentEvents;
        private readonly Dictionary<Project, ProjectItemsEvents> _projectItemsEvents;
        private readonly ILogging _loggingService;
        private readonly ICodeContextUseCase _codeContextService;
        private readonly ChatEventListenHandler _chatEventListenHandler;
        private DTE2 _dte;
        /// <summary>
        /// Holds one watcher per project directory, added by InitializeFileWatcher; all are
        /// disposed and the list emptied when the solution closes.
        /// </summary>
        private readonly List<FileSystemWatcher> _fileWatchers;

        /// <summary>
        /// Resolves its services through ServiceLocator, so ServiceLocatorSingleton.Initialize must
        /// have run first or Resolve fails on an unset container.
        /// </summary>
        public DteSolutionEventsHandler(DTE2 dte)
        {
            _projectItemsEvents = new Dictionary<Project, ProjectItemsEvents>();
            _fileWatchers = new List<FileSystemWatcher>();
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _codeContextService = ServiceLocator.Resolve<ICodeContextUseCase>();
            _chatEventListenHandler = ServiceLocator.Resolve<ChatEventListenHandler>();
            _dte = dte;

            _solutionEvents = _dte.Events.SolutionEvents;
            _solutionEvents.Opened += OnSolutionOpened;
            _solutionEvents.AfterClosing += OnSolutionClosed;
            _documentEvents = _dte.Events.DocumentEvents;
            _documentEvents.DocumentSaved += OnDocumentSaved;
            // A solution that was already open before this handler existed will not raise Opened.
            // The open handler is therefore run directly here, and SolutionOpened is sent a second
            // time after a delay.
            if (_dte.Solution.IsOpen)
            {
                OnSolutionOpened();
                PublishSolutionOpenedAfterDelay();
            }
        }

        /// <summary>
        /// Fire-and-forget: the constructor does not wait, and the second SolutionOpened event goes
        /// out 2000 ms later.
        /// </summary>
        private async void PublishSolutionOpenedAfterDelay()
        {
            await Task.Delay(2000);
            _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.SolutionOpened));
        }

        /// <summary>
        /// Picks the working folder. With a solution file such as C:\src\App\App.sln, both services
        /// get C:\src\App and watchers are set up. Without one, FullName is empty and the active
        /// project's directory is used instead; it may be null, and that branch starts no watchers.
        /// </summary>
        private void OnSolutionOpened()
        {
            var currentSolutionPath = _dte.Solution.FullName;
            string folderNameFromPath = Path.GetFileNameWithoutExtension(currentSolutionPath);

            if (!string.IsNullOrEmpty(currentSolutionPath))
            {
                string folderPath = Path.GetDirectoryName(currentSolutionPath);
                _loggingService.SetWorkingFolder(folderPath);
                _codeContextService.SetWorkingFolder(folderPath);
                // Only top-level entries are enumerated here; projects inside solution folders are
                // reached by the recursion in SubscribeToProjectItemEvents.
                foreach (Project project in _dte.Solution.Projects)
                {
                    SubscribeToProjectItemEvents(project);
                }
            }
            else
            {
                string activeProjectDirectory = GetActiveProjectDirectory();
                _loggingService.SetWorkingFolder(activeProjectDirectory);
                _codeContextService?.SetWorkingFolder(activeProjectDirectory);
            }

            _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.SolutionOpened));
        }

        private void SubscribeToProjectItemEvents(Project project)
        {
            // Projects without a file on disk have an empty FullName and get no watcher; a
            // solution folder passes this on to the projects it holds.
            if (!string.IsNullOrEmpty(project.FullName))
            {
                string projectPath = Path.GetDirectoryName(project.FullName);
                if (!string.IsNullOrEmpty(projectPath))
                {
                    InitializeFileWatcher(projectPath);
                }
            }
            else if (project.Kind == EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder)
            {
                foreach (ProjectItem item in project.ProjectItems)
                {
                    // Items in a solution folder that are not projects have a null SubProject and
                    // are skipped.
                    if (item.SubProject != null) SubscribeToProjectItemEvents(item.SubProject);
                }
            }
        }

        /// <summary>
        /// Only name and directory changes are watched, so editing a file's contents raises
        /// nothing. Creations are ignored because only Deleted and Renamed are subscribed.
        /// FileSystemWatcher raises these events on a thread-pool thread, not the UI thread.
        /// </summary>
        private void InitializeFileWatcher(string projectPath)
        {
            var watcher = new FileSystemWatcher
            {
                Path = projectPath,
                IncludeSubdirectories = true,
                Filter = "*.*", // Watch all files
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
            };

            watcher.Deleted += OnFileDeleted;
            watcher.Renamed += OnFileRenamed;

            watcher.EnableRaisingEvents = true;
            _fileWatchers.Add(watcher);
        }

        /// <summary>
        /// Disposing stops every watcher, and clearing the list lets the next opened solution start
        /// with none. The DTE event subscriptions stay in place.
        /// </summary>
        private void OnSolutionClosed()
        {
            foreach (var watcher in _fileWatchers)
            {
                watcher.Dispose();
            }
            _fileWatchers.Clear();
        }

        private void OnDocumentSaved(Document document)
        {
            // The DTE Document properties read below must be accessed on the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread(nameof(OnDocumentSaved));

            var file = new FileModel
            {
                FileName = document.Name,
                FullFilePath = document.FullName
            };

            // Only with auto sync on is the saved file indexed; the chat panel is told either way.
            if (_codeContextService.GetAutoSyncState() == AutoSyncType.button)
            {
                // The saved file is sent alone, as a one-item list, with ActionType.index.
                _codeContextService.IndexFile(new List<FileModel>() { file }, ActionType.index);
                _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.CodeContextBeginAutoSync));
            }
            else
            {
                _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(ChatEventType.SolutionOpened));
            }
        }

        /// <summary>
        /// Also fires for deleted directories, since DirectoryName is in the watcher's
        /// NotifyFilter; the path is passed to Delete unchanged. The ".TMP" test is case-sensitive,
        /// so "a.TMP" is skipped but "a.tmp" is removed from the context.
        /// </summary>
        private void OnFileDeleted(object sender, FileSystemEventArgs e)
        {
            // Handle file deletion
            var fullFilePath = e.FullPath;
            // Exclude temporary or system files
            if (fullFilePath.EndsWith(".TMP"))
            {
                return;
            }
            _codeContextService.Delete(fullFilePath);
            _chatEventListenHandler.PublishEvent(this, new ChatEventListenArgs(fullFilePath, ChatEventType.CodeContextDeleteFile));
        }

        /// <summary>
        /// Only the old path is removed from the code context; the new name is not indexed here.
        /// The rename is ignored when either path ends in ".TMP" or the old path contains '~'
        /// anywhere, as in C:\src\Foo~1.cs.
        /// </summary>
        private void OnFileRenamed(object sender, RenamedEventArgs e)
        {
            // Handle file renaming
            var oldPath = e.OldFullPath;
            if (e.FullPath.EndsWith(".TMP") || e.OldFullPath.EndsWith(".TMP") || oldPath.IndexOf('~') >= 0)
            {
                return;
            }

            _codeContextService.Delete(oldPath);
        }

        /// <summary>
        /// DTE indexes ProjectItem.FileNames from 1, so FileNames[1] is the item's first file. It
        /// is removed from the context only once it no longer exists on disk.
        /// </summary>
        private void OnProjectItemRemoved(ProjectItem projectItem)
        {
            string file = projectItem.FileNames[1];
            if (!System.IO.File.Exists(file))
            {
                _codeContextService.Delete(file);
            }
        }

        /// <summary>
        /// Returns the folder of the first entry in the DTE's active solution projects, or null
        /// when there is none or the lookup fails.
        /// </summary>
        public string GetActiveProjectDirectory()
        {
            ThreadHelper.ThrowIfNotOnUIThread(nameof(GetActiveProjectDirectory));
            // Get the active project
            var activeProject = GetActiveProject();

            // Check if there's an active project
            if (activeProject != null)
            {
                // Return the directory (folder path) of the active project
                return Path.GetDirectoryName(activeProject.FullName);
            }

            return null; // No active project
        }

        /// <summary>
        /// Any exception, including the UI-thread check throwing when called from another thread,
        /// is turned into a null result.
        /// </summary>
        private Project GetActiveProject()
        {
            try
            {
                ThreadHelper.ThrowIfNotOnUIThread(nameof(GetActiveProject));

                // ActiveSolutionProjects is typed as object, so a value that is not an Array
                // becomes null and yields no project.
                Array activeSolutionProjects = _dte.ActiveSolutionProjects as Array;
                if (activeSolutionProjects != null && activeSolutionProjects.Length > 0)
                {
                    return activeSolutionProjects.GetValue(0) as Project;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
    }
}
