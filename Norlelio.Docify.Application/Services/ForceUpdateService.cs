/*
 * Asks the repository whether the running version must be updated, sending the current version and
 * Ide with a header built from no arguments. The call goes through TryExecute with the configured
 * retry budget, passed as at least 1. A null response or a non-200 status becomes a
 * DomainException. A 200 response is mapped whole, not just its Data, onto
 * ForceUpdateResponseModel with Mapster.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.ForceUpdate.Model;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using DomainUpdate = Norlelio.Docify.Domain.ForceUpdate.Model;
using TypeAdapter = Mapster.TypeAdapter;
using AppUpdate = Norlelio.Docify.Application.Data.Entity.ForceUpdate;
using Norlelio.Docify.Domain.FeedBack.UseCase;

namespace Norlelio.Docify.Application.Services
{
    public class ForceUpdateService : CommonService, IForceUpdateUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILogin _Login;
        public ForceUpdateService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository VistaCodeRepository, ILogin Login) 
        {
            _VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _LocalStorage = localStorage;
            _Login = Login;
        }

        public async Task<ForceUpdateResponseModel> CheckForceUpdateVersion(ForceUpdateRequestModel request)
        {
            // The header takes no credential, so no login call happens before this request.
            var header = new AppUpdate.ForceUpdateHeader();
            var forceUpdateRequest = new AppUpdate.ForceUpdateRequest
            {
                CurrentVersion = request.CurrentVersion,
                Ide = request.Ide
            };
     
            // The budget is handed to TryExecute. It is not decreased inside this loop.
            int retryTimes = _VariableConfig.MaxtimeRetry;

            AppUpdate.ForceUpdateResponse response;
            while (true)
            {
                response = await TryExecute<AppUpdate.ForceUpdateResponse>(async () => { return await _VistaCodeRepository.ForceUpdateVersion(forceUpdateRequest, header); }, Math.Max(1, retryTimes));
                if(response == null)
                { throw new DomainException("ER_15001", "An error occurred."); }
                // Every status other than 200 throws here, so only a 200 response reaches the
                // break test below and leaves the loop. ER_15001 marks a missing response and
                // ER_00000 any status other than 200.
                if (response.Status != 200)
                { throw new DomainException("ER_00000", "An error occurred, please reload the app"); }
                if (response.Status != 401 || retryTimes <= 0)
                { break; }
                await _Login.RefreshSession();
            }

            return TypeAdapter.Adapt<DomainUpdate.ForceUpdateResponseModel>(response);

        }

    }
}
