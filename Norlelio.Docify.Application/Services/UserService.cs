/*
 * Reads and updates the current user's account data: user info, profile, extension switches,
 * prompt counts and the stored quota. Remote calls take the credential from ILogin and go through
 * the repository, mostly inside TryExecute. The profile and prompt-count requests refresh the
 * session and try again on a 401. Results are kept in local storage under LOGIN_INFO,
 * KEY_USERPROFILE and CONFIG_EXTENSION. Each write path calls Load first and Persist last, and
 * extension switches are stored as one list with an entry per profile id.
 */
using Norlelio.Docify.Application.Const;
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Data.Entity.UpdateUserProfile;
using Norlelio.Docify.Application.Data.Entity.UserInfo;
using Norlelio.Docify.Application.Data.Entity.Userprofile;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Exceptions.Constaint;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norlelio.Docify.Application.Data.Entity.PromptsSent;
using Norlelio.Docify.Application.Data.Entity;

namespace Norlelio.Docify.Application.Services
{
    public class UserService : CommonService, IUserUseCase
    {
        private readonly IAlratraRepository _VistaCodeRepository;
        private readonly ILocalStorage _LocalStorage;
        private readonly IVariableConfig _VariableConfig;
        private readonly ILogin _Login;
        public UserService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository VistaCodeRepository, ILogin login)
        {
            _VariableConfig = variableConfig;
            _VistaCodeRepository = VistaCodeRepository;
            _LocalStorage = localStorage;
            _Login = login;
        }

        /// <summary>
        /// isCached true reads LOGIN_INFO only and throws ER-00000 if it is missing; false always
        /// fetches, overwrites LOGIN_INFO and persists.
        /// </summary>
        public async Task<UserInfoModel> GetUserInfo(bool isCached = true, string profileId = null)
        {
            if (!isCached)
            {
                var requestData = new UserInfoRequest();
                DocifyCredentials userCredential = await CurrentUserCredential();
                // A null profileId falls back to the credential's ProfileId; a given one changes
                // only the header, and the result is still stored as LOGIN_INFO.
                if (profileId == null)
                {
                    profileId = userCredential.ProfileId;
                }
                var header = new UserInfoHeader(profileId, userCredential.AccessToken);
                // This call is not wrapped in TryExecute and has no 401 refresh, so any non-200
                // status becomes ER-00000.
                var response = await _VistaCodeRepository.UserInfo(requestData, header);
                if (response.Status != 200)
                {
                    throw new DomainException("ER-00000", "An error occurred, please reload the app.");
                }
                var userInfo = response.Data.User.Adapt<UserInfoModel>();
                _LocalStorage.Load();
                _LocalStorage.Store<UserInfoModel>(StorageKeyConstaint.LOGIN_INFO, userInfo);
                _LocalStorage.Persist();
                return userInfo;
            }
            else
            {
                _LocalStorage.Load();
                // isCached is always true in this branch, so only the key check decides.
                if (this._LocalStorage.Exists(StorageKeyConstaint.LOGIN_INFO) && isCached)
                {
                    return this._LocalStorage.Get<UserInfoModel>(StorageKeyConstaint.LOGIN_INFO);
                }
                else
                {
                    throw new Domain.Exceptions.DomainException("ER-00000", "An error occurred, please reload the app.");
                }
            }
        }

        public async Task<UserProfileModel> GetUserProfile()
        {
            string profileKey = StorageKeyConstaint.KEY_USERPROFILE;
            _LocalStorage.Load();
            // Once a profile is stored, it is returned without contacting the service; this method
            // never refreshes it.
            if (this._LocalStorage.Exists(profileKey))
            {
                return this._LocalStorage.Get<UserProfileModel>(profileKey);
            }

            // retryTimes counts session refreshes after a 401. Each TryExecute call also gets the
            // full MaxtimeRetry on its own.
            var retryTimes = _VariableConfig.MaxtimeRetry;
            var requestModel = new UserprofileRequest();
            UserprofileResponse response;

            while (true)
            {
                // The credential is read again on each pass so that a request sent after
                // RefreshSession carries the new token.
                var userCredential = await CurrentUserCredential();
                var header = new UserprofileHeader(userCredential);
                response = await TryExecute(async () =>
                {
                    return await _VistaCodeRepository.UserProfile(requestModel, header);
                }, _VariableConfig.MaxtimeRetry);

                // The loop stops on any non-401 status, or once the refresh budget is used up.
                // With MaxtimeRetry = 2 there are at most 3 requests, each wrapped in TryExecute.
                if (response.Status != 401 || retryTimes <= 0) break;

                await _Login.RefreshSession();
                retryTimes--;
            }

            if (response.Status != 200)
            {
                throw new DomainException(ErrorCode.ER_10005, "Can't get user profile.");
            }
            // The whole response is mapped here, not its Data part as in the other methods.
            var userprofileResult = response.Adapt<UserProfileModel>();
            _LocalStorage.Store<UserProfileModel>(profileKey, userprofileResult);
            _LocalStorage.Persist();
            return userprofileResult;
        }

