namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// What the streaming markdown renderer is in the middle of: plain text, a code fence, a
    /// heading, an inline format.
    /// </summary>
    public enum ActionBlockFomartType
    {
        ProcessAiMessage,
        EndBlockCode,
        BlockAiMessageBlockCode,
        AddLanguageFormatBlockCode,
        AddLargeTextFormatAiMessage,
        CitationsLink,
        AddItalicTextFormatAiMessage,
        AddBoldTextFormatAiMessage,
        AddCodeTextFormatAiMessage,
        AddCodeTextFormatAiMessageMaybeBoldTextFormat,
        AddCodeWithBacktricksTextFormatAiMessage,
        AddCodeWithDoubleQuoteTextFormatAiMessage,
        AddCodeWithQuoteTextFormatAiMessage,
        AddCodeWithQuoteTextFormatAiMessageMaybeInlineCode,
        BlockUserMessage,
        ReplaceAiMessageWithCommentLineBlockCodeTextFormat,
        AddBoldTextFormatAiMessageReplaceProcessAiMessageAddBuletFormat
    }

    /// <summary>
    /// The renderer's current state and the one before it: setting Current moves the old value
    /// into Preview.
    /// </summary>
    public class BlockStateFomart
    {
        private ActionBlockFomartType _current = ActionBlockFomartType.ProcessAiMessage;

        public ActionBlockFomartType Current
        {
            get => _current;
            set
            {
                Preview = _current;
                _current = value;
            }
        }

        public ActionBlockFomartType Preview { get; private set; } = ActionBlockFomartType.ProcessAiMessage;
    }
}
