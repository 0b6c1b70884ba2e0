/*
 * Code context outcomes, numbered 0 to 3 in declaration order.
 */
namespace Norlelio.Docify.CodeVistaNet.Model;

public enum CodeContextEventType
{
    IndexFileSuccess,

    IndexFileFailed,

    LoadSolution,

    AutoSync
}
