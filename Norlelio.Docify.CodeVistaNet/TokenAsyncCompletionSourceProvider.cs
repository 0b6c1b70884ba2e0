/*
 * A MEF-exported completion source provider for editable text views of any content type. Each
 * GetOrCreate call clears the view's inline hints, then returns a completion source only when the
 * user's extension config turns auto-complete on, and null otherwise. The completion cache and its
 * lock belong to the provider instance and are passed to every source it creates. The IDE version
 * text and the debounce token source are static, set on first construction and shared by all
 * providers.
 */
using EnvDTE;
using EnvDTE80;
using Norlelio.Docify.CodeVistaNet.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Threading;
using Microsoft.VisualStudio.Utilities;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace Norlelio.Docify.CodeVistaNet
{
    [Export(typeof(IAsyncCompletionSourceProvider))]
    [Name("TokenAsyncCompletionSourceProvider")]
    [ContentType("any")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class TokenAsyncCompletionSourceProvider : IAsyncCompletionSourceProvider
    {
        private readonly JoinableTaskFactory _joinableTaskFactory;
        /// <summary>
        /// One cache and one lock per provider are handed to every source, so all views served by
        /// this provider share cached completions.
        /// </summary>
        private readonly Dictionary<string, CompletionCacheModel> _completionCache = new Dictionary<string, CompletionCacheModel>();
        private readonly object _cacheLock = new object();
        private static string _ideVersion = default;
        private readonly IUserUseCase _userService;
        /// <summary>
        /// Static and created once, so every completion source shares the same debounce token.
        /// </summary>
        private static CancellationTokenSource _debounceTokenSource; // Controls the debounce

        [ImportingConstructor]
        public TokenAsyncCompletionSourceProvider(JoinableTaskContext joinableTaskContext)
        {
            _joinableTaskFactory = joinableTaskContext.Factory;
            // Computed once per process, since the field is static.
            if (_ideVersion == default)
            {
                _ideVersion = GetIDEVersion();
            }
            if (_debounceTokenSource == default)
            {
                _debounceTokenSource = new CancellationTokenSource();
            }
            ServiceLocatorSingleton.Initialize();
            // The service locator is initialized before resolving, so the user service can be
            // resolved here.
            _userService = ServiceLocator.Resolve<IUserUseCase>();
        }
        public IAsyncCompletionSource GetOrCreate(ITextView textView)
        {
            // Hints are cleared on every call, including when auto-complete is off and no source
            // is returned.
            textView.Properties.GetOrCreateSingletonProperty(() => new InlineHintsTagger(textView)).ClearHints();
            // Check AutoCompleteStatus
            bool isAutoCompleteEnabled = _joinableTaskFactory.Run(async () => await IsAutoCompleteAsync());
            if (!isAutoCompleteEnabled)
            {
                return null;
            }

            // A new source is created on each call, and it receives the shared cache, lock,
            // version text and debounce token.
            return new TokenAsyncCompletionSource(textView, _joinableTaskFactory, _completionCache, _cacheLock, _ideVersion, _debounceTokenSource);
        }
        private async Task<bool> IsAutoCompleteAsync()
        {
            var extensionConfig = await _userService.GetExtensionConfigAsync();
            return extensionConfig.AutoCompleteStatus;
        }
        private string GetIDEVersion()
        {
            string version = string.Empty;
            var dte = Package.GetGlobalService(typeof(DTE)) as DTE2;
            // Maps a DTE version to the IDE name plus a year. For example, "16.10" gives Name
            // followed by " 2019", while "17.10" matches no case and returns Name alone.
            switch (dte.Version)
            {
                case "17.0":
                case "17.1":
                case "17.2":
                case "17.3":
                case "17.4":
                case "17.5":
                case "17.6":
                case "17.7":
                case "17.8":
                case "17.9":
                    version = dte.Name + ' ' + "2022";
                    break;
                case "16.0":
                case "16.1":
                case "16.2":
                case "16.3":
                case "16.4":
                case "16.5":
                case "16.6":
                case "16.7":
                case "16.8":
                case "16.9":
                case "16.10":
                case "16.11":
                    version = dte.Name + ' ' + "2019";
                    break;
                default:
                    version = dte.Name;
                    break;
            }
            return version;
        }
    }
}
