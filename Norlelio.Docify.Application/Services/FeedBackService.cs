/*
 * Sends user feedback, and files attached to feedback, through the repository with the current
 * user's credentials in a request header. Both public methods follow one path: build the header
 * and request from the domain model, call the repository through TryExecute, and on a 401 refresh
 * the session and rebuild the header before trying again. After the loop, 403 and 500 become a
 * DomainException with fixed codes. Any other response has its Data mapped onto the domain model
 * with Mapster. The two methods share no state besides the injected dependencies.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using System.IO;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using DomainFeedback = Norlelio.Docify.Domain.FeedBack.Model;
using AppFeedback = Norlelio.Docify.Application.Data.Entity.FeedBack;
using TypeAdapter = Mapster.TypeAdapter;

namespace Norlelio.Docify.Application.Services
{
    public class FeedBackService : CommonService, IFeedBackUseCase
    {
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILogin _Login;
        public FeedBackService(IVariableConfig variableConfig,ILocalStorage localStorage,IAlratraRepository VistaCodeRepository,ILogin Login) 
        {
            _VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _LocalStorage = localStorage;
            _Login = Login;
        }


        public async Task<DomainFeedback.FeedBackModel> FeedBack(DomainFeedback.FeedBackRequestModel request)
        {
            // The header is built again after each session refresh, so a repeated call carries the
            // renewed session.
            DocifyCredentials credential = await _Login.CurrentUserCredential(trackLog: false);
            var feedBackHeader = new AppFeedback.FeedBackHeader(credential);
            var feedBackRequest = new AppFeedback.FeedBackRequest();
            feedBackRequest.Error = request.Error;
            feedBackRequest.AiMsg = request.AiMsg;
            feedBackRequest.MessageFeedback = request.MessageFeedback;
            feedBackRequest.UserMsg = request.UserMsg;
            feedBackRequest.FeedbackType = request.FeedbackType;
            feedBackRequest.FeedBackId = request.FeedBackId;
            // Attachments go under the key "imageFile" with the file's full path as the value.
            // With no ImageFile the dictionary stays empty and is still passed to the repository.
            var FileUploads = new Dictionary<string, string>();
            if (request.ImageFile != null)
            { FileUploads.Add("imageFile", request.ImageFile.FullName); }
            // One budget covers both the value handed to TryExecute and the number of session
            // refreshes. It shrinks by one per refresh, so later attempts pass a smaller number.
            int retryTimes = _VariableConfig.MaxtimeRetry;
            AppFeedback.FeedBackResponse response;
            while (true)
            {
                // Example with MaxtimeRetry 3 and a server that keeps answering 401: TryExecute
                // gets 3, then 2 and 1 after refreshes, then 1 again once retryTimes is 0, because
                // Math.Max keeps it at least 1. That last 401 leaves the loop, so there are four
                // calls and three refreshes. With MaxtimeRetry 0 there is one call and no refresh.
                response = await TryExecute<AppFeedback.FeedBackResponse>(async () => { return await _VistaCodeRepository.FeedBack(feedBackRequest, feedBackHeader, FileUploads); }, Math.Max(1, retryTimes));
                // Only a 401 starts another round; any other status, success or error, leaves the
                // loop at once.
                if (response.Status != 401 || retryTimes <= 0)
                { break; }
                retryTimes--;
                await _Login.RefreshSession();
                feedBackHeader = new AppFeedback.FeedBackHeader(await _Login.CurrentUserCredential(trackLog: false));
            }
            // Only 403 and 500 are turned into exceptions here. Any other status, including a
            // final 401, is mapped from response.Data as is.
            if (response.Status == 403)
            { throw new DomainException("ER_21001", "Run out feedback quota, could not send message"); }
            if (response.Status == 500)
            { throw new DomainException("ER_21002", "File too large"); }
            return TypeAdapter.Adapt<DomainFeedback.FeedBackModel>(response.Data);
        }

        /// <summary>
        /// Uses the same retry and status handling as FeedBack, but for a single file. The header
        /// also carries request.FileName and is rebuilt with it after every refresh. The request
        /// object gets no fields set here.
        /// </summary>
        public async Task<DomainFeedback.FeedBackUploadModel> FeedBackUploadFile(DomainFeedback.FeedBackUploadRequestModel request)
        {
            DocifyCredentials credential = await _Login.CurrentUserCredential(trackLog: false);
            var feedBackHeader = new AppFeedback.FeedBackUploadHeader(credential, request.FileName);
            var feedBackRequest = new AppFeedback.FeedBackUploadRequest();
            int retryTimes = _VariableConfig.MaxtimeRetry;
            var FileUploads = new Dictionary<string, string>();
            FileUploads.Clear();
            // The file name is the dictionary key and the full path is the value. A null FileName
            // makes Add throw ArgumentNullException before any request is sent.
            FileUploads.Add(request.FileName, request.FullFilePath);
            AppFeedback.FeedBackUploadResponse response;
            while (true)
            {
                response = await TryExecute<AppFeedback.FeedBackUploadResponse>(async () => { return await _VistaCodeRepository.FeedBackUploadFile(feedBackRequest, feedBackHeader, FileUploads); }, Math.Max(1, retryTimes));
                if (response.Status != 401 || retryTimes <= 0)
                { break; }
                retryTimes--;
                await _Login.RefreshSession();
                feedBackHeader = new AppFeedback.FeedBackUploadHeader(await _Login.CurrentUserCredential(trackLog: false), request.FileName);
            }
            // 403 and 500 map to the same codes as in FeedBack; a final 401 or any other status
            // falls through to adapting response.Data.
            if (response.Status == 403)
            { throw new DomainException("ER_21001", "Run out feedback quota, could not send message"); }
            if (response.Status == 500)
            { throw new DomainException("ER_21002", "File too large"); }
            return TypeAdapter.Adapt<DomainFeedback.FeedBackUploadModel>(response.Data);
        }
    }
}
