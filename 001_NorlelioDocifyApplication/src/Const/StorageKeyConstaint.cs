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
    }
}
