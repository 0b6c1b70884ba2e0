/*
 * Fetches one code completion for the signed-in user. The request model is mapped with Mapster to
 * the repository's request type and sent with a header built from the current credentials. The
 * response is then mapped back to CompletionResponseModel. The repository is called once, with no
 * retry or session refresh.
 */
using Norlelio.Docify.Domain.Completions.UseCase;
using Norlelio.Docify.Domain.Completions.Model;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Application.Data.Entity.Completions;
using Norlelio.Docify.Application.Services;
using Mapster;
using System.Threading;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{
    public class CompletionService : ICompletionUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly ILogin _Login;
        private readonly IAlratraRepository _VistaCodeRepository;

        public CompletionService(IVariableConfig variableConfig,
                           ILocalStorage localStorage,
                           ILogin Login,
                         IAlratraRepository vistaCodeRepository)

        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _Login = Login;
            _VistaCodeRepository = vistaCodeRepository;
        }

        public async Task<CompletionResponseModel?> GetCompletionAsync(CompletionRequestModel completionRequestModel, CancellationToken token)
        {
            // The token is checked only here, before any work starts.
            if (!token.IsCancellationRequested)
            {
                CompletionRequest completionRequest = completionRequestModel.Adapt<CompletionRequest>();
                DocifyCredentials credentials = await _Login.CurrentUserCredential(false);
                Data.Entity.ChatHistory.CompletionHeader completionHeader = new Data.Entity.ChatHistory.CompletionHeader(credentials);
                // Whatever status the repository returns is mapped as is; nothing here checks it.
                CompletionResponse completionResponse = await _VistaCodeRepository.GetCompletionAsync(completionRequest, completionHeader);
                return completionResponse.Adapt<CompletionResponseModel>();
            }
            // Reached only when the token was already cancelled, so this throws
            // OperationCanceledException.
            token.ThrowIfCancellationRequested();
            return null;
        }
    }

}
