/*
 * Collects usage events in a process-wide queue and sends them in batches, forwards error reports
 * to two error endpoints, and keeps accepted generated code in local storage until it is submitted
 * one request per file. LogEvent feeds the queue and either calls SubmitLog directly or through a
 * timer it creates on first use; SubmitLog drains the queue under a semaphore so only one send
 * runs at a time. GitLogging and SubmitGitLogging share the stored record under a lock, and
 * SubmitGitLogging removes only what it sent, and only after a 200 response. Versions are read
 * once from the assembly and its manifest and stamped on each payload.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Const;
using Norlelio.Docify.Application.Data.Entity.ErorrLogging;
using Norlelio.Docify.Application.Data.Entity.EventLogging;
using Norlelio.Docify.Application.Data.Entity.GitLogging;
using Norlelio.Docify.Application.Data.Entity.SplunkErorrLogging;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Logging.Model;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ErrorEvent = Norlelio.Docify.Application.Data.Entity.ErorrLogging.LogEvent;

namespace Norlelio.Docify.Application.Services
{
    /// <summary>
    /// Usage events, error reports and the AI code the user accepted. Events wait in one queue
    /// shared by every instance of the process and go out in a batch when LogNumberSize are
    /// waiting, every IntervalSecondSendLog seconds, or on SubmitLog. Nothing is sent while no
    /// user is signed in: events wait and accepted code stays in storage. No method throws, since
    /// logging must never break the caller.
    /// </summary>
    public class LoggingService : CommonService, ILogging
    {
        /// <summary>
        /// Static, so every instance shares one queue; it is also the lock object that guards
        /// _Timer.
        /// </summary>
        private static readonly List<LogEventItem> _Queue = new List<LogEventItem>();
        /// <summary>
        /// Allows one SubmitLog at a time; a timer tick and a size-triggered send wait for each
        /// other instead of both taking batches.
        /// </summary>
        private static readonly SemaphoreSlim _SendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guards the whole read-modify-write of the GIT_LOGGING record, shared by all instances.
        /// </summary>
        private static readonly object _StorageLock = new object();
        /// <summary>
        /// Lazy, so the assembly and manifest are read once, on the first use of AppVersion or
        /// ReleasedVersion.
        /// </summary>
        private static readonly Lazy<string[]> _Versions = new Lazy<string[]>(ReadVersions);
        /// <summary>
        /// Created in LogEvent and cleared in StopPolling, both while holding the _Queue lock.
        /// </summary>
        private static Timer _Timer;
        private static string _WorkingFolder;
        /// <summary>
        /// Last non-empty ideVersion seen by LogEvent; SubmitGitLogging reports it as Device.
        /// </summary>
        private static string _IdeVersion;

        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _AlratraRepository;
        private readonly IUserUseCase _UserService;
        private readonly ILogin _Login;

        public LoggingService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository AlratraRepository, IUserUseCase userService, ILogin login)
        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _AlratraRepository = AlratraRepository;
            _UserService = userService;
            _Login = login;
        }

        private static string AppVersion => _Versions.Value[0];
        private static string ReleasedVersion => _Versions.Value[1];

        /// <summary>
        /// Queues one event stamped with the signed-in user, and starts the send timer if it is not
        /// running. A copy of other is kept, so the caller may reuse its dictionary.
        /// </summary>
        public async Task LogEvent(string ideVersion, string category, string eventName, Dictionary<string, object> other = null)
        {
            try
            {
                // An empty ideVersion keeps the previous value here, but the item's Device still
                // takes the argument as given, empty or not.
                if (!string.IsNullOrEmpty(ideVersion)) _IdeVersion = ideVersion;
                // EventId takes the first 8 bytes of a new Guid as a long and masks it with
                // long.MaxValue, clearing the sign bit so the id is never negative.
                var item = new LogEventItem
                {
                    EventId = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0) & long.MaxValue,
                    Event = eventName,
                    Feature = category,
                    Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    Other = other != null ? new Dictionary<string, object>(other) : new Dictionary<string, object>(),
                    AppVersion = AppVersion,
                    ReleasedVersion = ReleasedVersion,
                    Device = ideVersion
                };
                // With no user yet, SetUser leaves the user fields empty; SubmitLog fills them
                // from whoever is signed in at send time.
                SetUser(item, await CurrentUser());
                int count;
                lock (_Queue)
                {
                    _Queue.Add(item);
                    count = _Queue.Count;
                    // The timer is created once and only for a positive interval; with 0 or less,
                    // events leave only by batch size or an explicit SubmitLog. The callback drops
                    // the Task that SubmitLog returns.
                    if (_Timer == null && _VariableConfig.IntervalSecondSendLog > 0)
                    {
                        var period = TimeSpan.FromSeconds(_VariableConfig.IntervalSecondSendLog);
                        _Timer = new Timer(_ => SubmitLog(), null, period, period);
                    }
                }
                // Math.Max makes a LogNumberSize of 0 or less send on every event; with 10, the
                // tenth queued event triggers a send. The count is read inside the lock but
                // compared outside it, so two callers may both call SubmitLog; the semaphore makes
                // the second one find a smaller or empty queue.
                if (count >= Math.Max(1, _VariableConfig.LogNumberSize))
                {
                    await SubmitLog();
                }
            }
            catch
            {
                // Logging never fails its caller.
            }
        }

        public async Task LogError(ErrorModel error)
        {
            // A null report is ignored rather than sent.
            if (error == null) return;
            try
            {
                var logEvent = new ErrorEvent(error.Type.ToString(), error.Message, error.Detail, AppVersion, ReleasedVersion);
                // The request is built inside a function of the credential, so TryExecuteSignedIn
                // supplies the credential it gets from _Login.
                await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.ErrorLogging(new ErrorLoggingRequest(logEvent), new ErrorLoggingHeader(credential)));
            }
            catch
            {
            }
        }

        public async Task SplunkLogError(ErrorModel error)
        {
            if (error == null) return;
            try
            {
                var logEvent = new ErrorEvent(error.Type.ToString(), error.Message, error.Detail, AppVersion, ReleasedVersion);
                // Same event as LogError, sent to the second error endpoint.
                await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.SplunkErrorLogging(new SplunkErrorLoggingRequest(logEvent), new SplunkErrorLoggingHeader(credential)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds acceptedCode to the file's record in codeGenerated.json (GIT_LOGGING), which keeps
        /// it across restarts until SubmitGitLogging sends it.
        /// </summary>
        public async Task GitLogging(string filePath, string acceptedCode)
        {
            // Blank paths or blank code are ignored and nothing is stored.
            if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(acceptedCode)) return;
            try
            {
                // The record is reloaded inside the lock, so concurrent calls cannot overwrite
                // each other's additions.
                lock (_StorageLock)
                {
                    var records = ReadGitRecords();
                    // Paths match case-insensitively: "C:\A.cs" and "c:\a.cs" share one record,
                    // and the first stored spelling is kept.
                    var key = records.Keys.FirstOrDefault(p => string.Equals(p, filePath, StringComparison.OrdinalIgnoreCase)) ?? filePath;
                    if (!records.TryGetValue(key, out var codes))
                    {
                        records[key] = codes = new List<string>();
                    }
                    codes.Add(acceptedCode);
                    _LocalStorage.Store(StorageKeyConstaint.GIT_LOGGING, records);
                    _LocalStorage.Persist();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends every waiting event now. Events stay queued while no user is signed in.
        /// </summary>
        public async Task SubmitLog()
        {
            List<LogEventItem> batch;
            await _SendLock.WaitAsync();
            try
            {
                // Checked before the queue is touched, so with nobody signed in all events stay
                // queued; the return still releases the semaphore in finally.
                if (await _Login.CurrentUserCredential(false) == null) return;
                lock (_Queue)
                {
                    if (_Queue.Count == 0) return;
                    // The queue is copied and cleared under its lock, so events logged during the
                    // network call go into the next batch.
                    batch = new List<LogEventItem>(_Queue);
                    _Queue.Clear();
                }
                // A null user leaves the empty user fields of the batch unset.
                var user = await CurrentUser();
                // Events logged before sign-in get the user who is signed in now.
                foreach (var item in batch.Where(p => string.IsNullOrEmpty(p.UserId)))
                {
                    SetUser(item, user);
                }
                await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.BatchEvent(new EventLoggingRequest(batch), new EventLoggingHeader(credential)));
            }
            catch
            {
            }
            finally
            {
                // Released in finally, so early returns and exceptions never block later sends.
                _SendLock.Release();
            }
        }

        /// <summary>
        /// Sends one GitLoggingRequest per file with its accepted code, the number of non-empty
        /// lines accepted and the file's current content, then drops what was sent from storage
        /// (code accepted meanwhile stays). Relative paths are read under the working folder.
        /// </summary>
        public async Task SubmitGitLogging()
        {
            try
            {
                Dictionary<string, List<string>> records;
                lock (_StorageLock)
                {
                    // Only the snapshot is taken under the lock; the network call runs outside it,
                    // so GitLogging is not blocked meanwhile.
                    records = ReadGitRecords();
                }
                if (records.Count == 0 || await _Login.CurrentUserCredential(false) == null) return;

                var user = await CurrentUser();
                // One request per stored path; CommitContent is the file as it is now, or null
                // when it cannot be read. NumberLocAdded counts non-blank lines across all
                // accepted pieces: "a\n\n  b\n" splits into "a", "", "  b", "" and counts 2.
                var requests = records.Select(p => new GitLoggingRequest
                {
                    FilePath = p.Key,
                    AcceptedCode = p.Value,
                    CommitContent = ReadFile(p.Key),
                    Meta = new Meta
                    {
                        Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                        UserId = user?.Id,
                        JiraUsername = user?.Jira?.Username,
                        JiraProjectKey = user?.Jira?.ProjectKey,
                        JiraFsuId = user?.Jira?.FsuId.ToString(),
                        JiraFsuName = user?.Jira?.Fsu,
                        JiraGroupName = user?.Jira?.GroupName,
                        JiraGroupId = user?.Jira?.GroupId.ToString(),
                        Device = _IdeVersion,
                        AppVersion = AppVersion,
                        ReleasedVersion = ReleasedVersion,
                        NumberLocAdded = p.Value.Sum(code => code.Split('\n').Count(line => !string.IsNullOrWhiteSpace(line)))
                    }
                }).ToList();

                var response = await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry, credential => _AlratraRepository.GitLogging(requests, new GitLoggingHeader(credential)));
                // A null or non-200 response leaves storage unchanged, so the same code is sent
                // again on the next call.
                if (response?.Status != 200) return;

                lock (_StorageLock)
                {
                    // Read again because GitLogging may have appended code while the request was
                    // in flight.
                    var current = ReadGitRecords();
                    foreach (var sent in records)
                    {
                        if (!current.TryGetValue(sent.Key, out var codes)) continue;
                        // GitLogging only appends, so the sent code is the first entries; sending
                        // 2 when the record now holds 3 removes 2 and keeps the third. Math.Min
                        // covers a record that shrank.
                        codes.RemoveRange(0, Math.Min(sent.Value.Count, codes.Count));
                        if (codes.Count == 0) current.Remove(sent.Key);
                    }
                    // An emptied record removes the storage key instead of storing an empty
                    // dictionary.
                    if (current.Count == 0)
                        _LocalStorage.Remove(StorageKeyConstaint.GIT_LOGGING);
                    else
                        _LocalStorage.Store(StorageKeyConstaint.GIT_LOGGING, current);
                    _LocalStorage.Persist();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Synchronous; the completed Task only fits the interface.
        /// </summary>
        public Task SetClipboard(string text)
        {
            SingletonClipboard.Instance.SetStringValue(text);
            return Task.CompletedTask;
        }

        public Task<string> GetClipboard()
        {
            return Task.FromResult(SingletonClipboard.Instance.ClipboardValue);
        }

        /// <summary>
        /// Static, so ReadFile in every instance resolves relative paths against the last folder
        /// set here.
        /// </summary>
        public void SetWorkingFolder(string folderPath)
        {
            _WorkingFolder = folderPath;
        }

        /// <summary>
        /// Stops the send timer; the next LogEvent starts it again.
        /// </summary>
        public void StopPolling()
        {
            lock (_Queue)
            {
                // Held under the _Queue lock so it cannot race with LogEvent creating a new timer.
                _Timer?.Dispose();
                _Timer = null;
            }
        }

        /// <summary>
        /// The stored LOGIN_INFO of the signed-in user and profile; null when nobody is signed in.
        /// </summary>
        private async Task<UserInfoModel> CurrentUser()
        {
            try
            {
                // Any exception becomes null, which the callers treat the same as nobody being
                // signed in.
                return await _UserService.GetUserInfo();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites the item's user fields; the project's numeric ids are turned into strings,
        /// and a user without that block gets a null one.
        /// </summary>
        private static void SetUser(LogEventItem item, UserInfoModel user)
        {
            if (user == null) return;
            item.UserId = user.Id;
            item.UserGroupId = user.ProfileConfig?.UserGroupId;
            item.Jira = user.Jira == null ? null : new Jira
            {
                ProjectId = user.Jira.ProjectId.ToString(),
                ProjectKey = user.Jira.ProjectKey,
                Fsu = user.Jira.Fsu,
                FsuId = user.Jira.FsuId.ToString(),
                GroupId = user.Jira.GroupId.ToString(),
                GroupName = user.Jira.GroupName,
                Username = user.Jira.Username
            };
        }

        private Dictionary<string, List<string>> ReadGitRecords()
        {
            // Reloads before reading, so the last persisted state is used rather than a cached
            // one.
            _LocalStorage.Load();
            Dictionary<string, List<string>> records = null;
            try
            {
                if (_LocalStorage.Exists(StorageKeyConstaint.GIT_LOGGING))
                    records = _LocalStorage.Get<Dictionary<string, List<string>>>(StorageKeyConstaint.GIT_LOGGING);
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            return records ?? new Dictionary<string, List<string>>();
        }

        private static string ReadFile(string filePath)
        {
            try
            {
                // Rooted paths are used as they are; a relative path without a working folder is
                // resolved by the File API against the process's current directory.
                if (!Path.IsPathRooted(filePath) && !string.IsNullOrEmpty(_WorkingFolder))
                    filePath = Path.Combine(_WorkingFolder, filePath);
                // A missing or unreadable file gives null content instead of failing the whole
                // submission.
                return File.Exists(filePath) ? File.ReadAllText(filePath) : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// [app version, released version]: the assembly version, and the version in the
        /// extension.vsixmanifest next to it (the assembly version when there is none).
        /// </summary>
        private static string[] ReadVersions()
        {
            var assembly = typeof(LoggingService).Assembly;
            // The assembly version can be null, and then both versions stay null unless the
            // manifest supplies one.
            var appVersion = assembly.GetName().Version?.ToString();
            string released = null;
            try
            {
                // The manifest is looked up next to the loaded assembly; any failure here leaves
                // released null.
                var manifest = Path.Combine(Path.GetDirectoryName(assembly.Location), "extension.vsixmanifest");
                if (File.Exists(manifest))
                {
                    XNamespace ns = "http://schemas.microsoft.com/developer/vsx-schema/2011";
                    // Takes the Version attribute of the first Identity element in that namespace.
                    released = XDocument.Load(manifest).Descendants(ns + "Identity").FirstOrDefault()?.Attribute("Version")?.Value;
                }
            }
            catch
            {
            }
            // Element 0 is AppVersion and element 1 is ReleasedVersion, matching the two
            // properties above.
            return new[] { appVersion, released ?? appVersion };
        }
    }
}
