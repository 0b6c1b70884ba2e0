using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Const;
using Norlelio.Docify.Application.Data.Entity.CodeContext;
using Norlelio.Docify.Application.Data.Entity.CodeContextDeleteFile;
using Norlelio.Docify.Application.Data.Entity.CodeContextFileUpload;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.Common.UseCase;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{
    /// <summary>
    /// The code context (server-side index) of the open solution. codeContext.json keeps, per file
    /// and keyed by its lower-case full path, the hash and size last uploaded, the workspace it was
    /// uploaded with, its state (uploaded and waiting, indexed, or failed with a message) and the
    /// symbols the server found in it. Every instance shares the one storage object Unity gives
    /// them, so the state is read and written under one static lock.
    /// </summary>
    public class CodeContextService : CommonService, ICodeContextUseCase
    {
        private const string CurrentFile = "@current_file";
        private const string SelectedCode = "@selected_code";
        private static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".cs", ".csx", ".vb", ".fs", ".fsx", ".fsi", ".c", ".h", ".cpp", ".cc", ".cxx", ".hpp", ".hh", ".hxx", ".inl", ".idl",
            ".py", ".pyi", ".js", ".jsx", ".mjs", ".cjs", ".ts", ".tsx", ".vue", ".svelte", ".java", ".kt", ".kts", ".scala", ".groovy", ".gradle",
            ".go", ".rs", ".rb", ".php", ".swift", ".m", ".mm", ".dart", ".lua", ".pl", ".pm", ".r", ".sql", ".ps1", ".psm1", ".psd1",
            ".sh", ".bash", ".bat", ".cmd", ".cmake", ".proto", ".graphql", ".tf", ".xaml", ".xml", ".json", ".yaml", ".yml", ".toml", ".ini",
            ".config", ".props", ".targets", ".csproj", ".vbproj", ".fsproj", ".vcxproj", ".html", ".htm", ".cshtml", ".vbhtml", ".razor",
            ".aspx", ".ascx", ".css", ".scss", ".sass", ".less", ".md", ".txt"
        };
        private static readonly HashSet<string> AllowedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Dockerfile", "Makefile", "Jenkinsfile", ".editorconfig", ".gitignore"
        };
        private static readonly object _Sync = new object();
        private static readonly ConcurrentQueue<UpdateFileData> _IndexedQueue = new ConcurrentQueue<UpdateFileData>();
        private static HashSet<string> _KnownKeys;
        private static string _WorkingFolder;
        private static bool _WorkingFolderKnown;
        private static int _Uploading;

        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _AlratraRepository;
        private readonly ILogin _Login;
        private readonly ICommonUseCase _CommonUseCase;

        public CodeContextService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository AlratraRepository, ILogin login, ICommonUseCase commonUseCase)
        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _AlratraRepository = AlratraRepository;
            _Login = login;
            _CommonUseCase = commonUseCase;
        }

        /// <summary>
        /// A stored file: the FileModel fields plus what is needed to delete it and to offer its
        /// symbols as @-mentions.
        /// </summary>
        private sealed class IndexedFile : FileModel
        {
            public string WorkspacePath { get; set; }
            public List<Context> Contexts { get; set; }
        }

        /// <summary>
        /// Uploads the files whose content changed since they were last indexed and reports each
        /// file's outcome. index: only files already in the code context (a saved file that was
        /// never ticked is ignored). Retry: the given files, even unchanged. FromSettingPaged: the
        /// ticked files, and the workspace's stored files no longer ticked are deleted.
        /// FromSettingAuto: the given files, or every stored file of the workspace when none is
        /// given. A stored file gone from disk is deleted. Throws ER_00000 when there is work to
        /// do and no user is signed in.
        /// </summary>
        public async Task<SolutionFileStateModel> IndexFile(List<FileModel> files, ActionType actionType)
        {
            var result = new SolutionFileStateModel();
            var stored = Snapshot();
            var requested = (files ?? new List<FileModel>()).Where(p => !string.IsNullOrWhiteSpace(p?.FullFilePath))
                .GroupBy(p => Key(p.FullFilePath)).ToDictionary(p => p.Key, p => p.First().FullFilePath);
            var targets = requested;
            if (actionType == ActionType.index)
                targets = requested.Where(p => stored.ContainsKey(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            else if (actionType == ActionType.FromSettingAuto && requested.Count == 0)
                targets = stored.Where(p => InWorkspace(p.Value)).ToDictionary(p => p.Key, p => p.Value.FullFilePath);
            var removals = actionType != ActionType.FromSettingPaged ? new List<IndexedFile>()
                : stored.Where(p => InWorkspace(p.Value) && !requested.ContainsKey(p.Key)).Select(p => p.Value).ToList();
            if (targets.Count == 0 && removals.Count == 0) return result;
            if (await _Login.CurrentUserCredential(false) == null) throw new DomainException("ER_00000", "Please sign in to index your code.");

            foreach (var target in targets)
            {
                stored.TryGetValue(target.Key, out var entry);
                if (!File.Exists(target.Value))
                {
                    if (entry != null) removals.Add(entry);
                    else result.ListFileFailed.Add(Failed(target.Value, "File not found."));
                }
                else if (!IsAllowed(target.Value))
                {
                    result.ListFileFailed.Add(Failed(target.Value, "This file type can't be indexed."));
                }
                else
                {
                    await IndexOne(target.Value, entry, actionType, result);
                }
            }
            foreach (var group in removals.GroupBy(p => p.WorkspacePath ?? string.Empty))
            {
                if (await DeleteRemote(group.ToList())) result.ListFileRemove.AddRange(group.Select(ToModel));
            }
            return result;
        }

        /// <summary>
        /// Takes an EMBEDDING_SUCCESS / EMBEDDING_FAILURE payload: a JSON array of results (or one
        /// bare result) with metadata.filePath, data.embedded.contexts and data.error/errorMsg.
        /// Marks each known file indexed with its symbols, or failed with the error text. Results
        /// for files the code context doesn't hold are ignored; nothing is thrown.
        /// </summary>
        public Task UpdateIndexedStatusQueue(string socketResponse, bool isIndexSuccess)
        {
            if (string.IsNullOrWhiteSpace(socketResponse)) return Task.CompletedTask;
            _IndexedQueue.Enqueue(new UpdateFileData(socketResponse, isIndexSuccess));
            try
            {
                lock (_Sync)
                {
                    var files = ReadFiles();
                    var changed = false;
                    while (_IndexedQueue.TryDequeue(out var data))
                    {
                        foreach (var item in ParseIndexed(data.FileIndexedDataResponse))
                        {
                            changed |= ApplyIndexed(files, item, data.IsIndexSuccess);
                        }
                    }
                    if (changed) WriteFiles(files);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes a file, or every file under a folder, from the code context on the server and
        /// then from storage. Unknown paths return at once without reading storage (the caller
        /// sends every file deleted or renamed in the project folders); a removal the server
        /// refuses keeps the entry, so a later sync tries again. Nothing is thrown.
        /// </summary>
        public async Task Delete(string fullFilePath)
        {
            if (string.IsNullOrWhiteSpace(fullFilePath)) return;
            var key = Key(fullFilePath);
            bool Matches(string storedKey) => storedKey == key || storedKey.StartsWith(key + "\\", StringComparison.Ordinal);
            var known = _KnownKeys;
            if (known != null && !known.Any(Matches)) return;
            try
            {
                var files = Snapshot().Where(p => Matches(p.Key)).Select(p => p.Value).ToList();
                foreach (var group in files.GroupBy(p => p.WorkspacePath ?? string.Empty))
                {
                    await DeleteRemote(group.ToList());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every stored file of the workspace, failed ones included (Indexed and IsFailed tell
        /// them apart), so the panel keeps them ticked. Completes synchronously: the panel reads
        /// it with .Result on the UI thread.
        /// </summary>
        public Task<List<FileModel>> GetListFileIndexeds()
        {
            return Task.FromResult(Snapshot().Values.Where(InWorkspace).Select(ToModel).ToList());
        }

        public Task<List<FileModel>> GetListFileIndexErrors(string fileName)
        {
            var errors = Snapshot().Values.Where(p => p.IsFailed && InWorkspace(p))
                .Where(p => string.IsNullOrWhiteSpace(fileName)
                    || (p.FileName ?? string.Empty).IndexOf(fileName.Trim(), StringComparison.OrdinalIgnoreCase) >= 0
                    || p.FullFilePath.IndexOf(fileName.Trim(), StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(ToModel).ToList();
            return Task.FromResult(errors);
        }

        /// <summary>
        /// Syncing while an IndexFile upload runs, else Synced, or None when the workspace has no
        /// file in the code context.
        /// </summary>
        public SyncUploadState SyncUploadStateCodeContext()
        {
            if (_Uploading > 0) return SyncUploadState.Syncing;
            return Snapshot().Values.Any(InWorkspace) ? SyncUploadState.Synced : SyncUploadState.None;
        }

        /// <summary>
        /// None with no file; Syncing while an upload runs or an uploaded file awaits its index
        /// result; else Failed if any file failed, otherwise Indexed.
        /// </summary>
        public SyncIndexState SyncStateIndexCodeContext()
        {
            var files = Snapshot().Values.Where(InWorkspace).ToList();
            if (files.Count == 0) return SyncIndexState.None;
            if (_Uploading > 0 || files.Any(p => !p.Indexed && !p.IsFailed)) return SyncIndexState.Syncing;
            return files.Any(p => p.IsFailed) ? SyncIndexState.Failed : SyncIndexState.Indexed;
        }

        public AutoSyncType GetAutoSyncState()
        {
            lock (_Sync)
            {
                try
                {
                    _LocalStorage.Load();
                    if (_LocalStorage.Exists(StorageKeyConstaint.CODE_CONTEXT_AUTO_SYNC))
                    {
                        var value = _LocalStorage.Get<int>(StorageKeyConstaint.CODE_CONTEXT_AUTO_SYNC);
                        if (System.Enum.IsDefined(typeof(AutoSyncType), value)) return (AutoSyncType)value;
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
                {
                }
                return AutoSyncType.none;
            }
        }

        public void SaveAutoSync(int autoSyncType)
        {
            lock (_Sync)
            {
                _LocalStorage.Load();
                _LocalStorage.Store(StorageKeyConstaint.CODE_CONTEXT_AUTO_SYNC, autoSyncType);
                _LocalStorage.Persist();
            }
        }

        public Task<bool> IsAllowFileType(string fileName)
        {
            return Task.FromResult(IsAllowed(fileName));
        }

        /// <summary>
        /// The solution folder, sent as workspacePath with uploads and deletes and used to limit
        /// lists and states to this solution. Kept in storage too, for instances of a later session
        /// that start before a solution is opened.
        /// </summary>
        public void SetWorkingFolder(string folderPath)
        {
            var folder = string.IsNullOrWhiteSpace(folderPath) ? null : folderPath.Trim().TrimEnd('\\', '/');
            lock (_Sync)
            {
                _WorkingFolder = folder;
                _WorkingFolderKnown = true;
                try
                {
                    _LocalStorage.Load();
                    if (folder == null) _LocalStorage.Remove(StorageKeyConstaint.CODE_CONTEXT_WORKING_FOLDER);
                    else _LocalStorage.Store(StorageKeyConstaint.CODE_CONTEXT_WORKING_FOLDER, folder);
                    _LocalStorage.Persist();
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// The @-mention list: "@current_file" and "@selected_code" when asked for, then every
        /// symbol of the workspace's indexed files, keeping those whose name contains textSearch.
        /// </summary>
        public Task<List<SearchCodeContextModel>> GetListCodeContext(string textSearch, bool isShowCurrentFile, bool isShowSelectedCode)
        {
            var list = new List<SearchCodeContextModel>();
            if (isShowCurrentFile) list.Add(new SearchCodeContextModel { UniqueName = CurrentFile });
            if (isShowSelectedCode) list.Add(new SearchCodeContextModel { UniqueName = SelectedCode });
            list.AddRange(Symbols());
            var text = (textSearch ?? string.Empty).Trim().TrimStart('@');
            if (text.Length > 0) list = list.Where(p => p.UniqueName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return Task.FromResult(list);
        }

        /// <summary>
        /// The symbol whose UniqueName is name ("@" added if missing; trailing punctuation typed
        /// after the mention is ignored), or null. "@current_file" and "@selected_code" give null.
        /// </summary>
        public Task<SearchCodeContextModel> GetCodeContext(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return Task.FromResult<SearchCodeContextModel>(null);
            name = name.Trim();
            if (!name.StartsWith("@")) name = "@" + name;
            var trimmed = name.TrimEnd('.', ',', ';', ':', '!', '?', ')', ']', '}', '\'', '"');
            var symbols = Symbols();
            var match = symbols.FirstOrDefault(p => p.UniqueName == name) ?? symbols.FirstOrDefault(p => p.UniqueName == trimmed);
            return Task.FromResult(match);
        }

        /// <summary>
        /// Applies the user's edit of the chat message to the marked spans ([StartPos, EndPos) in
        /// OldHumanMessage). The edit is what lies between the common prefix and suffix of the two
        /// messages. Spans after it move by the change in length; a span the edit cuts into leaves
        /// the list and what remains of its text leaves the message. MarkedTexts is updated in
        /// place; Message is the resulting message.
        /// </summary>
        public MessageMarkedText UpdateMarkIndexText(MessageMarkedText messageMarkedText)
        {
            if (messageMarkedText == null) return null;
            var oldText = messageMarkedText.OldHumanMessage ?? string.Empty;
            var newText = messageMarkedText.NewHumanMessage ?? string.Empty;
            var marks = messageMarkedText.MarkedTexts;
            if (marks == null || marks.Count == 0 || oldText == newText)
            {
                messageMarkedText.Message = newText;
                return messageMarkedText;
            }

            int shortest = Math.Min(oldText.Length, newText.Length), prefix = 0, suffix = 0;
            while (prefix < shortest && oldText[prefix] == newText[prefix]) prefix++;
            while (suffix < shortest - prefix && oldText[oldText.Length - 1 - suffix] == newText[newText.Length - 1 - suffix]) suffix++;
            int editEnd = oldText.Length - suffix, delta = newText.Length - oldText.Length;

            var cuts = new List<int[]>();
            var cutMarks = new List<MarkedText>();
            foreach (var mark in marks)
            {
                int start = Math.Max(0, Math.Min(mark.StartPos, oldText.Length));
                int end = Math.Max(start, Math.Min(mark.EndPos, oldText.Length));
                if (end <= prefix) continue;
                if (start >= editEnd)
                {
                    mark.StartPos += delta;
                    mark.EndPos += delta;
                    continue;
                }
                // Ranges of the new message still holding the span's text, on each side of the edit.
                if (start < prefix) cuts.Add(new[] { start, prefix });
                if (end > editEnd) cuts.Add(new[] { editEnd + delta, end + delta });
                cutMarks.Add(mark);
            }
            marks.RemoveAll(cutMarks.Contains);

            var merged = new List<int[]>();
            foreach (var cut in cuts.OrderBy(p => p[0]))
            {
                if (merged.Count > 0 && cut[0] <= merged[merged.Count - 1][1])
                    merged[merged.Count - 1][1] = Math.Max(merged[merged.Count - 1][1], cut[1]);
                else
                    merged.Add(cut);
            }
            var message = new StringBuilder(newText);
            for (var i = merged.Count - 1; i >= 0; i--)
            {
                message.Remove(merged[i][0], merged[i][1] - merged[i][0]);
            }
            foreach (var mark in marks)
            {
                var removed = merged.Where(p => p[1] <= mark.StartPos).Sum(p => p[1] - p[0]);
                mark.StartPos -= removed;
                mark.EndPos -= removed;
            }
            messageMarkedText.Message = message.ToString();
            return messageMarkedText;
        }

        private async Task IndexOne(string path, IndexedFile entry, ActionType actionType, SolutionFileStateModel result)
        {
            var file = new IndexedFile
            {
                FileName = FileNameOf(path),
                FullFilePath = path,
                WorkspacePath = WorkingFolder ?? Path.GetDirectoryName(path),
                Contexts = entry?.Contexts
            };
            try
            {
                var content = await Task.Run(() => HashFile(path)).ConfigureAwait(false);
                file.FileSize = content.Size;
                file.FileHash = content.Hash;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                result.ListFileFailed.Add(Failed(path, e.Message));
                return;
            }
            // A save of an unchanged file that is still waiting for its index result is not sent
            // again; the sync and setting actions do send it, so a lost result can be recovered.
            if (entry != null && entry.FileHash == file.FileHash && actionType != ActionType.Retry
                && (entry.Indexed || (actionType == ActionType.index && !entry.IsFailed)))
            {
                result.ListFileUnChange.Add(ToModel(entry));
                return;
            }

            var key = Key(path);
            Update(all => all[key] = file);
            string error;
            Interlocked.Increment(ref _Uploading);
            try
            {
                error = await Upload(file);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                Interlocked.Decrement(ref _Uploading);
            }
            if (error == null)
            {
                result.ListFileSuccess.Add(ToModel(file));
                return;
            }
            Update(all =>
            {
                if (all.TryGetValue(key, out var current) && current.FileHash == file.FileHash && !current.Indexed)
                {
                    current.IsFailed = true;
                    current.ErrorMessage = error;
                }
            });
            file.IsFailed = true;
            file.ErrorMessage = error;
            result.ListFileFailed.Add(ToModel(file));
        }

        /// <summary>
        /// GenerateSAS, then the upload itself. Returns null on success, else the error text.
        /// </summary>
        private async Task<string> Upload(IndexedFile file)
        {
            var sasRequest = new GenerateSASRequest
            {
                FileName = file.FileName,
                WorkspacePath = file.WorkspacePath,
                FileSize = file.FileSize,
                LocalPath = file.FullFilePath,
                Os = "Win32",
                FileHash = file.FileHash
            };
            var sas = await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.GenerateSAS(sasRequest, new GenerateSASHeader(credential)));
            if (sas?.Status != 200) return ErrorText(sas, "Can't prepare the upload");

            var upload = await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.CodeContextUploadFile(new CodeContextFileUploadRequest(),
                new CodeContextFileUploadHeader(credential, file.FileName, file.WorkspacePath, file.FileHash, file.FullFilePath),
                new Dictionary<string, string> { { file.FileName, file.FullFilePath } }));
            return upload?.Status == 200 ? null : ErrorText(upload, "Upload failed");
        }

        /// <summary>
        /// Deletes files of one workspace in one request and drops them from storage once the
        /// server agrees.
        /// </summary>
        private async Task<bool> DeleteRemote(List<IndexedFile> files)
        {
            var request = new CodeContextDeleteFileRequest(files.Select(p => p.FullFilePath).ToArray(), files[0].WorkspacePath);
            var response = await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.CodeContextDeleteFile(request, new CodeContextDeleteFileHeader(credential)));
            if (response?.Status != 200) return false;
            Update(all => files.ForEach(p => all.Remove(Key(p.FullFilePath))));
            return true;
        }

        private static IEnumerable<JObject> ParseIndexed(string json)
        {
            JToken token;
            try
            {
                token = JToken.Parse(json);
            }
            catch (JsonException)
            {
                return Enumerable.Empty<JObject>();
            }
            IEnumerable<JToken> items = token is JArray array ? array.Children() : new[] { token };
            return items.SelectMany(p => p.Type == JTokenType.String ? ParseIndexed((string)p) : p is JObject item ? new[] { item } : Enumerable.Empty<JObject>());
        }

        private bool ApplyIndexed(Dictionary<string, IndexedFile> files, JObject item, bool isIndexSuccess)
        {
            var data = item["data"] as JObject;
            var embedded = data?["embedded"] as JObject;
            var entry = FindEntry(files, Text(item.SelectToken("metadata.filePath")) ?? Text(embedded?["local_file_path"]));
            if (entry == null) return false;
            if (isIndexSuccess)
            {
                entry.Indexed = true;
                entry.IsFailed = false;
                entry.ErrorMessage = null;
                var contexts = ReadContexts(embedded?["contexts"]);
                if (contexts != null) entry.Contexts = contexts;
            }
            else
            {
                entry.Indexed = false;
                entry.IsFailed = true;
                entry.ErrorMessage = Text(data?["errorMsg"]) ?? Text(data?["error"]) ?? entry.ErrorMessage ?? "Indexing failed.";
            }
            return true;
        }

        /// <summary>
        /// The stored file for a path from the server: the same full path, else (a relative path)
        /// the file whose path ends with it, preferring the workspace's.
        /// </summary>
        private IndexedFile FindEntry(Dictionary<string, IndexedFile> files, string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            var key = Key(path);
            if (files.TryGetValue(key, out var entry)) return entry;
            var tail = "\\" + key.TrimStart('\\');
            return files.Where(p => p.Key.EndsWith(tail, StringComparison.Ordinal)).Select(p => p.Value)
                .OrderByDescending(InWorkspace).FirstOrDefault();
        }

        private static List<Context> ReadContexts(JToken token)
        {
            try
            {
                var contexts = (token as JArray)?.ToObject<List<Context>>()?.Where(p => p != null).ToList();
                // The symbols' code is not needed for @-mentions and would bloat the storage file.
                contexts?.ForEach(p => p.Code = null);
                return contexts;
            }
            catch
            {
                return null;
            }
        }

        private static string Text(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
            var text = token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }

        /// <summary>
        /// Every symbol of the workspace's indexed files as "@name", in file order. A name already
        /// taken becomes "@parent.name", then gets "_2", "_3"…, so each is unique and has no spaces
        /// (the chat finds mentions with @\S+).
        /// </summary>
        private List<SearchCodeContextModel> Symbols()
        {
            var result = new List<SearchCodeContextModel>();
            var used = new HashSet<string>(StringComparer.Ordinal) { CurrentFile, SelectedCode };
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var file in Snapshot().Values.Where(p => p.Contexts != null && InWorkspace(p)).OrderBy(p => p.FullFilePath, StringComparer.OrdinalIgnoreCase))
            {
                foreach (var context in file.Contexts.Where(p => p != null && !string.IsNullOrWhiteSpace(p.SymbolName)))
                {
                    if (!string.IsNullOrEmpty(context.SymbolId) && !seen.Add(context.SymbolId)) continue;
                    var name = "@" + NoSpace(context.SymbolName);
                    if (used.Contains(name) && !string.IsNullOrWhiteSpace(context.ParentName))
                        name = "@" + NoSpace(context.ParentName) + "." + NoSpace(context.SymbolName);
                    var unique = name;
                    for (var i = 2; !used.Add(unique); i++) unique = name + "_" + i;
                    result.Add(new SearchCodeContextModel { UniqueName = unique, SymbolId = context.SymbolId, FullFilePath = file.FullFilePath });
                }
            }
            return result;
        }

        private static string NoSpace(string text) => Regex.Replace(text.Trim(), @"\s+", "_");

        private string WorkingFolder
        {
            get
            {
                if (_WorkingFolderKnown) return _WorkingFolder;
                lock (_Sync)
                {
                    try
                    {
                        _LocalStorage.Load();
                        if (_LocalStorage.Exists(StorageKeyConstaint.CODE_CONTEXT_WORKING_FOLDER))
                            _WorkingFolder = _LocalStorage.Get<string>(StorageKeyConstaint.CODE_CONTEXT_WORKING_FOLDER);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
                    {
                    }
                    _WorkingFolderKnown = true;
                    return _WorkingFolder;
                }
            }
        }

        /// <summary>
        /// Whether a stored file belongs to the open solution; every file does while no working
        /// folder is known.
        /// </summary>
        private bool InWorkspace(IndexedFile file)
        {
            var folder = WorkingFolder;
            if (folder == null) return true;
            return string.Equals(file.WorkspacePath?.TrimEnd('\\', '/'), folder, StringComparison.OrdinalIgnoreCase)
                || Key(file.FullFilePath).StartsWith(Key(folder) + "\\", StringComparison.Ordinal);
        }

        private Dictionary<string, IndexedFile> Snapshot()
        {
            lock (_Sync)
            {
                return ReadFiles();
            }
        }

        private void Update(Action<Dictionary<string, IndexedFile>> change)
        {
            lock (_Sync)
            {
                var files = ReadFiles();
                change(files);
                WriteFiles(files);
            }
        }

        private Dictionary<string, IndexedFile> ReadFiles()
        {
            _LocalStorage.Load();
            Dictionary<string, IndexedFile> files = null;
            try
            {
                if (_LocalStorage.Exists(StorageKeyConstaint.CODE_CONTEXT_FILES))
                    files = _LocalStorage.Get<Dictionary<string, IndexedFile>>(StorageKeyConstaint.CODE_CONTEXT_FILES);
            }
            catch (JsonException)
            {
            }
            files = files ?? new Dictionary<string, IndexedFile>();
            _KnownKeys = new HashSet<string>(files.Keys);
            return files;
        }

        private void WriteFiles(Dictionary<string, IndexedFile> files)
        {
            _LocalStorage.Store(StorageKeyConstaint.CODE_CONTEXT_FILES, files);
            _LocalStorage.Persist();
            _KnownKeys = new HashSet<string>(files.Keys);
        }

        private static (long Size, string Hash) HashFile(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(stream);
                return (stream.Length, BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant());
            }
        }

        private static bool IsAllowed(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return false;
            var name = FileNameOf(fileName.Trim());
            if (name.EndsWith(".min.js", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".min.css", StringComparison.OrdinalIgnoreCase)) return false;
            if (AllowedNames.Contains(name)) return true;
            var dot = name.LastIndexOf('.');
            return dot >= 0 && AllowedExtensions.Contains(name.Substring(dot));
        }

        private static string Key(string path) => path.Trim().Replace('/', '\\').TrimEnd('\\').ToLowerInvariant();

        private static string FileNameOf(string path) => path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        private static string ErrorText(ResponseBase response, string text)
        {
            if (response == null) return "Please sign in to index your code.";
            return $"{text} ({(string.IsNullOrEmpty(response.Message) ? "status " + response.Status : response.Message)}).";
        }

        private static FileModel Failed(string path, string message)
        {
            return new FileModel { FileName = FileNameOf(path), FullFilePath = path, IsFailed = true, ErrorMessage = message };
        }

        private static FileModel ToModel(FileModel file)
        {
            return new FileModel
            {
                FileName = file.FileName,
                FullFilePath = file.FullFilePath,
                FileHash = file.FileHash,
                FileSize = file.FileSize,
                Indexed = file.Indexed,
                IsFailed = file.IsFailed,
                ErrorMessage = file.ErrorMessage
            };
        }
    }
}
