/*
 * Calls the repository's conversation endpoints (get all, search, create, rename, delete) for the
 * signed-in user. Every public method follows the same sequence: read the current credentials,
 * build a NewMunticonversationHeader and call the repository through this class's private
 * TryExecute. On a 401 it refreshes the session, rebuilds the header and calls again until
 * MaxtimeRetry refreshes are spent. A null result from TryExecute becomes an ER-00001
 * DomainException. The get, search, create and rename methods throw ER-00000 on any final status
 * other than 200; DeleteConversation reports failure through ConversationResult instead.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.NewConversation;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Common;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.NewConversation.Model;
using Norlelio.Docify.Domain.NewConversation.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{
    public class ConversationService : INewConversationUseCase
    {
        /// <summary>
        /// Supplies MaxtimeRetry, the refresh budget every method starts from.
        /// </summary>
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILogin _Login;

        public ConversationService(IVariableConfig variableConfig,
                           ILocalStorage localStorage,
                         IAlratraRepository VistaCodeRepository,
                         ILogin Login)

        {
            _VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _LocalStorage = localStorage;
            _Login = Login;
        }


        public async Task<List<NewConversationModel>> GetMultiConversation()
        {
            // The request is sent with no properties set in its initializer.
            NewMunticonversationRequest request = new NewMunticonversationRequest()
            {
            };
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            // The header is built again after each RefreshSession, so the next pass sends the
            // renewed session.
            NewMunticonversationHeader header = new NewMunticonversationHeader(credentials);
            // A MaxtimeRetry of 0 still allows one attempt through Math.Max(1, 0), and a first 401
            // then ends the loop because no refresh is left.
            int retryTimes = _VariableConfig.MaxtimeRetry;
            MunticonversationResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.GetMultiConversation(request, header);
                }, Math.Max(1, retryTimes));
                // A null response means this class's TryExecute used up its attempts without
                // getting a success or a returning status.
                if (response == null)
                {
                    throw new DomainException("ER-00001", "Failed to retrieve new conversation");
                }
                // A 401 triggers a session refresh and another pass until retryTimes reaches zero.
                // That budget also sets how many attempts TryExecute makes on the next pass.
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                header = new NewMunticonversationHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            // Maps the conversation list carried in the response to domain models with Mapster.
            return response.MunticonversationDatas.Adapt<List<NewConversationModel>>();
        }
        /// <summary>
        /// Same flow as GetMultiConversation. The search text is passed to SearchNewConversation
        /// along with the empty request, and the header is rebuilt after each refresh the same way.
        /// </summary>
        public async Task<List<NewConversationModel>> SearchMultiConversation(string conversation)
        {
            NewMunticonversationRequest request = new NewMunticonversationRequest()
            {
            };
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            NewMunticonversationHeader header = new NewMunticonversationHeader(credentials);
            int retryTimes = _VariableConfig.MaxtimeRetry;
            MunticonversationResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.SearchNewConversation(conversation, request, header);
                }, Math.Max(1, retryTimes));
                if (response == null)
                {
                    throw new DomainException("ER-00001", "Failed to retrieve new conversation");
                }
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                header = new NewMunticonversationHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            return response.MunticonversationDatas.Adapt<List<NewConversationModel>>();
        }
        /// <summary>
        /// Same retry flow, using CreateNewConversation; the single conversation in response.Data
        /// is mapped and returned.
        /// </summary>
        public async Task<NewConversationModel?> InitNewConversation()
        {
            NewMunticonversationRequest request = new NewMunticonversationRequest()
            {
            };
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            NewMunticonversationHeader header = new NewMunticonversationHeader(credentials);
            int retryTimes = _VariableConfig.MaxtimeRetry;
            NewMunticonversationResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.CreateNewConversation(request, header);
                }, Math.Max(1, retryTimes));
                if (response == null)
                {
                    throw new DomainException("ER-00001", "Failed to retrieve new conversation");
                }
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                header = new NewMunticonversationHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            return response.Data.Adapt<NewConversationModel>();
        }
        /// <summary>
        /// Sends the new name in a RenameConversationRequest through the same retry flow; a non-200
        /// final status throws rather than returning a failed result.
        /// </summary>
        public async Task<ConversationResult> RenameConversation(string conversationId, string nameConversation)
        {
            RenameConversationRequest request = new RenameConversationRequest(nameConversation);
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            NewMunticonversationHeader header = new NewMunticonversationHeader(credentials);
            int retryTimes = _VariableConfig.MaxtimeRetry;
            NewMunticonversationResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.RenameNewConversation(conversationId, request, header);
                }, Math.Max(1, retryTimes));
                if (response == null)
                {
                    throw new DomainException("ER-00001", "Failed to retrieve new conversation");
                }
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                header = new NewMunticonversationHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            // After a 200, IsSuccess is always true and the server's Message is copied into
            // ErrorMessage as is.
            return new ConversationResult()
            {
                IsSuccess = true,
                ErrorMessage = response.Message,
                Conversation = response.Data.Adapt<NewConversationModel>()
            };
        }

        public async Task<ConversationResult> DeleteConversation(string conversationId)
        {
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            NewMunticonversationHeader header = new NewMunticonversationHeader(credentials);
            int retryTimes = _VariableConfig.MaxtimeRetry;
            NewMunticonversationResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.DeleteNewConversation(conversationId, header);
                }, Math.Max(1, retryTimes));
                if (response == null)
                {
                    throw new DomainException("ER-00001", "Failed to retrieve new conversation");
                }
                // A 400 becomes a failed result here, before the 401 check, so it never triggers a
                // refresh. A null or empty Message is replaced by a fixed text. In the other four
                // methods a 400 leaves the loop and is thrown as ER-00000.
                if (response.Status == 400)
                {
                    string message = !string.IsNullOrEmpty(response.Message) ? response.Message : "An error occurred while trying to delete the conversation.";
                    return new ConversationResult()
                    {
                        IsSuccess = false,
                        ErrorMessage = message
                    };
                }
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                header = new NewMunticonversationHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            // Only a final 200 is a success; a 403, 409 or a 401 after the budget runs out comes
            // back here with IsSuccess = false.
            return new ConversationResult()
            {
                IsSuccess = response.Status == 200,
                ErrorMessage = response.Message,
                Conversation = response.Data.Adapt<NewConversationModel>()
            };
        }


        /// <summary>
        /// Runs func for up to times attempts and returns the first response whose Success is true,
        /// or one with status 401, 403, 409 or 400. A 402 or any unlisted status, 500 included,
        /// uses up the attempt and tries again. When attempts run out without such a response it
        /// returns null. Example: with times 2 and two 500 answers, both attempts are spent and
        /// null comes back, which the callers turn into ER-00001.
        /// </summary>
        private async Task<T> TryExecute<T>(Func<Task<T>> func, int times) where T : ResponseBase
        {
            while (times > 0)
            {
                try
                {
                    --times;
                    var response = await func.Invoke();
                    if (response.Success)
                    {
                        return response;
                    }
                    switch (response.Status)
                    {
                        case 401:
                            return response;
                        case 403:
                            return response;
                        case 409:
                            return response;
                        case 400:
                            return response;
                        case 402:
                            // Behaves like an unlisted status: the loop moves to the next attempt
                            // if any remain.
                            continue;
                    }
                }
                catch
                {
                    // A thrown exception uses up its one attempt. The exception is rethrown once none
                    // remain.
                    if (times <= 0)
                    {
                        throw;
                    }
                }
            }
            return null;
        }
    }
}
