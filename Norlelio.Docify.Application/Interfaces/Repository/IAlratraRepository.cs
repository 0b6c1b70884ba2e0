/*
 * Two contracts. IAlratraRepository has one asynchronous call per remote endpoint, each taking a
 * request body and, except for the two verify calls, a header built from the signed-in
 * credentials. ILocalStorage is a key/value store backed by one file. CodeContextService shows how
 * both are used: it wraps each repository call in TryExecuteSignedIn with MaxtimeRetry and treats
 * any status other than 200 as a failure, and it reads storage only after Load and writes it with
 * Store followed by Persist, all under its own lock.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norlelio.Docify.Application.Data.Entity;
using Norlelio.Docify.Application.Data.Entity.ChatHistory;
using Norlelio.Docify.Application.Data.Entity.ChatInit;
using Norlelio.Docify.Application.Data.Entity.CodeContext;
using Norlelio.Docify.Application.Data.Entity.CodeContextDeleteFile;
using Norlelio.Docify.Application.Data.Entity.CodeContextFileUpload;
using Norlelio.Docify.Application.Data.Entity.Comment;
using Norlelio.Docify.Application.Data.Entity.CrossCheck;
using Norlelio.Docify.Application.Data.Entity.RefreshToken;
using Norlelio.Docify.Application.Data.Entity.Completions;
using Norlelio.Docify.Application.Data.Entity.ErorrLogging;
using Norlelio.Docify.Application.Data.Entity.EventLogging;
using Norlelio.Docify.Application.Data.Entity.FeedBack;
using Norlelio.Docify.Application.Data.Entity.ForceUpdate;
using Norlelio.Docify.Application.Data.Entity.GitLogging;
using Norlelio.Docify.Application.Data.Entity.NewConversation;
using Norlelio.Docify.Application.Data.Entity.PromptLibrary;
using Norlelio.Docify.Application.Data.Entity.PromptsSent;
using Norlelio.Docify.Application.Data.Entity.SplunkErorrLogging;
using Norlelio.Docify.Application.Data.Entity.SuggestQuestion;
using Norlelio.Docify.Application.Data.Entity.UpdateUserProfile;
using Norlelio.Docify.Application.Data.Entity.UserInfo;
using Norlelio.Docify.Application.Data.Entity.Userprofile;

namespace Norlelio.Docify.Application.Interfaces.Repository
{
    /// <summary>
    /// The remote service, one method per endpoint.
    /// </summary>
    public interface IAlratraRepository
    {
        Task<VerifiedResponse> Verify(VerifiedRequest verifiedRequest);
        Task<VerifiedResponse> VerifyExternal(VerifiedRequest verifiedRequest);
        Task<RefreshTokenResponse> RefreshToken(RefreshTokenRquest refreshTokenRquest, RefreshTokenHeader requestHeader);
        Task<UserprofileResponse> UserProfile(UserprofileRequest userprofileRequest, UserprofileHeader userprofileHeader);
        Task<UserInfoResponse> UserInfo(UserInfoRequest userInfoRequest, UserInfoHeader userInfoHeader);
        Task<UpdateUserProfileResponse> UpdateUserProfile(UpdateUserProfileRequest updateUserProfileRequest, UpdateUserProfileHeader updateUserProfileHeader);
        Task<ChatHistoryResponse> GetChatHistory(ChatHistoryRequest chatHistoryRequest, ChatHistoryHeader chatHistoryHeader);
        Task<ChatInitMessageIdResponse> GetChatMessageId(ChatInitMessageIdRequest chatInitMessageIdRequest, ChatInitMessageIdHeader chatInitMessageIdHeader);
        Task<CompletionResponse> GetCompletionAsync(CompletionRequest completionRequest, CompletionHeader completionHeader);
        Task<EventLoggingResponse> BatchEvent(EventLoggingRequest loggingRequest, EventLoggingHeader loggingHeader);
        /// <summary>
        /// Sends several Git logging records in one call, as a list rather than a single request.
        /// </summary>
        Task<GitLoggingResponse> GitLogging(List<GitLoggingRequest> gitLoggingRequest, GitLoggingHeader gitLoggingHeader);
        Task<ErrorLoggingResponse> ErrorLogging(ErrorLoggingRequest errorLoggingRequest, ErrorLoggingHeader errorLoggingHeader);
        Task<SplunkErrorLoggingResponse> SplunkErrorLogging(SplunkErrorLoggingRequest splunkErrorLoggingRequest, SplunkErrorLoggingHeader splunkErrorLoggingHeader);
        Task<SuggestQuestionResponse> GetSuggestQuestionAsync(SuggestQuestionRequest questionRequest, SuggestQuestionHeader questionHeader);
        Task<GenCommentResponse> GetComment(GenCommentRequest requestBody, GenCommentHeader requestHeader);
        /// <summary>
        /// CodeContextService calls this first for each file and uploads only when it returns
        /// status 200. It passes the name, workspace path, size, local path, "Win32" and the
        /// lower-case hex SHA-256 hash.
        /// </summary>
        Task<GenerateSASResponse> GenerateSAS(GenerateSASRequest generateSASRequest, GenerateSASHeader generateSASHeader);
        /// <summary>
        /// FileUploads maps a file name to its full path on disk; CodeContextService passes one
        /// entry per call, and the header repeats the name, workspace, hash and path.
        /// </summary>
        Task<CodeContextFileUploadResponse> CodeContextUploadFile(CodeContextFileUploadRequest codeContextFileUploadRequest, CodeContextFileUploadHeader codeContextFileUploadHeader, Dictionary<string, string> FileUploads);
        /// <summary>
        /// Takes several full paths that share one workspace path, so callers group files by
        /// workspace before calling.
        /// </summary>
        Task<CodeContextDeleteFileResponse> CodeContextDeleteFile(CodeContextDeleteFileRequest codeContextDeleteFileRequest, CodeContextDeleteFileHeader codeContextDeleteFileHeader);
        Task<NewMunticonversationResponse> CreateNewConversation(NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader);
        Task<MunticonversationResponse> GetMultiConversation(NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader);
        /// <summary>
        /// Here and in RenameNewConversation the conversation id is a separate argument, outside
        /// the request body.
        /// </summary>
        Task<NewMunticonversationResponse> DeleteNewConversation(string conversationId, NewMunticonversationHeader newMunticonversationHeader);
        Task<NewMunticonversationResponse> RenameNewConversation(string conversationId, RenameConversationRequest requestbody, NewMunticonversationHeader newMunticonversationHeader);
        Task<MunticonversationResponse> SearchNewConversation(string conversation, NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader);
        Task<PromptsSentRespone> GetPromptsSent7days(PromptsSentRequest requestBody, PromptsSentHeader promptsSentHeader);
        Task<PromptsSentRespone> GetPromptsSent30days(PromptsSentRequest requestBody, PromptsSentHeader promptsSentHeader);
        Task<ForceUpdateResponse> ForceUpdateVersion(ForceUpdateRequest request, ForceUpdateHeader forceUpdateHeader);
        /// <summary>
        /// FeedBack and FeedBackUploadFile also take a name-to-path file dictionary, like
        /// CodeContextUploadFile.
        /// </summary>
        Task<FeedBackResponse> FeedBack(FeedBackRequest requestBody, FeedBackHeader feedBackHeader, Dictionary<string, string> FileUploads);
        Task<FeedBackUploadResponse> FeedBackUploadFile(FeedBackUploadRequest requestBody, FeedBackUploadHeader feedBackUploadHeader, Dictionary<string, string> FileUploads);
        Task<CrossCheckResponse> GetCrossCheck(CrossCheckRequest crossCheckRequest, CrossCheckHeader crossCheckHeader);
        /// <summary>
        /// page, size and name are separate arguments, outside the request body.
        /// </summary>
        Task<PromptLibraryResponse> GetPromptLibrary(int page, int size, string name, PromptLibraryRequest requestBody, PromptLibraryHeader promptLibraryHeader);
    }

    /// <summary>
    /// A key/value store kept in one file. Load reads the file, Persist writes every key back.
    /// </summary>
    public interface ILocalStorage
    {
        /// <summary>
        /// CodeContextService calls Load before each read or write, so it sees values written by
        /// another instance since its last read.
        /// </summary>
        void Load();
        bool Exists(string key);
        /// <summary>
        /// CodeContextService checks Exists first and treats a JsonException from here as an absent
        /// value.
        /// </summary>
        T Get<T>(string key);
        /// <summary>
        /// CodeContextService follows every Store and Remove with Persist, inside the same lock.
        /// </summary>
        void Store<T>(string key, T value);
        void Remove(string key);
        void Persist();
    }
}
