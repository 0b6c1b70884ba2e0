/*
 * Sends a previous answer and its conversation id to the repository for a cross check and returns
 * the result as a domain model. A private retry helper makes the call, and an outer loop wraps it:
 * after a 401 the loop refreshes the session and rebuilds the header. One budget read from config
 * sets both how many refreshes are allowed and how many attempts the helper makes on each pass.
 * The final status is then checked, and the response is copied into a CrossCheckModel.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.CrossCheck;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Common;
using Norlelio.Docify.Domain.CrossCheck.Model;
using Norlelio.Docify.Domain.CrossCheck.UseCase;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{
    public class CrossCheckService : ICrossCheckUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILogin _Login;
        public CrossCheckService(IVariableConfig variableConfig,
                           ILocalStorage localStorage,
                         IAlratraRepository vistaCodeRepository,
                                ILogin login)

        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _VistaCodeRepository = vistaCodeRepository;
            _Login = login;
        }

        /// <summary>
        /// Asks the server to check a previous answer against web sources. Throws ER_17001 when no
        /// response is obtained, and ER_00000 for any final status other than 200.
        /// </summary>
        public async Task<CrossCheckModel?> CrossCheck(CrossCheckRequestModel requestModel)
        {
            DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
            CrossCheckHeader header = new CrossCheckHeader(credentials);
            // The body is built once and reused on every attempt and every pass. Only the header
            // changes after a session refresh.
            CrossCheckRequest requestBody = new CrossCheckRequest
            {
                PrevAnswer = requestModel.PrevAnswer,
                ConvId = requestModel.ConvId,
                NumResults = requestModel.NumResults,
            };
            // Example with MaxtimeRetry 2. The first pass makes 2 attempts. On a 401 the session
            // is refreshed and the budget drops to 1, so the next pass makes 1 attempt. After
            // another 401 the budget drops to 0, and Math.Max still allows 1 attempt. A third 401
            // then breaks the loop and ends in ER_00000.
            int retryTimes = _VariableConfig.MaxtimeRetry;
            CrossCheckResponse response;
            while (true)
            {
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.GetCrossCheck(requestBody, header);
                }, Math.Max(1, retryTimes));
                // A null comes only from the helper below, when its attempts run out on statuses
                // it retries, such as 400 or 500.
                if (response == null)
                {
                    throw new DomainException("ER_17001", "Failed to complete cross check. Please try again later.");
                }
                // On a 401 the session is refreshed and the next pass sends the renewed header.
                if (response.Status != 401 || retryTimes <= 0)
                {
                    break;
                }
                await _Login.RefreshSession();
                // The credential is read again after the refresh so that the next pass sends the
                // renewed session.
                header = new CrossCheckHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }
            // This is reached by a 403 or 409 from the helper, by a 401 left after the budget is
            // spent, or by a successful response whose Status is not 200.
            if (response.Status != 200)
            {
                throw new DomainException("ER_00000", "An error occurred, please reload the app");
            }
            // Copies the response field by field. Missing Citations or Results lists become empty
            // lists, so callers never receive null collections.
            return new CrossCheckModel
            {
                Message = response.Message,
                Status = response.Status,
                Success = response.Success,
                Data = new CrossCheckModel.CrossCheckData
                {
                    CanSearch = response.Data.CanSearch,
                    Message = response.Data.Message,
                    Quota = response.Data.Quota,
                    Citations = response.Data.Citations?.Select(citation => new CrossCheckModel.Citation
                    {
                        MessageId = citation.MessageId,
                        Summary = citation.Summary,
                        Id = citation.Id,
                        CreatedAt = citation.CreatedAt,
                        UpdatedAt = citation.UpdatedAt,
                        Results = citation.Results?.Select(result => new CrossCheckModel.CrossCheckResult
                        {
                            Title = result.Title,
                            Link = result.Link,
                            DisplayLink = result.DisplayLink,
                            Snippet = result.Snippet,
                            Id = result.Id
                        })?.ToList() ?? new List<CrossCheckModel.CrossCheckResult>()
                    })?.ToList() ?? new List<CrossCheckModel.Citation>()
                }
            };
        }
        /// <summary>
        /// Returns at once on 401, 403 and 409. A 400, a 500 and any other failed status are
        /// retried. Returns null when attempts run out.
        /// </summary>
        private async Task<T> TryExecute<T>(Func<Task<T>> func, int times) where T : ResponseBase
        {
            while (times > 0)
            {
                try
                {
                    // The attempt is counted before the call, so the loop ends even when every
                    // response is a retryable failure. A times of 1 makes exactly one call.
                    --times;
                    var response = await func.Invoke();
                    if (response.Success)
                    {
                        return response;
                    }
                    // A failed status not listed here leaves the switch and is retried while
                    // attempts remain.
                    switch (response.Status)
                    {
                        case 401:
                            return response;
                        case 403:
                            return response;
                        case 409:
                            return response;
                    }
                }
                catch
                {
                    // A thrown exception uses up its attempt. Earlier exceptions are swallowed and
                    // the call is retried, and the last one is rethrown.
                    if (times <= 0)
                    {
                        throw;
                    }
                }
            }
            // T has no new() constraint here, so running out of attempts yields null. CrossCheck
            // turns that null into ER_17001.
            return null;
        }
    }
}
