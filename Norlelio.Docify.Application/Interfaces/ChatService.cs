/*
 * Serves chat data for the current user: history pages, suggested questions, new message ids and
 * the active conversation id. Most network calls take the credential from ILogin, build a request
 * header from it and run the repository call through TryExecute. On a 401 they refresh the session
 * and try again within the MaxtimeRetry budget. InitHistory caches the first history page under
 * CHAT_HISTORY, and GetChatHistory reads it back. The active conversation id lives in a static
 * field shared by all instances and is saved per profile in local storage under CONVERSATION_ID.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Const;
using Norlelio.Docify.Application.Data.Entity.ChatHistory;
using Norlelio.Docify.Application.Data.Entity.ChatInit;
using Norlelio.Docify.Application.Data.Entity.SuggestQuestion;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Application.Services;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Exceptions.Constaint;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Interfaces
{
    public class ChatService : CommonService, IChatUserCase, IAsyncDisposable
    {
        /// <summary>
        /// Static, so every ChatService instance sees and changes the same id; empty means it has
        /// not yet been read from storage or set.
        /// </summary>
        private static string conversationId = string.Empty;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly ILogin _Login;
        /// <summary>
        /// Only DisposeAsyncCore reads or writes this flag.
        /// </summary>
        private bool _disposed = false;

        public ChatService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository VistaCodeRepository, ILogin Login)
        {
            this._VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _LocalStorage = localStorage;
            _Login = Login;
        }

        /// <summary>
        /// createdAt 0 reads the cached first page when CHAT_HISTORY holds convId's page. Any other
        /// value, another conversation or a missing cache goes to the service with a page size of 6.
        /// </summary>
        public async Task<ChatHistoryModel> GetChatHistory(double createdAt, string convId)
        {
            // The page size is fixed at 6 here, while InitHistory takes PageSizeHistory from
            // config.
            var requestModel = new ChatHistoryRequest(createdAt, 6, convId);
            // retryTimes counts session refreshes, while each TryExecute call still gets the full
            // MaxtimeRetry. With MaxtimeRetry = 2, a run of 401s makes at most 3 wrapped requests
            // before the loop stops.
            var retryTimes = _VariableConfig.MaxtimeRetry;
            ChatHistoryResponse response;
            while (true)
            {
                // The cache test runs on each pass. If the cached page has no entries,
                // FirstOrDefault gives null, so the cache is used only when convId is null too.
                if (createdAt != 0 || !_LocalStorage.Exists(StorageKeyConstaint.CHAT_HISTORY) || _LocalStorage.Get<ChatHistoryModel>(StorageKeyConstaint.CHAT_HISTORY).Data.FirstOrDefault()?.ConvId != convId)
                {
                    // The credential is read inside the loop so that the request sent after
                    // RefreshSession carries the new token.
                    var credential = await _Login.CurrentUserCredential(false);
                    var header = new ChatHistoryHeader(credential);
                    response = await TryExecute(async () =>
                    {
                        return await _VistaCodeRepository.GetChatHistory(requestModel, header);
                    }, _VariableConfig.MaxtimeRetry);

                    // Leaves the loop on any non-401 status or when no refreshes are left; a final
                    // 401 then falls to the status check below.
                    if (response.Status != 401 || retryTimes <= 0) break;

                    await _Login.RefreshSession();
                    retryTimes--;
                }
                else
                {
                    return _LocalStorage.Get<ChatHistoryModel>(StorageKeyConstaint.CHAT_HISTORY);
                }
            }

            // Anything but 200, including a 401 after the budget is spent, ends in the generic
            // ER-00000 error.
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            return response.Data.Adapt<ChatHistoryModel>();
        }

        public async Task<ChatHistoryModel> InitHistory()
        {
            // createdAt 0 with an empty conversation id builds the request whose result
            // GetChatHistory later serves from cache for createdAt 0.
            double _createdAt = 0;
            string _convId = String.Empty;
            ChatHistoryRequest requestModel = new ChatHistoryRequest(_createdAt, _VariableConfig.PageSizeHistory, _convId);
            var userCredential = await _Login.CurrentUserCredential(false);
            var header = new ChatHistoryHeader(userCredential);
            // This call goes straight to the repository, with no TryExecute wrapper and no 401
            // refresh, so a 401 surfaces as the ER-00000 error.
            var response = await _VistaCodeRepository.GetChatHistory(requestModel, header);
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            var model = response.Data.Adapt<ChatHistoryModel>();
            // GetChatHistory returns this cached page for createdAt 0 when its first entry's
            // ConvId matches; only Store is called here, with no Load or Persist.
            _LocalStorage.Store<ChatHistoryModel>(StorageKeyConstaint.CHAT_HISTORY, model);
            return model;
        }

        public async ValueTask DisposeAsync()
        {
            // Marks the instance disposed, then suppresses finalization; the class holds nothing
            // else to release.
            await this.DisposeAsyncCore();

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCore()
        {
            // The guard turns repeated disposal into a no-op; subclasses can override this method
            // to add their own cleanup.
            if (!this._disposed)
            {
                this._disposed = true;
            }
        }

        /// <summary>
        /// Refreshes the session on a 401 and asks again with the renewed header.
        /// </summary>
        public async Task<ChatSuggestQuestionModel> GetChatSuggestQuestion(string question)
        {
            var requestModel = new SuggestQuestionRequest(question);
            // The credential is read once before the loop; after a refresh, the header is rebuilt
            // from a fresh credential at the end of the pass.
            var credential = await _Login.CurrentUserCredential(false);
            var header = new SuggestQuestionHeader(credential);
            var retryTimes = _VariableConfig.MaxtimeRetry;
            SuggestQuestionResponse response;
            while (true)
            {
                // The inner retry count shrinks as refreshes are used, never below 1: with
                // MaxtimeRetry = 2 the passes get 2, 1 and 1.
                response = await TryExecute(async () => await _VistaCodeRepository.GetSuggestQuestionAsync(requestModel, header),
                    Math.Max(1, retryTimes));

                // A null result stops here with ER_11001, so Status is never read on null.
                if (response == null)
                    throw new DomainException(ErrorCode.ER_11001, "Failed to retrieve suggest question response.");

                if (response.Status != 401 || retryTimes <= 0) break;

                await _Login.RefreshSession();
                header = new SuggestQuestionHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }

            // A 401 still present after the last refresh also lands here as ER_11003.
            if (response.Status != 200)
                throw new DomainException(ErrorCode.ER_11003, "Service related question unavailable.");

            return response.Data.Adapt<ChatSuggestQuestionModel>();
        }

        /// <summary>
        /// Asks the service for a new message id in convId, refreshing on a 401 as above.
        /// </summary>
        public async Task<string> GetMessageIdAsync(string convId)
        {
            var requestModel = new ChatInitMessageIdRequest(convId);
            var credential = await _Login.CurrentUserCredential(false);
            var header = new ChatInitMessageIdHeader(credential);
            var retryTimes = _VariableConfig.MaxtimeRetry;
            ChatInitMessageIdResponse response;
            while (true)
            {
                // Same loop as GetChatSuggestQuestion, but a null response and a non-200 status
                // both raise ER_16001, so callers cannot tell them apart by code.
                response = await TryExecute(async () => await _VistaCodeRepository.GetChatMessageId(requestModel, header),
                    Math.Max(1, retryTimes));

                if (response == null)
                    throw new DomainException(ErrorCode.ER_16001, "Can't get message id.");

                if (response.Status != 401 || retryTimes <= 0) break;

                await _Login.RefreshSession();
                header = new ChatInitMessageIdHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }

            if (response.Status != 200)
                throw new DomainException(ErrorCode.ER_16001, "Can't get message id.");

            // Only the message id is taken from the payload.
            return response.Data.MessageId;
        }
        
        public async Task<string> GetConversationIdAsync()
        {
            // Storage is consulted only while the static id is empty; once set, the id is returned
            // without reading storage or checking the current profile.
            if (string.IsNullOrEmpty(ChatService.conversationId))
            {
                // Load runs before Exists so the lookup sees what was last stored, by any
                // instance.
                this._LocalStorage.Load();
                if (this._LocalStorage.Exists(StorageKeyConstaint.CONVERSATION_ID))
                {
                    var credential = await CurrentUserCredential();
                    var listChatHis = this._LocalStorage.Get<List<ChatHistoryInfoModel>>(StorageKeyConstaint.CONVERSATION_ID);
                    // Picks the entry whose ProfileId matches the current credential; with no
                    // match the id stays empty, so the next call reads storage again.
                    ChatService.conversationId = listChatHis?.FirstOrDefault(x => x.ProfileId == credential.ProfileId)?.ConverId ?? string.Empty;
                }
            }
            return ChatService.conversationId;
        }

        public async Task<bool> ChangeConversationIdAsync(string converId)
        {
            // Changes only the shared in-memory id; SaveConversationIdAsync has to run afterwards
            // to keep it in storage. The method never awaits, so it completes synchronously.
            ChatService.conversationId = converId;
            return true;
        }

        public async Task<bool> SaveConversationIdAsync()
        {
            // The entry pairs the current profile with whatever the shared id holds at this
            // moment, including an empty string.
            var conversationEntry = new ChatHistoryInfoModel()
            {
                ProfileId = (await CurrentUserCredential()).ProfileId,
                ConverId = ChatService.conversationId,
            };
            _LocalStorage.Load();
            // Keeps one entry per ProfileId: an existing entry gets its ConverId replaced, a
            // missing one is appended, and with no list yet a one-item list is stored.
            if (_LocalStorage.Exists(StorageKeyConstaint.CONVERSATION_ID))
            {
                var credential = await CurrentUserCredential();
                var lstConfig = _LocalStorage.Get<List<ChatHistoryInfoModel>>(StorageKeyConstaint.CONVERSATION_ID);
                var found = lstConfig.FirstOrDefault(x => x.ProfileId == conversationEntry.ProfileId);
                if (found == null)
                {
                    lstConfig.Add(conversationEntry);
                }
                else
                {
                    found.ConverId = conversationEntry.ConverId;
                }
                _LocalStorage.Store<List<ChatHistoryInfoModel>>(StorageKeyConstaint.CONVERSATION_ID, lstConfig);
            }
            else
            {
                _LocalStorage.Store<List<ChatHistoryInfoModel>>(StorageKeyConstaint.CONVERSATION_ID, new List<ChatHistoryInfoModel>() { conversationEntry });
            }
            // Persist runs after either branch, writing the updated list out.
            _LocalStorage.Persist();

            return true;
        }

        private async Task<DocifyCredentials> CurrentUserCredential()
        {
            // Passes false to ILogin.CurrentUserCredential, as every credential read in this class
            // does.
            return await _Login.CurrentUserCredential(false);
        }

    }
}
