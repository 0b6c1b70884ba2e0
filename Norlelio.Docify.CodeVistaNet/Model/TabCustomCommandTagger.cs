/*
 * Does the same command interception as TabCustomCommandFilter, but driven by InlineHintsTagger.
 * When the tagger reports a displayed hint, TAB removes the adornment, inserts the stored text,
 * adds the accepted line count to the tagger's log data, and logs it along with the file path.
 * Arrow keys and Cancel only clear the hint. All other commands go to the next target in the
 * view's chain, which the provider supplies right after adding this filter.
 */
using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    class TabCustomCommandTagger : IOleCommandTarget
    {
        private readonly InlineHintsTagger _tagger;
        private IOleCommandTarget _nextCommandTarget;
        private readonly ILogging _loggingService;
        /// <summary>
        /// This static field is filled on the first construction and reused by later instances.
        /// </summary>
        private static string _ideVersion;

        public TabCustomCommandTagger(InlineHintsTagger tagger)
        {
            _tagger = tagger;
            // Unlike TabCustomCommandFilter, this constructor does not call
            // ServiceLocatorSingleton.Initialize. The provider always creates the tagger passed in
            // here first, and the tagger's constructor makes that call.
            _loggingService = ServiceLocator.Resolve<ILogging>();
            if (_ideVersion == null)
            {
                _ideVersion = GetIDEVersion();
            }
        }
        private string GetIDEVersion()
        {
            string ideVersion = string.Empty;
            var dte = Package.GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;
            // For example, "17.0" becomes the DTE name plus " 2022"; a version in neither list
            // returns the name alone.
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
                    ideVersion = $"{dte.Name} 2022";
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
                    ideVersion = $"{dte.Name} 2019";
                    break;
                default:
                    ideVersion = dte.Name;
                    break;
            }
            return ideVersion;
        }

        /// <summary>
        /// The provider calls this right after AddCommandFilter; QueryStatus and Exec depend on it
        /// being set.
        /// </summary>
        public void SetNextCommandTarget(IOleCommandTarget nextCommandTarget)
        {
            _nextCommandTarget = nextCommandTarget;
        }
        public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            // Forward the query status command to the next command target in the chain
            return _nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
        }

        public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            // Check if the keyDown event is the TAB key
            if (_tagger.HasHint() && _tagger._isShowHint)
            {
                if (pguidCmdGroup == VSConstants.VSStd2K && nCmdID == (uint)VSConstants.VSStd2KCmdID.TAB)
                {
                    // Clearing first removes the adornment before the edit. It leaves _currentHint
                    // in place, so InsertHint and the logging below still see the text.
                    _tagger.ClearHints();
                    _tagger.InsertHint();
                    // The count is the number of pieces between "\n" characters: "a\nb" gives 2,
                    // and a trailing newline adds one more.
                    var hintLines = Regex.Split(_tagger._currentHint, "\n");
                    var numLinesCode = hintLines.Count();
                    // The indexer, because otherData may be the cached dictionary of a
                    // suggestion accepted before, which already holds this key.
                    _tagger._otherData["autocomplete_num_loc_accepted"] = numLinesCode;
                    _loggingService.LogEvent(_ideVersion, "AUTOCOMPLETE", "ACCEPT_AUTOCOMPLETE_CODE", _tagger._otherData);
                    // _filePath was captured when GetTags last showed the tag.
                    _loggingService.GitLogging(_tagger._filePath, _tagger._currentHint.Trim());
                    // Returning without forwarding consumes the TAB, so no tab character is typed.
                    return VSConstants.S_OK; // Indicate that the command has been handled
                }
                else if (pguidCmdGroup == VSConstants.VSStd2K && (nCmdID == (uint)VSConstants.VSStd2KCmdID.UP || nCmdID == (uint)VSConstants.VSStd2KCmdID.DOWN || nCmdID == (uint)VSConstants.VSStd2KCmdID.LEFT || nCmdID == (uint)VSConstants.VSStd2KCmdID.RIGHT ||
                    nCmdID == (uint)VSConstants.VSStd2KCmdID.CANCEL))
                {
                    _tagger.ClearHints();
                    // The key is consumed, so this press only dismisses the hint and the caret
                    // does not move.
                    return VSConstants.S_OK;
                }
            }
            // Forward the command to the next command target in the chain
            return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }
    }
}