        public async Task<UserInfoModel> UpdateProfile(Norlelio.Docify.Domain.Users.Model.ProfileConfig profile)
        {
            DocifyCredentials credential = await CurrentUserCredential();
            // Only the new profile id is sent, and there is no 401 refresh, so a rejected token
            // ends in ER-00000.
            var requestModel = new UpdateUserProfileRequest(profile.Id);
            var updateUserProfileHeader = new UpdateUserProfileHeader(credential);
            UpdateUserProfileResponse response = await TryExecute(async () =>
            {
                return await _VistaCodeRepository.UpdateUserProfile(requestModel, updateUserProfileHeader);
            }, _VariableConfig.MaxtimeRetry);
            if (response.Status != 200)
            {
                throw new DomainException("ER-00000", "An error occurred, please reload the app.");
            }
            var userInfo = response.Data.User.Adapt<UserInfoModel>();
            _LocalStorage.Load();
            // LOGIN_INFO is overwritten before the credential is changed, so if SyncCredentials
            // fails, the stored user already reflects the new profile.
            _LocalStorage.Store<UserInfoModel>(StorageKeyConstaint.LOGIN_INFO, userInfo);
            _LocalStorage.Persist();
            // The same credential object, now carrying profile.Id, is handed to SyncCredentials.
            credential.ProfileId = profile.Id;
            await _Login.SyncCredentials(credential);
            return userInfo;
        }

        public async Task<UserExtensionConfigModel> GetExtensionConfigAsync()
        {
            // With no stored list, or no entry for the current ProfileId, this new model is
            // returned as is, with its default values.
            var userExtensionConfig = new UserExtensionConfigModel();
            // Storage is loaded here, so this reads the switches as last stored, by any instance.
            _LocalStorage.Load();
            if (_LocalStorage.Exists(StorageKeyConstaint.CONFIG_EXTENSION))
            {
                var credential = await CurrentUserCredential();
                var lstConfig = _LocalStorage.Get<List<UserExtensionConfigModel>>(StorageKeyConstaint.CONFIG_EXTENSION);
                if (lstConfig != null && lstConfig.Count > 0)
                {
                    // Entries are matched by the credential's ProfileId, and the four fields are
                    // copied into a fresh model rather than returning the stored one.
                    var configEx = lstConfig.FirstOrDefault(x => x.ProfileId == credential.ProfileId);
                    if (configEx != null)
                    {
                        userExtensionConfig.ProfileId = configEx.ProfileId;
                        userExtensionConfig.PreviousMessageStatus = configEx.PreviousMessageStatus;
                        userExtensionConfig.SuggestNextPromptStatus = configEx.SuggestNextPromptStatus;
                        userExtensionConfig.AutoCompleteStatus = configEx.AutoCompleteStatus;
                    }
                }
            }            
            return userExtensionConfig;
        }

        public async Task UpdateExtensionConfig(UserInfoModel userInfo)
        {
            // The entry is keyed by userInfo.ProfileConfig.Id, while GetExtensionConfigAsync looks
            // it up by the credential's ProfileId, so a saved entry is found only when the two ids
            // agree.
            var userExtensionConfigModel = new UserExtensionConfigModel()
            {
                ProfileId = userInfo.ProfileConfig.Id,
                PreviousMessageStatus=userInfo.ExtensionConfig.EnablePreviousMessage,
                SuggestNextPromptStatus=userInfo.ExtensionConfig.EnableSuggestNextPrompt,
                AutoCompleteStatus=userInfo.ExtensionConfig.EnableAutoComplete,
            };
            _LocalStorage.Load();
            if (_LocalStorage.Exists(StorageKeyConstaint.CONFIG_EXTENSION))
            {
                var credential = await CurrentUserCredential();
                var lstConfig = _LocalStorage.Get<List<UserExtensionConfigModel>>(StorageKeyConstaint.CONFIG_EXTENSION);
                // Keeps one entry per profile: a match gets its three switches overwritten,
                // otherwise the new entry is appended; with no stored list, a one-item list is
                // created.
                var found = lstConfig.FirstOrDefault(x=> x.ProfileId == userExtensionConfigModel.ProfileId);
                if(found == null)
                {
                    lstConfig.Add(userExtensionConfigModel);
                }
                else
                {

                    found.PreviousMessageStatus = userExtensionConfigModel.PreviousMessageStatus;
                    found.SuggestNextPromptStatus = userExtensionConfigModel.SuggestNextPromptStatus;
                    found.AutoCompleteStatus = userExtensionConfigModel.AutoCompleteStatus;
                }
                _LocalStorage.Store<List<UserExtensionConfigModel>>(StorageKeyConstaint.CONFIG_EXTENSION, lstConfig);
            }
            else
            {
                _LocalStorage.Store<List<UserExtensionConfigModel>>(StorageKeyConstaint.CONFIG_EXTENSION, new List<UserExtensionConfigModel>() { userExtensionConfigModel});
            }
            // Persist runs after either branch, writing the updated list out.
            _LocalStorage.Persist();
        }

