/*
 * Fetches one page of prompt templates from the remote repository on behalf of the signed-in user
 * and maps the reply to the domain model. Any reply other than status 200 becomes a
 * DomainException with code ER_18001.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.PromptLibrary;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.PromptLibrary.Model;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System.Threading.Tasks;

namespace Norlelio.Docify.Application.Services
{
    public class PromptLibraryService : CommonService, IPromptLibraryUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILogin _Login;

        public PromptLibraryService(IVariableConfig variableConfig, IAlratraRepository VistaCodeRepository, ILogin Login)
        {
            _VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _Login = Login;
        }

        /// <summary>
        /// One page of the prompt templates whose name contains name. A 401 refreshes the session
        /// and asks again with the new token.
        /// </summary>
        public async Task<PromptLibraryModel> GetPromptLibrary(int page, int size, string name)
        {
            // The header is built inside the lambda from the credential it is handed, so each call
            // it makes carries the token current at that moment.
            var response = await TryExecuteSignedIn(_Login, _VariableConfig.MaxtimeRetry,
                credential => _VistaCodeRepository.GetPromptLibrary(page, size, name, new PromptLibraryRequest(), new PromptLibraryHeader(credential)));
            // The null-conditional also catches a missing reply: null compared with 200 is
            // unequal, so it throws like a failed status.
            if (response?.Status != 200)
                throw new DomainException("ER_18001", "Can't get prompt library.");

            // The whole reply is mapped, not only its data part.
            return response.Adapt<PromptLibraryModel>();
        }
    }
}
