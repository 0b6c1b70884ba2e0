/*
 * Intercepts editor commands for a view to accept or dismiss a suggestion held by an
 * InlineAdornmentManager that this filter creates for that view. While the manager reports a shown
 * hint, TAB inserts it, logs the acceptance with its line count, sends the trimmed text and file
 * path to GitLogging, and then clears it. Arrow keys and Cancel only clear the hint. All other
 * commands, and every command while no hint is shown, go to the next target set through
 * SetNextCommandTarget.
 */
using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    class TabCustomCommandFilter : IOleCommandTarget
    {
        private readonly IWpfTextView _textView;
        private readonly InlineAdornmentManager _inlineAdornmentManager;
        private IOleCommandTarget _nextCommandTarget;
        /// <summary>
        /// Because the field is static, the IDE name is looked up once and shared by all instances.
        /// </summary>
        private static string _ideVersion;
        private readonly ILogging _loggingService;
        public TabCustomCommandFilter(IWpfTextView textView)
        {
            ServiceLocatorSingleton.Initialize();
            _loggingService = ServiceLocator.Resolve<ILogging>();
            _textView = textView;
            _inlineAdornmentManager = new InlineAdornmentManager(textView);
            if (_ideVersion == null)
            {
                _ideVersion = GetIDEVersion();
            }
        }
        private string GetIDEVersion()
        {
            string ideVersion = string.Empty;
            var dte = Package.GetGlobalService(typeof(EnvDTE.DTE)) as EnvDTE80.DTE2;
            // For example, "17.4" becomes the DTE name plus " 2022" and "16.10" becomes the name
            // plus " 2019"; any other string, such as "15.9", gives the name alone.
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
        /// This must be called before the first command arrives, because QueryStatus and Exec use
        /// the stored target directly.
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
            if (_inlineAdornmentManager.HasHint())
            {
                if (pguidCmdGroup == VSConstants.VSStd2K && nCmdID == (uint)VSConstants.VSStd2KCmdID.TAB)
                {
                    _inlineAdornmentManager.InsertHint();
                    // The count is the number of pieces between "\n" characters: "a\nb\nc" gives
                    // 3, and a trailing newline adds one more.
                    var hintLines = Regex.Split(_inlineAdornmentManager._currentHint, "\n");
                    var numLinesCode = hintLines.Count();
                    var otherData = new Dictionary<string, object>()
                    {
                        {"num_loc", numLinesCode }
                    };
                    _loggingService.LogEvent(_ideVersion, "AUTOCOMPLETE", "ACCEPT_AUTOCOMPLETE_CODE", otherData);
                    _loggingService.GitLogging(_inlineAdornmentManager._filePath, _inlineAdornmentManager._currentHint.Trim());
                    // Clearing comes last because ClearHints sets _currentHint to null, and the
                    // logging above still reads it.
                    _inlineAdornmentManager.ClearHints();
                    // Returning without forwarding consumes the TAB, so no tab character is typed.
                    return VSConstants.S_OK; // Indicate that the command has been handled
                }
                else if (pguidCmdGroup == VSConstants.VSStd2K && (nCmdID == (uint)VSConstants.VSStd2KCmdID.UP || nCmdID == (uint)VSConstants.VSStd2KCmdID.DOWN || nCmdID == (uint)VSConstants.VSStd2KCmdID.LEFT || nCmdID == (uint)VSConstants.VSStd2KCmdID.RIGHT ||
                    nCmdID == (uint)VSConstants.VSStd2KCmdID.CANCEL))
                {
                    _inlineAdornmentManager.ClearHints();
                    // These keys are consumed too, so the first press only dismisses the hint and
                    // does not move the caret.
                    return VSConstants.S_OK;
                }
            }
            // Forward the command to the next command target in the chain
            return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
        }

    }
}
