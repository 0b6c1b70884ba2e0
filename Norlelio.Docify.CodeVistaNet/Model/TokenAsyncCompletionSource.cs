/*
 * Supplies inline code suggestions through the editor's async completion pipeline rather than as
 * completion list items. GetCompletionContextAsync waits out a 300 ms debounce, then
 * ExecuteCompletionLogicAsync looks up a cache keyed by the trimmed current line and its nearest
 * non-blank neighbours. On a miss it builds a request from the caret and the full document text on
 * the UI thread, calls the completion use case off it, and caches the returned text. The text is
 * then handed to the view's single InlineHintsTagger. Any edit that inserts non-blank text clears
 * the whole cache, which is guarded by the lock passed in with it.
 */
using Norlelio.Docify.Domain.Completions.Model;
using Norlelio.Docify.Domain.Completions.UseCase;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    public class TokenAsyncCompletionSource : IAsyncCompletionSource
    {
        private ITextView _textView;
        private readonly JoinableTaskFactory _joinableTaskFactory;
        /// <summary>
        /// Static, so each new instance overwrites it and every instance logs with the value from
        /// the most recently constructed one.
        /// </summary>
        private static string _ideVersion;
        private readonly Dictionary<string, CompletionCacheModel> _completionCache;
        private readonly object _cacheLock;
        /// <summary>
        /// Static and shared by all instances, so a trigger in any view cancels the pending delay
        /// of a request started in another.
        /// </summary>
        private static CancellationTokenSource _debounceTokenSource;
        private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private readonly ILogging _loggingService;
        private readonly ILogin _loginService;
        private readonly ICompletionUseCase _completionUseCase;

        public TokenAsyncCompletionSource(ITextView textView, JoinableTaskFactory joinableTaskFactory, Dictionary<string, CompletionCacheModel> completionCache, object cacheLock, string ideVersion, CancellationTokenSource cancellationTokenSource)
        {
            _textView = textView;
            _joinableTaskFactory = joinableTaskFactory;
            _ideVersion = ideVersion;
            _cacheLock = cacheLock;
            _completionCache = completionCache;
            _textView.TextBuffer.Changed += OnTextBufferChanged;
            _debounceTokenSource = cancellationTokenSource;

            _loggingService = ServiceLocator.Resolve<ILogging>();
            _loginService = ServiceLocator.Resolve<ILogin>();
            _completionUseCase = ServiceLocator.Resolve<ICompletionUseCase>();
        }



        public async Task<CompletionContext> GetCompletionContextAsync(IAsyncCompletionSession session, CompletionTrigger trigger, SnapshotPoint triggerLocation, SnapshotSpan applicableToSpan, CancellationToken token)
        {
            // A call within 300 ms of the previous one cancels that call's delay, and the earlier
            // call returns null. For example, triggers at 0, 100 and 250 ms leave only the third
            // to run, at about 550 ms.
            _debounceTokenSource?.Cancel();
            _debounceTokenSource = new CancellationTokenSource();
            var debouncedToken = _debounceTokenSource.Token;

            try
            {
                await Task.Delay(300, debouncedToken);
                // Only the delay observes the debounce token; from here on, only the session token
                // passed in can cancel the request.
                return await ExecuteCompletionLogicAsync(session, trigger, triggerLocation, applicableToSpan, token);
            }
            catch (TaskCanceledException)
            {
                return null;
            }
        }


        private async Task<CompletionContext> ExecuteCompletionLogicAsync(
            IAsyncCompletionSession session, CompletionTrigger trigger, 
            SnapshotPoint triggerLocation, SnapshotSpan applicableToSpan, 
            CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // The key has no caret column, so any trigger on the same line with the same
            // neighbouring lines reuses one entry.
            string key = GetCacheKey(triggerLocation);

            // A cache hit replays the stored suggestion and its event data without calling the
            // service, and returns null rather than an empty context. The cache is read under
            // _cacheLock, as OnTextBufferChanged clears it on the UI thread.
            CompletionCacheModel cachedCompletionContext;
            bool isCached;
            lock (_cacheLock)
            {
                isCached = _completionCache.TryGetValue(key, out cachedCompletionContext);
            }
            if (isCached)
            {
                await _joinableTaskFactory.SwitchToMainThreadAsync(token);
                AddInlineHints(triggerLocation, cachedCompletionContext.Text, _ideVersion, cachedCompletionContext.OtherData, token);
                return null;
            }

            // Whole seconds since the Unix epoch. It is logged as "profileId:requestId", for
            // example "p1:123", so two requests from one profile in the same second share an id.
            var requestId = (new DateTimeOffset(DateTime.UtcNow)).ToUnixTimeSeconds();
            DocifyCredentials userCredential = await _loginService.CurrentUserCredential(false);
            var profileId = userCredential.ProfileId;

            // The caret, options and snapshot of the view are read on the UI thread only.
            await _joinableTaskFactory.SwitchToMainThreadAsync(token);
            // Reads the caret and snapshot, so it runs after the switch to the main thread. When
            // it returns false, no request is sent and null is returned.
            if (IsAllowToGetCodeCompletion())
            {
                token.ThrowIfCancellationRequested();

                // The request is built on the UI thread, and the logging and service call run off
                // it; the token is checked before and after the call so a stale result is dropped.
                CompletionResponseModel completionResponse = await Task.Run(async () =>
                {
                    token.ThrowIfCancellationRequested();

                    // InitCompletionRequestModel reads the caret, options and snapshot, so it
                    // needs the main thread. Awaiting TaskScheduler.Default then moves the logging
                    // and the service call back to the thread pool.
                    await _joinableTaskFactory.SwitchToMainThreadAsync(token);
                    CompletionRequestModel completionRequest = InitCompletionRequestModel();
                    await TaskScheduler.Default;
                    var eventData = new Dictionary<string, object> { { "request_id", $"{profileId}:{requestId}" } };

                    _loggingService.LogEvent(_ideVersion, "AUTOCOMPLETE", "REQUEST_AUTOCOMPLETE_CODE", eventData);

                    var result = await _completionUseCase.GetCompletionAsync(completionRequest, token);
                    token.ThrowIfCancellationRequested();
                    return result;
                }, token);

                // An empty or missing suggestion is not cached, so the next trigger at the same
                // spot calls the service again.
                if (completionResponse == null || completionResponse.Data == null || string.IsNullOrEmpty(completionResponse.Data.Text))
                {
                    return null;
                }

                var responseEventData = new Dictionary<string, object> { { "request_id", $"{profileId}:{requestId}" }, { "rule_id", completionResponse.Data.RuleId } };

                // Written under _cacheLock, as OnTextBufferChanged clears under it.
                lock (_cacheLock)
                {
                    // The indexer replaces any entry already stored under the same key, so the
                    // latest suggestion for a line context wins.
                    _completionCache[key] = new CompletionCacheModel(completionResponse.Data.Text, responseEventData);
                }

                token.ThrowIfCancellationRequested();

                await _joinableTaskFactory.SwitchToMainThreadAsync(token);
                AddInlineHints(triggerLocation, completionResponse.Data.Text, _ideVersion, responseEventData, token);

                // An empty item array is returned because the suggestion is shown by the tagger,
                // not as list entries.
                return new CompletionContext(ImmutableArray<CompletionItem>.Empty);
            }

            return null;
        }
        private void AddInlineHints(SnapshotPoint triggerLocation, string suggestions, string ideVersion, Dictionary<string, object> otherData, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // The tagger is created on first use and kept in the view's property bag, so later
            // calls and cache replays update the same instance.
            var taggerQuickSuggestion = _textView.Properties.GetOrCreateSingletonProperty(() =>
            {
                return new InlineHintsTagger(_textView);
            });

            var snapshotSpans = new List<SnapshotSpan>();
            // A zero-length span at the trigger position marks where the suggestion is anchored.
            var span = new SnapshotSpan(triggerLocation.Snapshot, triggerLocation.Position, 0);
            snapshotSpans.Add(span);

            taggerQuickSuggestion.TriggerFromCompletionSource(true);
            taggerQuickSuggestion.UpdateSpans(snapshotSpans, suggestions, ideVersion, otherData, token);
        }

        public Task<object> GetDescriptionAsync(IAsyncCompletionSession session, CompletionItem item, CancellationToken token)
        {
            return Task.FromResult<object>(null);
        }

        public CompletionStartData InitializeCompletion(CompletionTrigger trigger, SnapshotPoint triggerLocation, CancellationToken token)
        {
            var triggerTrackingSpan = triggerLocation.Snapshot.CreateTrackingSpan(new SnapshotSpan(triggerLocation, 0), SpanTrackingMode.EdgeInclusive);
            SnapshotSpan currentWordSnapshotSpan = GetCurrentWordSpan(triggerLocation);

            // The applicable span runs from the start of the word under the caret up to the caret;
            // see GetCurrentWordSpan.
            return new CompletionStartData(CompletionParticipation.ProvidesItems, currentWordSnapshotSpan);
        }

        #region helper methods
        /// <summary>
        /// get cached key, which is a concat with string of formats "{lastNonEmptyLine}__{currentLine}__{nextNonEmptyLine}".
        /// </summary>
        /// <param name="triggerLocation"></param>
        /// <returns></returns>
        private string GetCacheKey(SnapshotPoint triggerLocation)
        {
            // Get the current line at the trigger location
            var currentLine = triggerLocation.GetContainingLine();
            // For example, with lines "int a = 1;", blank, "  var b", blank, "return b;" and the
            // trigger on "  var b", the key is "int a = 1;__var b__return b;". On the first line
            // the prefix part is empty, so the key starts with "__".
            string currentLineText = currentLine.GetText().Trim();

            // Get the non-empty line above the current line (with whitespace trimmed)
            var prevLine = GetNonEmptyLine(currentLine.Snapshot, currentLine.LineNumber - 1, -1);
            string prevLineText = prevLine?.GetText().Trim() ?? string.Empty;

            // Get the non-empty line below the current line (with whitespace trimmed)
            var nextLine = GetNonEmptyLine(currentLine.Snapshot, currentLine.LineNumber + 1, 1);
            string nextLineText = nextLine?.GetText().Trim() ?? string.Empty;

            // Concatenate the current line, the non-empty line above, and the non-empty line below 
            return prevLineText + "__" + currentLineText + "__" + nextLineText;
        }

        /// <summary>
        /// Gets the first non-empty line from the specified line number, moving in the specified direction.
        /// </summary>
        /// <param name="snapshot">The text snapshot to search in.</param>
        /// <param name="startLineNumber">The starting line number.</param>
        /// <param name="direction">The direction to search (-1 for up, 1 for down).</param>
        /// <returns>The first non-empty line, or null if not found.</returns>
        private ITextSnapshotLine GetNonEmptyLine(ITextSnapshot snapshot, int startLineNumber, int direction)
        {
            // The bounds stop the walk at either end of the snapshot. A start of -1 from the first
            // line, or LineCount from the last line, ends the loop at once and returns null.
            for (int i = startLineNumber; i >= 0 && i < snapshot.LineCount; i += direction)
            {
                var line = snapshot.GetLineFromLineNumber(i);
                if (!string.IsNullOrWhiteSpace(line.GetText()))
                {
                    return line;
                }
            }
            return null;
        }

        private void OnTextBufferChanged(object sender, TextContentChangedEventArgs e)
        {
            // Typing spaces or Enter, and deletions, whose NewText is empty, keep the cache. Any
            // change that inserts a non-whitespace character clears every entry for every key.
            foreach (var change in e.Changes)
            {
                // Only clear cache if the replacement is non-blank
                if (!string.IsNullOrWhiteSpace(change.NewText))
                {
                    lock (_cacheLock)
                    {
                        this._completionCache.Clear();
                    }
                    break; // No need to check further once a non-blank replacement is found.
                }
            }
        }

        /// <summary>
        /// get current word from cursor position
        /// </summary>
        /// <param name="triggerLocation"></param>
        /// <returns></returns>
        private SnapshotSpan GetCurrentWordSpan(SnapshotPoint triggerLocation)
        {
            ITextSnapshotLine currentLine = triggerLocation.GetContainingLine();

            SnapshotPoint start = triggerLocation;
            SnapshotPoint end = triggerLocation;
            // Walks left while the previous character is not whitespace and the line start has not
            // been reached. For "  foo.Ba" with the caret at the end, start stops at 'f', giving
            // "foo.Ba"; text after the caret is never included.
            while (start > currentLine.Start && !char.IsWhiteSpace((start - 1).GetChar()))
            {
                start -= 1;
            }

            return new SnapshotSpan(start, end);
        }

        /// <summary>
        /// Init completion request model with document and position.
        /// </summary>
        /// <returns></returns>
        private CompletionRequestModel InitCompletionRequestModel()
        {
            CompletionDocumentPositionModel completionPositionModel = GetCompletionDocumentPositionModel();
            // Offset is rebuilt from Line and Character, so it equals the caret position. For
            // example, a line starting at position 20 with character 5 gives 25.
            CompletionDocumentModel completionDocumentModel = new CompletionDocumentModel
            {
                TabSize = GetTabSize(),
                Position = completionPositionModel,
                Offset = GetOffsetFromPosition(completionPositionModel.Line, completionPositionModel.Character),
                CompletePrefix = GetTextPrefixOrSuffix(isPrefix: true),
                CompleteSuffix = GetTextPrefixOrSuffix(isPrefix: false),
            };

            return new CompletionRequestModel()
            {
                Path = GetFilePath(),
                Multiline = true,
                Document = completionDocumentModel
            };
        }

        private int GetTabSize()
        {
            // The tab size comes from the view's editor options.
            return _textView.Options.GetOptionValue(DefaultOptions.TabSizeOptionId);
        }

        private string GetFilePath()
        {
            // Returns null when the buffer has no ITextDocument property.
            if (_textView.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out ITextDocument document))
            {
                return document.FilePath;
            }
            return null;
        }

        private CompletionDocumentPositionModel GetCompletionDocumentPositionModel()
        {
            SnapshotPoint caretPoint = _textView.Caret.Position.BufferPosition;
            ITextSnapshotLine currentLine = caretPoint.Snapshot.GetLineFromPosition(caretPoint);
            // The column counts characters from the line start, so a tab counts as one.
            int character = caretPoint.Position - currentLine.Start.Position;

            return new CompletionDocumentPositionModel
            {
                Line = currentLine.LineNumber,
                Character = character,
            };
        }

        private int GetOffsetFromPosition(int line, int character)
        {
            ITextSnapshotLine lineSnapshot = _textView.TextSnapshot.GetLineFromLineNumber(line);
            return lineSnapshot.Start.Position + character;
        }

        private string GetTextPrefixOrSuffix(bool isPrefix = true)
        {
            SnapshotPoint caretPoint = _textView.Caret.Position.BufferPosition;
            SnapshotSpan textSpan;
            if (isPrefix)
            {
                // For example, with a snapshot of length 100 and the caret at 40, the prefix
                // covers [0, 40) and the suffix covers [40, 100).
                textSpan = new SnapshotSpan(_textView.TextSnapshot, 0, caretPoint.Position);
            }
            else
            {
                textSpan = new SnapshotSpan(caretPoint, _textView.TextSnapshot.Length - caretPoint.Position);
            }
            return textSpan.GetText();
        }

        /// <summary>
        /// Checks whether it is allowed to get code completion.
        /// </summary>
        /// <param name="acceptedCode">user have accepted text</param>
        /// <returns></returns>
        public bool IsAllowToGetCodeCompletion(string acceptedCode = "")
        {
            // Returns false in four cases: the caret is on a blank first line; any word character
            // follows the caret on its line; the text before the caret ends in ')', ';', '}' or
            // ']'; or the whole snapshot equals acceptedCode. For example, "x = f();|" and
            // "foo(|bar" are both refused, while "if (x) |" is allowed.
            SnapshotPoint caretPoint = _textView.Caret.Position.BufferPosition;
            ITextSnapshot textSnapshot = _textView.TextSnapshot;
            ITextSnapshotLine currentLine = textSnapshot.GetLineFromPosition(caretPoint);
            var lineNumberCurrent = currentLine.LineNumber;
            bool isFirstLine = lineNumberCurrent == 0;
            bool isEmptyString = string.IsNullOrWhiteSpace(currentLine.GetText());
            // \w matches any letter, digit or underscore anywhere after the caret, not only next
            // to it, so "foo(|  ) x" is refused because of the trailing "x".
            bool isAfterString = System.Text.RegularExpressions.Regex.IsMatch(currentLine.GetText().Substring(caretPoint.Position - currentLine.Start.Position), @"\w");
            bool isBeforeEndOfScope = System.Text.RegularExpressions.Regex.IsMatch(currentLine.GetText().Substring(0, caretPoint.Position - currentLine.Start.Position), @"[);}\]]$");
            bool isAfterCompletionCode = textSnapshot.GetText().Equals(acceptedCode);
            if ((isFirstLine && isEmptyString)
                    || isAfterString || isBeforeEndOfScope || isAfterCompletionCode || isAfterCompletionCode)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
