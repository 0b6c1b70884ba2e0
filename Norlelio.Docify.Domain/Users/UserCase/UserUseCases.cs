/*
 * Contracts for the session and the account. ILogin signs in through a provider and its callback,
 * gives, syncs and refreshes the credentials, and logs out. IUserUseCase reads and updates the
 * user info, profiles, extension switches and prompt counts.
 */
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Users.Model;

namespace Norlelio.Docify.Domain.Users.UserCase
{
    public interface ILogin
    {
        Task LoginViaClientAsync(string provider, long loginTimeTicks);
        Task HandleCallBack(string callbackQuery);
        Task<DocifyCredentials> CurrentUserCredential(bool trackLog = true);
        Task SyncCredentials(DocifyCredentials credentials);
        Task RefreshSession();
        Task<bool> IsLogined(bool trackLog = true, bool checkExpired = false);
        Task<bool> NeedRefreshState();
        Task LogOut(bool force = false);
        void StopPolling();
    }

    public interface IUserUseCase
    {
        /// <summary>
        /// Both parameters are optional, so GetUserInfo() with no arguments passes true and null.
        /// </summary>
        Task<UserInfoModel> GetUserInfo(bool isCached = true, string profileId = null);
        Task<UserProfileModel> GetUserProfile();
        Task<UserInfoModel> UpdateProfile(ProfileConfig profile);
        Task<UserExtensionConfigModel> GetExtensionConfigAsync();
        Task UpdateExtensionConfig(UserInfoModel userInfo);
        Task<PromptsSentModel> GetPromptsSent7days();
        Task<PromptsSentModel> GetPromptsSent30days();
        Task UpdateProfileStorageAsync(UserInfoModel userInfo);
    }
}
