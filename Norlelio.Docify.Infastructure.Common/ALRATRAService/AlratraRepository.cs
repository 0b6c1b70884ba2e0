/*
 * Each call is turned into one HTTP request through IRequestAPI, with the URL built by joining a
 * configured base URI and a configured path. Four base URIs are used. NonAI_Uri serves
 * verification, token and profile calls. NonAI_UriChat serves chat, conversation, prompt, version
 * and feedback calls. NonAI_Socket_EndPoint serves event, git and error logging, and
 * NonAI_UriVault serves SAS, file upload, file delete and feedback file calls. Every method awaits
 * a single Execute call and returns its typed response, so the only state shared between calls is
 * the injected dependencies.
 */
using Norlelio.Docify.Application.Configuration;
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
using Norlelio.Docify.Application.Enum;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norlelio.Docify.Infastructure.Common.ALRATRAService
{
    /// <summary>
    /// Each public method is a thin pass-through, so all retries, serialization and error handling
    /// for these calls live in the IRequestAPI implementation.
    /// </summary>
    public class AlratraRepository : IAlratraRepository
    {
        /// <summary>
        /// Supplies every base URI and path segment used below; changing a value here redirects the
        /// matching call without touching this class.
        /// </summary>
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        /// <summary>
        /// Performs every HTTP request made by this class; the generic arguments given to Execute
        /// pick the body, header and response types.
        /// </summary>
        private readonly IRequestAPI _RequestAPI;
        /// <summary>
        /// The dependencies are stored as given, with no null checks, so a missing one only fails
        /// when a method first uses it.
        /// </summary>
        public AlratraRepository(IVariableConfig variableConfig, ILocalStorage localStorage, IRequestAPI requestAPI)
        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _RequestAPI = requestAPI;
        }

        public async Task<VerifiedResponse> Verify(VerifiedRequest verifiedRequest)
        {
            // This uses the overload that takes the body first, with no header type. Base and path
            // are joined with no separator added, so any slash must already be part of one of the
            // two configured values.
            return await _RequestAPI.Execute<VerifiedRequest, VerifiedResponse>(verifiedRequest, _VariableConfig.NonAI_Uri + _VariableConfig.NonAI_VerifiedPath, RequestType.Post);
        }

        public async Task<VerifiedResponse> VerifyExternal(VerifiedRequest verifiedRequest)
        {
            // This is the same request shape as Verify, sent to the separately configured external
            // path.
            return await _RequestAPI.Execute<VerifiedRequest, VerifiedResponse>(verifiedRequest, _VariableConfig.NonAI_Uri + _VariableConfig.NonAI_VerifiedPathExternal, RequestType.Post);
        }

        public async Task<RefreshTokenResponse> RefreshToken(RefreshTokenRquest refreshTokenRquest, RefreshTokenHeader requestHeader)
        {
            // The header-taking overload puts the URL first and then the body and header, the
            // reverse of Verify. No RequestType is passed here, so the HTTP method comes from
            // Execute's default.
            return await _RequestAPI.Execute<RefreshTokenRquest, RefreshTokenHeader, RefreshTokenResponse>(_VariableConfig.NonAI_Uri + _VariableConfig.NonAI_RenewTokenPath, refreshTokenRquest, requestHeader);
        }

        public async Task<UserprofileResponse> UserProfile(UserprofileRequest userprofileRequest, UserprofileHeader userprofileHeader)
        {
            // No RequestType is given, so this call also relies on Execute's default method.
            return await _RequestAPI.Execute<UserprofileRequest, UserprofileHeader, UserprofileResponse>(_VariableConfig.NonAI_Uri + _VariableConfig.NonAI_UserProfile, userprofileRequest, userprofileHeader);
        }

        public async Task<UserInfoResponse> UserInfo(UserInfoRequest userInfoRequest, UserInfoHeader userInfoHeader)
        {
            // Like UserProfile, this leaves the HTTP method to Execute's default.
            return await _RequestAPI.Execute<UserInfoRequest, UserInfoHeader, UserInfoResponse>(_VariableConfig.NonAI_Uri + _VariableConfig.NonAI_UserInfo, userInfoRequest, userInfoHeader);
        }

        public async Task<UpdateUserProfileResponse> UpdateUserProfile(UpdateUserProfileRequest updateUserProfileRequest, UpdateUserProfileHeader updateUserProfileHeader)
        {
            // This is sent as PUT, unlike the other profile calls, which leave the method to the
            // default.
            return await _RequestAPI.Execute<UpdateUserProfileRequest, UpdateUserProfileHeader, UpdateUserProfileResponse>(
                        _VariableConfig.NonAI_Uri + _VariableConfig.NonAI_UserSelectProfile, 
                        updateUserProfileRequest, 
                        updateUserProfileHeader,
                        RequestType.Put);
        }

        public async Task<ChatHistoryResponse> GetChatHistory(ChatHistoryRequest chatHistoryRequest, ChatHistoryHeader chatHistoryHeader)
        {
            // History reads pass no RequestType and use the chat base URI instead of NonAI_Uri.
            return await _RequestAPI.Execute<ChatHistoryRequest, ChatHistoryHeader, ChatHistoryResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_HistoryPath, chatHistoryRequest, chatHistoryHeader);
        }

        public async Task<ChatInitMessageIdResponse> GetChatMessageId(ChatInitMessageIdRequest chatInitMessageIdRequest, ChatInitMessageIdHeader chatInitMessageIdHeader)
        {
            // This POSTs to the chat init path, and the response carries the message id for the
            // chat.
            return await _RequestAPI.Execute<ChatInitMessageIdRequest, ChatInitMessageIdHeader, ChatInitMessageIdResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_ChatInitPath, chatInitMessageIdRequest, chatInitMessageIdHeader, RequestType.Post);
        }

        public async Task<CompletionResponse> GetCompletionAsync(CompletionRequest completionRequest, CompletionHeader completionHeader)
        {
            // This is an explicit POST to the completion path on the chat base URI.
            return await _RequestAPI.Execute<CompletionRequest, CompletionHeader, CompletionResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_CompletionPath, completionRequest, completionHeader, RequestType.Post);
        }

        public async Task<EventLoggingResponse> BatchEvent(EventLoggingRequest loggingRequest, EventLoggingHeader loggingHeader)
        {
            // The logging calls all post to NonAI_Socket_EndPoint rather than to the chat or vault
            // bases.
            return await _RequestAPI.Execute<EventLoggingRequest, EventLoggingHeader, EventLoggingResponse>(_VariableConfig.NonAI_Socket_EndPoint + _VariableConfig.NonAI_LogEventPath, loggingRequest, loggingHeader, RequestType.Post);
        }

        public async Task<GitLoggingResponse> GitLogging(List<GitLoggingRequest> gitLoggingRequest, GitLoggingHeader gitLoggingHeader)
        {
            // The whole list is sent as the body of one request, so a batch of entries costs a
            // single POST.
            return await _RequestAPI.Execute<List<GitLoggingRequest>, GitLoggingHeader, GitLoggingResponse>(_VariableConfig.NonAI_Socket_EndPoint + _VariableConfig.NonAI_LogGitPath, gitLoggingRequest, gitLoggingHeader, RequestType.Post);
        }

        public async Task<ErrorLoggingResponse> ErrorLogging(ErrorLoggingRequest errorLoggingRequest, ErrorLoggingHeader errorLoggingHeader)
        {
            // This posts to NonAI_LogErrorPath on the socket endpoint.
            return await _RequestAPI.Execute<ErrorLoggingRequest, ErrorLoggingHeader, ErrorLoggingResponse>(_VariableConfig.NonAI_Socket_EndPoint + _VariableConfig.NonAI_LogErrorPath, errorLoggingRequest, errorLoggingHeader, RequestType.Post);
        }
        public async Task<SplunkErrorLoggingResponse> SplunkErrorLogging(SplunkErrorLoggingRequest splunkErrorLoggingRequest, SplunkErrorLoggingHeader splunkErrorLoggingHeader)
        {
            // This shares its endpoint with ErrorLogging but posts to its own configured path,
            // NonAI_LogErrorSplunkPath.
            return await _RequestAPI.Execute<SplunkErrorLoggingRequest, SplunkErrorLoggingHeader, SplunkErrorLoggingResponse>(_VariableConfig.NonAI_Socket_EndPoint + _VariableConfig.NonAI_LogErrorSplunkPath, splunkErrorLoggingRequest, splunkErrorLoggingHeader, RequestType.Post);
        }

        public async Task<SuggestQuestionResponse> GetSuggestQuestionAsync(SuggestQuestionRequest questionRequest, SuggestQuestionHeader questionHeader)
        {
            // This is a POST to the suggest-question path on the chat base.
            return await _RequestAPI.Execute<SuggestQuestionRequest, SuggestQuestionHeader, SuggestQuestionResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_SuggestQuestionPath, questionRequest, questionHeader, RequestType.Post);
        }

        public async Task<GenCommentResponse> GetComment(GenCommentRequest requestBody, GenCommentHeader requestHeader)
        {
            // This is a POST to the comment-generation path on the chat base.
            return await _RequestAPI.Execute<GenCommentRequest, GenCommentHeader, GenCommentResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_GenCommentPath, requestBody, requestHeader, RequestType.Post);
        }

        public async Task<GenerateSASResponse> GenerateSAS(GenerateSASRequest generateSASRequest, GenerateSASHeader generateSASHeader)
        {
            // This goes to the vault base URI, which the upload and delete file calls also use.
            return await _RequestAPI.Execute<GenerateSASRequest, GenerateSASHeader, GenerateSASResponse>(_VariableConfig.NonAI_UriVault + _VariableConfig.NonAI_GenerateSAS, generateSASRequest, generateSASHeader, RequestType.Post);
        }


        public async Task<CodeContextFileUploadResponse> CodeContextUploadFile(CodeContextFileUploadRequest codeContextFileUploadRequest, CodeContextFileUploadHeader codeContextFileUploadHeader, Dictionary<string, string> FileUploads)
        {
            // This sends form data as a multipart body, and FileUploads is passed to Execute
            // unchanged; Execute decides how its keys and values are read.
            return await _RequestAPI.Execute<CodeContextFileUploadRequest, CodeContextFileUploadHeader, CodeContextFileUploadResponse>(_VariableConfig.NonAI_UriVault + _VariableConfig.NonAI_FileUpLoadPath, codeContextFileUploadRequest, codeContextFileUploadHeader, RequestType.Post,RequestFormat.FormData, BodyType.MultipartFormData, FileUploads);
        }

       
        public async Task<CodeContextDeleteFileResponse> CodeContextDeleteFile(CodeContextDeleteFileRequest codeContextDeleteFileRequest, CodeContextDeleteFileHeader codeContextDeleteFileHeader)
        {
            // File removal is sent as PUT, not DELETE, to its own configured delete path on the
            // vault base.
            return await _RequestAPI.Execute<CodeContextDeleteFileRequest, CodeContextDeleteFileHeader, CodeContextDeleteFileResponse>(_VariableConfig.NonAI_UriVault + _VariableConfig.NonAI_DeleteUpLoadPath, codeContextDeleteFileRequest, codeContextDeleteFileHeader, RequestType.Put);
        }

        public async Task<NewMunticonversationResponse> CreateNewConversation(NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader)
        {
            // A POST to the conversation base path creates a conversation.
            return await _RequestAPI.Execute<NewMunticonversationRequest, NewMunticonversationHeader, NewMunticonversationResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_NewConversation, requestBody, newMunticonversationHeader, RequestType.Post);
        }

        public async Task<MunticonversationResponse> GetMultiConversation(NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader)
        {
            // This uses the same path and request types as CreateNewConversation, but sends a GET
            // and reads a MunticonversationResponse.
            return await _RequestAPI.Execute<NewMunticonversationRequest, NewMunticonversationHeader, MunticonversationResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_NewConversation, requestBody, newMunticonversationHeader, RequestType.Get);
        }

        public async Task<NewMunticonversationResponse> DeleteNewConversation(string conversationId, NewMunticonversationHeader newMunticonversationHeader)
        {
            // The id is appended as given, so id "abc" targets ".../abc". The body is null, typed
            // as string only to fit the generic overload.
            return await _RequestAPI.Execute<string, NewMunticonversationHeader, NewMunticonversationResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_NewConversation + "/" + conversationId, null, newMunticonversationHeader, RequestType.Delete);
        }

        public async Task<NewMunticonversationResponse> RenameNewConversation(string conversationId, RenameConversationRequest requestbody, NewMunticonversationHeader newMunticonversationHeader)
        {
            // This targets the same per-id path as DeleteNewConversation, but sends PUT with the
            // rename body.
            return await _RequestAPI.Execute<RenameConversationRequest, NewMunticonversationHeader, NewMunticonversationResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_NewConversation + "/" + conversationId, requestbody, newMunticonversationHeader, RequestType.Put);
        }

        public async Task<MunticonversationResponse> SearchNewConversation(string conversation, NewMunticonversationRequest requestBody, NewMunticonversationHeader newMunticonversationHeader)
        {
            // The free text goes into the path segment escaped. Conversation fetch, search, rename
            // and delete all share one configured base path, NonAI_NewConversation.
            return await _RequestAPI.Execute<NewMunticonversationRequest, NewMunticonversationHeader, MunticonversationResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_NewConversation + "/" + Uri.EscapeDataString(conversation), requestBody, newMunticonversationHeader, RequestType.Get);
        }

        public async Task<PromptsSentRespone> GetPromptsSent7days(PromptsSentRequest requestBody, PromptsSentHeader promptsSentHeader)
        {
            // This is an explicit GET to the 7-day path, with a request body and header.
            return await _RequestAPI.Execute<PromptsSentRequest, PromptsSentHeader, PromptsSentRespone>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_PromptsSent7days, requestBody, promptsSentHeader, RequestType.Get);
        }

        public async Task<PromptsSentRespone> GetPromptsSent30days(PromptsSentRequest requestBody, PromptsSentHeader promptsSentHeader)
        {
            // Unlike the 7-day call, this passes no RequestType, so its method is Execute's
            // default.
            return await _RequestAPI.Execute<PromptsSentRequest, PromptsSentHeader, PromptsSentRespone>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_PromptsSent30days, requestBody, promptsSentHeader);
        }

        public async Task<ForceUpdateResponse> ForceUpdateVersion(ForceUpdateRequest request, ForceUpdateHeader forceUpdateHeader)
        {
            // The path is built from the request's fields; for example, Ide "vscode" and
            // CurrentVersion "1.2.0" append "/vscode/current-version/1.2.0". A null request throws
            // before any call is made. The same object is also sent as the body.
            return await _RequestAPI.Execute<ForceUpdateRequest, ForceUpdateHeader, ForceUpdateResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAi_CheckUpgradeVersion + "/" + request.Ide + "/current-version/" + request.CurrentVersion, request, forceUpdateHeader);
        }

        public async Task<FeedBackResponse> FeedBack(FeedBackRequest requestBody, FeedBackHeader feedBackHeader, Dictionary<string, string> FileUploads) 
        {
            // This uses form data with BodyType.Json, while the upload calls use
            // MultipartFormData. Execute decides how that pairing and FileUploads are encoded.
            return await _RequestAPI.Execute<FeedBackRequest, FeedBackHeader, FeedBackResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_FeedBack, requestBody, feedBackHeader, RequestType.Post, RequestFormat.FormData, BodyType.Json, FileUploads);
        }

        public async Task<FeedBackUploadResponse> FeedBackUploadFile(FeedBackUploadRequest requestBody, FeedBackUploadHeader feedBackUploadHeader, Dictionary<string, string> FileUploads)
        {
            // This is the same multipart form-data shape as CodeContextUploadFile, sent to the
            // feedback file path on the vault base.
            return await _RequestAPI.Execute<FeedBackUploadRequest, FeedBackUploadHeader, FeedBackUploadResponse>(_VariableConfig.NonAI_UriVault + _VariableConfig.NonAI_FeedBackUpFile, requestBody, feedBackUploadHeader, RequestType.Post, RequestFormat.FormData, BodyType.MultipartFormData, FileUploads);
        }

        public async Task<CrossCheckResponse> GetCrossCheck(CrossCheckRequest crossCheckRequest, CrossCheckHeader crossCheckHeader)
        {
            // This is a POST to the cross-check path on the chat base.
            return await _RequestAPI.Execute<CrossCheckRequest, CrossCheckHeader, CrossCheckResponse>(_VariableConfig.NonAI_UriChat + _VariableConfig.NonAI_CrossCheck, crossCheckRequest, crossCheckHeader, RequestType.Post);
        }

        public async Task<PromptLibraryResponse> GetPromptLibrary(int page, int size, string name, PromptLibraryRequest requestBody, PromptLibraryHeader promptLibraryHeader)
        {
            // The name is escaped, so characters like "&" or "=" stay in its value. For example,
            // page 2, size 10 and name "sql" give "...?page=2&size=10&name=sql". A null name
            // leaves "name=" with no value.
            var requestPath = $"{_VariableConfig.NonAI_UriChat}{_VariableConfig.NonAI_PromptLibrary}?page={page}&size={size}&name={Uri.EscapeDataString(name ?? string.Empty)}";
            // This is a GET with the built query string, still passing the body and header through
            // to Execute.
            return await _RequestAPI.Execute<PromptLibraryRequest, PromptLibraryHeader, PromptLibraryResponse>(requestPath, requestBody, promptLibraryHeader, RequestType.Get);
        }
    }
}
