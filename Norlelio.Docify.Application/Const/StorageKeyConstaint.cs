/*
 * Names of the keys kept in the local storage file; each constant's value is its own name.
 */
namespace Norlelio.Docify.Application.Const
{
    /// <summary>
    /// Keys of the local storage.
    /// </summary>
    public static class StorageKeyConstaint
    {
        public const string CHAT_HISTORY = "CHAT_HISTORY";
        public const string CONVERSATION_ID = "CONVERSATION_ID";
        public const string LOGIN_INFO = "LOGIN_INFO";
        public const string KEY_USERPROFILE = "KEY_USERPROFILE";
        public const string CONFIG_EXTENSION = "CONFIG_EXTENSION";
        public const string CREDENTIALS = "CREDENTIALS";
        public const string LOGIN_VERIFIER = "LOGIN_VERIFIER";
        // codeGenerated.json (LoggingService): accepted AI code per file, until sent.
        public const string GIT_LOGGING = "GIT_LOGGING";
        // codeContext.json (CodeContextService).
        public const string CODE_CONTEXT_FILES = "CODE_CONTEXT_FILES";
        /// <summary>
        /// Holds an AutoSyncType as an int; a stored number outside that enum reads back as none.
        /// </summary>
        public const string CODE_CONTEXT_AUTO_SYNC = "CODE_CONTEXT_AUTO_SYNC";
        /// <summary>
        /// The solution folder, trimmed of trailing slashes; the key is removed when the folder is
        /// cleared.
        /// </summary>
        public const string CODE_CONTEXT_WORKING_FOLDER = "CODE_CONTEXT_WORKING_FOLDER";
    }
}
