namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Telemetry names and dialog titles of the chat window.
    /// </summary>
    public static class Constant
    {
        public const string HistoryChatDialogTile = "Chat history";

        /// <summary>
        /// Feature under which an event is logged.
        /// </summary>
        public enum Type
        {
            CODE_SUGGESTION
        }

        /// <summary>
        /// The user action logged.
        /// </summary>
        public enum Customtype
        {
            CLICK_INSERT_CODE_SUGGESTION
        }
    }
}