		private async Task<DocifyCredentials> CurrentUserCredential()
        {
            // Passes false to ILogin.CurrentUserCredential, as the direct calls in this class also
            // do.
            return await _Login.CurrentUserCredential(false);
        }

        /// <summary>
        /// Returns the prompt count for the last 7 days. On a 401 it refreshes the session and sends
        /// the renewed header.
        /// </summary>
        public async Task<PromptsSentModel> GetPromptsSent7days()
        {
            var promptsRequest = new PromptsSentRequest();
            var userCredential = await _Login.CurrentUserCredential(false);
            var promptsHeader = new PromptsSentHeader(userCredential);
            var retryTimes = _VariableConfig.MaxtimeRetry;
            PromptsSentRespone response;
            while (true)
            {
                // retryTimes is passed to TryExecute and it shrinks with each pass, so later
                // attempts get a smaller inner retry count, never less than one attempt.
                response = await TryExecute(async () => await _VistaCodeRepository.GetPromptsSent7days(promptsRequest, promptsHeader),
                    Math.Max(1, retryTimes));

                // A null result stops with ER_14001 before Status is read.
                if (response == null)
                    throw new DomainException(ErrorCode.ER_14001, "An error occurred while fetching prompt data for 7 days.");

                // With MaxtimeRetry = 2 there are at most 3 passes; a 401 still present on the
                // last pass falls through to the status check.
                if (response.Status != 401 || retryTimes <= 0) break;

                await _Login.RefreshSession();
                promptsHeader = new PromptsSentHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }

            // Any status other than 200, including a final 401, throws the generic error.
            if (response.Status != 200)
            {
                throw new DomainException("ER_00000", "An error occurred, please reload the app");
            }

            // Only Total is carried over from the response.
            return new PromptsSentModel()
            {
                Total = response.Total
            };
        }

        /// <summary>
        /// Same loop as GetPromptsSent7days against the 30-day call. Inner retries shrink from
        /// MaxtimeRetry to a floor of 1, the header is rebuilt after each refresh, and a null
        /// result throws ER_14002.
        /// </summary>
        public async Task<PromptsSentModel> GetPromptsSent30days()
        {
            var promptsRequest = new PromptsSentRequest();
            var userCredential = await _Login.CurrentUserCredential(false);
            var promptsHeader = new PromptsSentHeader(userCredential);
            var retryTimes = _VariableConfig.MaxtimeRetry;
            PromptsSentRespone response;
            while (true)
            {
                response = await TryExecute(async () => await _VistaCodeRepository.GetPromptsSent30days(promptsRequest, promptsHeader),
                    Math.Max(1, retryTimes));

                if (response == null)
                    throw new DomainException(ErrorCode.ER_14002, "An error occurred while fetching prompt data for 30 days.");

                if (response.Status != 401 || retryTimes <= 0) break;

                await _Login.RefreshSession();
                promptsHeader = new PromptsSentHeader(await _Login.CurrentUserCredential(false));
                retryTimes--;
            }

            if (response.Status != 200)
            {
                throw new DomainException("ER_00000", "An error occurred, please reload the app");
            }

            return new PromptsSentModel()
            {
                Total = response.Total
            };
        }

        /// <summary>
        /// Copies only Quota from userInfo onto the stored LOGIN_INFO; all other stored fields stay
        /// as they were.
        /// </summary>
        public async Task UpdateProfileStorageAsync(UserInfoModel userInfo)
        {
            _LocalStorage.Load();
            // With no LOGIN_INFO stored, nothing is written, though Persist still runs.
            if (_LocalStorage.Exists(StorageKeyConstaint.LOGIN_INFO))
            {
                var credential = await CurrentUserCredential();
                var user = _LocalStorage.Get<UserInfoModel>(StorageKeyConstaint.LOGIN_INFO);
                user.Quota = userInfo.Quota;
                _LocalStorage.Store<UserInfoModel>(StorageKeyConstaint.LOGIN_INFO, user);
            }
            _LocalStorage.Persist();
        }
    }
}
