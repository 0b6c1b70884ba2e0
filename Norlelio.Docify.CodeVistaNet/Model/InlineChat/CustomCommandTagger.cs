using Norlelio.Docify.Domain.Logging.UseCase;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Windows.Input;

namespace Norlelio.Docify.CodeVistaNet.Model.InlineChat;

/// <summary>
/// Sits in the editor's command-filter chain and reroutes a fixed set of editing commands to the
/// inline chat box while that box is visible and focused. Everything else goes on to the next
/// target.
/// </summary>
public class CustomCommandTagger : IOleCommandTarget
{
    private IOleCommandTarget _nextCommandTarget;
    private readonly ILogging _loggingService;
    private static string _ideVersion = null;
    private readonly InlineChatTagger _tagger;

    public CustomCommandTagger(InlineChatTagger tagger)
    {
        _tagger = tagger;
        ServiceLocatorSingleton.Initialize();
        _loggingService = ServiceLocator.Resolve<ILogging>();
    }

    /// <summary>
    /// Must be called before any QueryStatus or Exec arrives, because both dereference the next
    /// target without a null check.
    /// </summary>
    public void SetNextCommandTarget(IOleCommandTarget nextCommandTarget)
    {
        _nextCommandTarget = nextCommandTarget;
    }

    /// <summary>
    /// Status queries are never intercepted, so the editor still reports these commands as enabled.
    /// Only their execution is redirected.
    /// </summary>
    public int QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
    {
        // Pass to the next handler
        return _nextCommandTarget.QueryStatus(ref pguidCmdGroup, cCmds, prgCmds, pCmdText);
    }

    /// <summary>
    /// Returning S_OK without calling the next target swallows the command. The editor then never
    /// applies the keystroke to the code buffer.
    /// </summary>
    public int Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
    {
        // Check if the command is for the text editor

        if (pguidCmdGroup == VSConstants.VSStd2K || pguidCmdGroup == VSConstants.GUID_VSStandardCommandSet97) // Standard Visual Studio command set
        {
            // Only commands in this list are candidates for rerouting. Any other ID from these two
            // command groups falls through to the next target unchanged. Each ID is checked with
            // its own group, since the same number names another command in the other group (17 is
            // End in VSStd2K and Delete in VSStd97).
            bool isStd2K = pguidCmdGroup == VSConstants.VSStd2K;
            if (isStd2K && nCmdID == 4 || // TAB
                isStd2K && nCmdID == 2 || // BACKSPACE
                !isStd2K && nCmdID == 31 || // Ctrl + A
                !isStd2K && nCmdID == 15 || // Ctrl + C
                !isStd2K && nCmdID == 26 || // Ctrl + V
                !isStd2K && nCmdID == 16 || // Ctrl + X
                !isStd2K && nCmdID == 17 || // DELETE
                isStd2K && nCmdID == 3 || // RETURN
                isStd2K && nCmdID == 7 || // Left
                isStd2K && nCmdID == 9 || // Right
                isStd2K && nCmdID == 11 || // Up
                isStd2K && nCmdID == 13 || //Down
                isStd2K && nCmdID == 71 || // ctrl + z
                !isStd2K && nCmdID == 43 // ctrl + z (standard undo)
            )
            {
                // Both flags must be true. If the chat is visible but unfocused, the keystroke
                // still edits the code.
                if (_tagger.IsInlineChatVisibility && _tagger.IsInlineChatFocused)
                {
                    IWpfTextView textView = _tagger.TextView;

                    // One window is kept per text view in its property bag. This call creates it
                    // on first use, so later calls reach the same instance.
                    InlineChatWindow inlineChat = textView.Properties.GetOrCreateSingletonProperty(() => new InlineChatWindow(textView));

                    // Check if Ctrl is pressed
                    bool isCtrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                    // Every case below either assigns the key or returns, which guarantees the key
                    // is set when HandleKeyEvent runs.
                    Key key;

                    switch (nCmdID)
                    {
                        case 4: // Tab
                            key = Key.Tab;
                            break;

                        case 2: // Backspace
                            key = Key.Back;
                            break;

                        // The clipboard and select-all commands are forwarded only when Ctrl is
                        // physically held. The same command raised from a menu without Ctrl still
                        // goes to the editor.
                        case 16:
                            // Ctrl + X
                            if (isCtrlPressed)
                                key = Key.X;
                            else return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            break;

                        case 15:
                            // Ctrl + C
                            if (isCtrlPressed)
                                key = Key.C;
                            else return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            break;

                        case 26:
                            // Ctrl + V
                            if (isCtrlPressed)
                                key = Key.V;
                            else return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            break;

                        case 31:
                            // Ctrl + A
                            if (isCtrlPressed)
                                key = Key.A;
                            else return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            break;

                        // Undo follows the same Ctrl rule. A menu-driven undo keeps acting on the
                        // editor buffer.
                        case 71:
                        case 43:
                            // Ctrl + Z
                            if (isCtrlPressed)
                                key = Key.Z;
                            else return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                            break;

                        case 17: // Delete
                            key = Key.Delete;
                            break;

                        case 3: // Return
                            key = Key.Return;
                            break;

                        case 7: // Left Arrow
                            key = Key.Left;
                            break;

                        case 9: // Right Arrow
                            key = Key.Right;
                            break;

                        case 11: // Up Arrow
                            key = Key.Up;
                            break;

                        case 13: // Down Arrow
                            key = Key.Down;
                            break;

                        default:
                            // Pass to the next handler
                            return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
                    }

                    // The chat window gets a WPF Key, not the command ID, so it can handle these
                    // commands the same way as direct key presses.
                    inlineChat.HandleKeyEvent(key);

                    return VSConstants.S_OK;
                }
            }
        }

        // Pass to the next handler
        return _nextCommandTarget.Exec(ref pguidCmdGroup, nCmdID, nCmdexecopt, pvaIn, pvaOut);
    }
}
