/*
 * Holds the extension's settings. The interface exposes them read-only, and VariableConfig adds
 * setters so they can be filled in one by one or copied wholesale from another implementation. The
 * copy constructor walks VariableConfig's public properties by reflection and reads each
 * same-named property through IVariableConfig, so every property added to the class needs a
 * matching interface property.
 */
using System.Reflection;

namespace Norlelio.Docify.Application.Configuration
{
    /// <summary>
    /// Settings of the extension: the service addresses and paths, retry and paging sizes, and the
    /// local storage settings.
    /// </summary>
    public interface IVariableConfig
    {
        string NonAI_AuthPath { get; }
        string NonAI_RenewTokenPath { get; }
        string NonAI_Uri { get; }
        string NonAI_VerifiedPath { get; }
        string NonAI_UserProfile { get; }
        string NonAI_UserSelectProfile { get; }
        string NonAI_VerifiedPathExternal { get; }
        string NonAI_UserInfo { get; }
        string NonAI_UriChat { get; }
        string NonAI_UriVault { get; }
        string NonAI_HistoryPath { get; }
        string NonAI_ChatInitPath { get; }
        string NonAI_LogEventPath { get; }
        string NonAI_LogErrorPath { get; }
        string NonAI_LogErrorSplunkPath { get; }
        string NonAI_LogGitPath { get; }
        string NonAI_Socket_EndPoint { get; }
        string NonAI_Socket_Path { get; }
        string StorageEncryptKey { get; }
        string StorageFileName { get; }
        string StorageEncryptionSalt { get; }
        string NonAI_CompletionPath { get; }
        string NonAI_SuggestQuestionPath { get; }
        string NonAI_GenCommentPath { get; }
        string NonAI_GenerateSAS { get; }
        string NonAI_FileUpLoadPath { get; }
        string NonAI_DeleteUpLoadPath { get; }
        string NonAI_ContextIndexed { get; }
        string NonAI_NewConversation { get; }
        string NonAI_PromptsSent7days { get; }
        string NonAI_PromptsSent30days { get; }
        string NonAI_FeedBack { get; }
        string NonAI_FeedBackUpFile { get; }
        string NonAi_CheckUpgradeVersion { get; }
        string NonAI_CrossCheck { get; }
        string NonAI_PromptLibrary { get; }
        /// <summary>
        /// CodeContextService passes this as the retry count to TryExecuteSignedIn for each
        /// signed-in call it makes: GenerateSAS, the upload and the delete.
        /// </summary>
        int MaxtimeRetry { get; }
        int SecondInterval { get; }
        int IntervalSecondSendLog { get; }
        int IntervalSecondRefreshToken { get; }
        int LogNumberSize { get; }
        int PageSizeHistory { get; }
    }

    /// <summary>
    /// Adds a setter to every setting, so an instance can be filled in and then passed around as
    /// the read-only IVariableConfig.
    /// </summary>
    public class VariableConfig : IVariableConfig
    {
        /// <summary>
        /// Leaves every string null and every int 0 until set, so an object initializer can build
        /// the instance without copying from another configuration.
        /// </summary>
        public VariableConfig()
        {
        }

        /// <summary>
        /// Copies every setting of another configuration.
        /// </summary>
        public VariableConfig(IVariableConfig other)
        {
            // Uses typeof(VariableConfig) rather than GetType(), so only the properties declared
            // here are copied, even from a subclass. GetProperties returns them in no guaranteed
            // order, which does no harm because each copy is independent.
            foreach (PropertyInfo property in typeof(VariableConfig).GetProperties())
            {
                // GetProperty matches the name exactly, including case, so
                // NonAi_CheckUpgradeVersion finds its interface twin only because both spell it
                // the same way. A class property with no interface counterpart makes GetProperty
                // return null and this line throw a NullReferenceException, and a null other makes
                // GetValue throw. Reading through the interface lets other be any IVariableConfig
                // implementation.
                property.SetValue(this, typeof(IVariableConfig).GetProperty(property.Name).GetValue(other));
            }
        }

        public string NonAI_AuthPath { get; set; }
        public string NonAI_RenewTokenPath { get; set; }
        public string NonAI_Uri { get; set; }
        public string NonAI_VerifiedPath { get; set; }
        public string NonAI_UserProfile { get; set; }
        public string NonAI_UserSelectProfile { get; set; }
        public string NonAI_VerifiedPathExternal { get; set; }
        public string NonAI_UserInfo { get; set; }
        public string NonAI_UriChat { get; set; }
        public string NonAI_UriVault { get; set; }
        public string NonAI_HistoryPath { get; set; }
        public string NonAI_ChatInitPath { get; set; }
        public string NonAI_LogEventPath { get; set; }
        public string NonAI_LogErrorPath { get; set; }
        public string NonAI_LogErrorSplunkPath { get; set; }
        public string NonAI_LogGitPath { get; set; }
        public string NonAI_Socket_EndPoint { get; set; }
        public string NonAI_Socket_Path { get; set; }
        public string StorageEncryptKey { get; set; }
        public string StorageFileName { get; set; }
        public string StorageEncryptionSalt { get; set; }
        public string NonAI_CompletionPath { get; set; }
        public string NonAI_SuggestQuestionPath { get; set; }
        public string NonAI_GenCommentPath { get; set; }
        public string NonAI_GenerateSAS { get; set; }
        public string NonAI_FileUpLoadPath { get; set; }
        public string NonAI_DeleteUpLoadPath { get; set; }
        public string NonAI_ContextIndexed { get; set; }
        public string NonAI_NewConversation { get; set; }
        public string NonAI_PromptsSent7days { get; set; }
        public string NonAI_PromptsSent30days { get; set; }
        public string NonAI_FeedBack { get; set; }
        public string NonAI_FeedBackUpFile { get; set; }
        public string NonAi_CheckUpgradeVersion { get; set; }
        public string NonAI_CrossCheck { get; set; }
        public string NonAI_PromptLibrary { get; set; }
        public int MaxtimeRetry { get; set; }
        public int SecondInterval { get; set; }
        public int IntervalSecondSendLog { get; set; }
        public int IntervalSecondRefreshToken { get; set; }
        public int LogNumberSize { get; set; }
        public int PageSizeHistory { get; set; }
    }
}
