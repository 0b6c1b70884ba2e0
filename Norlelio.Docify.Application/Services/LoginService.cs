using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Const;
using Norlelio.Docify.Application.Data.Entity;
using Norlelio.Docify.Application.Data.Entity.RefreshToken;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Mapster;
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Norlelio.Docify.Application.Services
{
    /// <summary>
    /// Signs in through the browser with a PKCE code, keeps the session in the encrypted storage
    /// and renews its access token on a timer. The timer is shared by every instance of the
    /// process.
    /// </summary>
    public class LoginService : CommonService, ILogin
    {
        private static Timer _refreshTimer;
        private readonly IVariableConfig _VariableConfig;
        private readonly ILocalStorage _LocalStorage;
        private readonly IAlratraRepository _VistaCodeRepository;

        public LoginService(IVariableConfig variableConfig, ILocalStorage localStorage, IAlratraRepository VistaCodeRepository)
        {
            _VariableConfig = variableConfig;
            _LocalStorage = localStorage;
            _VistaCodeRepository = VistaCodeRepository;
            if (_refreshTimer == null && _LocalStorage.Exists(StorageKeyConstaint.CREDENTIALS))
            {
                StartPolling();
            }
        }

        /// <summary>
        /// Keeps a new code verifier with the login time in storage, where the instance that
        /// receives the /vistalogin callback finds it, and opens the sign-in page of the provider.
        /// </summary>
        public async Task LoginViaClientAsync(string provider, long loginTimeTicks)
        {
            var random = new byte[32];
            string verifier, challenge;
            using (var rng = RandomNumberGenerator.Create())
            using (var sha = SHA256.Create())
            {
                rng.GetBytes(random);
                verifier = Base64Url(random);
                challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
            }
            _LocalStorage.Load();
            _LocalStorage.Store(StorageKeyConstaint.LOGIN_VERIFIER, new LoginVerifier { Verifier = verifier, State = loginTimeTicks.ToString() });
            _LocalStorage.Persist();
            // The shell opens the address in the default browser.
            Process.Start("explorer.exe", $"{_VariableConfig.NonAI_Uri}{_VariableConfig.NonAI_AuthPath}?provider={provider}&code_challenge={challenge}&state={loginTimeTicks}");
        }

        /// <summary>
        /// callbackQuery is the query string the sign-in page hands to /vistalogin: code, state and
        /// isExternal. The code is exchanged with the stored verifier for the session and the user.
        /// </summary>
        public async Task HandleCallBack(string callbackQuery)
        {
            var query = HttpUtility.ParseQueryString(callbackQuery.Trim().Trim('"'));
            _LocalStorage.Load();
            if (!_LocalStorage.Exists(StorageKeyConstaint.LOGIN_VERIFIER))
                throw new DomainException("ER_10004", "No sign-in was started.");
            var loginVerifier = _LocalStorage.Get<LoginVerifier>(StorageKeyConstaint.LOGIN_VERIFIER);
            if (loginVerifier.State != query["state"])
                throw new DomainException("ER_10004", "The sign-in does not match the one started.");

            var isExternal = string.Equals(query["isExternal"], "true", StringComparison.OrdinalIgnoreCase);
            var request = new VerifiedRequest(loginVerifier.Verifier, query["code"], isExternal);
            var response = isExternal ? await _VistaCodeRepository.VerifyExternal(request) : await _VistaCodeRepository.Verify(request);
            if (response.Status != 200)
                throw new DomainException("ER_10004", "Sign-in failed, please try again.");

            var credentials = new DocifyCredentials
            {
                AccessToken = response.Data.AccessToken,
                RefreshToken = response.Data.RefreshToken,
                RefreshTokenExpireAt = response.Data.RefreshTokenExpireAt,
                UserId = response.Data.User.Id,
                ProfileId = response.Data.User.ProfileConfig?.Id,
            };
            _LocalStorage.Load();
            _LocalStorage.Remove(StorageKeyConstaint.LOGIN_VERIFIER);
            _LocalStorage.Store(StorageKeyConstaint.CREDENTIALS, credentials);
            _LocalStorage.Store(StorageKeyConstaint.LOGIN_INFO, response.Data.User.Adapt<UserInfoModel>());
            _LocalStorage.Persist();
            StartPolling();
        }

        /// <summary>
        /// The stored session, read again from storage so a sign-in made by another instance is
        /// seen; null when signed out.
        /// </summary>
        public async Task<DocifyCredentials> CurrentUserCredential(bool trackLog = true)
        {
            _LocalStorage.Load();
            if (!_LocalStorage.Exists(StorageKeyConstaint.CREDENTIALS))
            {
                if (trackLog) Trace.WriteLine("No signed-in session.");
                return null;
            }
            return _LocalStorage.Get<DocifyCredentials>(StorageKeyConstaint.CREDENTIALS);
        }

        public async Task SyncCredentials(DocifyCredentials credentials)
        {
            _LocalStorage.Load();
            _LocalStorage.Store(StorageKeyConstaint.CREDENTIALS, credentials);
            _LocalStorage.Persist();
        }

        /// <summary>
        /// Renews the access token with the refresh token. A refresh token the service rejects ends
        /// the session; other failures keep it for the next try.
        /// </summary>
        public async Task RefreshSession()
        {
            var credentials = await CurrentUserCredential(false);
            if (credentials == null) return;
            var response = await TryExecute(async () => await _VistaCodeRepository.RefreshToken(
                new RefreshTokenRquest(credentials.RefreshToken, credentials.AccessToken),
                new RefreshTokenHeader(credentials.RefreshToken, credentials.AccessToken)), _VariableConfig.MaxtimeRetry);
            if (response.Status == 401 || response.Status == 403)
            {
                await LogOut(true);
                throw new DomainException("ER_10003", "Your session has expired, please sign in again.");
            }
            if (response.Status != 200) return;
            credentials.AccessToken = response.Data.AccessToken;
            await SyncCredentials(credentials);
        }

        /// <summary>
        /// True when a session is stored; with checkExpired, only while its refresh token is valid.
        /// </summary>
        public async Task<bool> IsLogined(bool trackLog = true, bool checkExpired = false)
        {
            var credentials = await CurrentUserCredential(trackLog);
            if (credentials == null) return false;
            return !checkExpired || credentials.RefreshTokenExpireAt > DateTimeOffset.UtcNow;
        }

        /// <summary>
        /// False while a sign-in is half written (a session without its user, or the reverse), so
        /// a window does not reload from it yet.
        /// </summary>
        public async Task<bool> NeedRefreshState()
        {
            _LocalStorage.Load();
            return _LocalStorage.Exists(StorageKeyConstaint.CREDENTIALS) == _LocalStorage.Exists(StorageKeyConstaint.LOGIN_INFO);
        }

        /// <summary>
        /// Drops the session, the user and the cached profiles and history; the conversation kept
        /// per profile stays. Without force nothing is written when no session is stored.
        /// </summary>
        public async Task LogOut(bool force = false)
        {
            StopPolling();
            _LocalStorage.Load();
            if (!force && !_LocalStorage.Exists(StorageKeyConstaint.CREDENTIALS)) return;
            _LocalStorage.Remove(StorageKeyConstaint.CREDENTIALS);
            _LocalStorage.Remove(StorageKeyConstaint.LOGIN_INFO);
            _LocalStorage.Remove(StorageKeyConstaint.KEY_USERPROFILE);
            _LocalStorage.Remove(StorageKeyConstaint.CHAT_HISTORY);
            _LocalStorage.Persist();
        }

        public void StopPolling()
        {
            _refreshTimer?.Dispose();
            _refreshTimer = null;
        }

        private void StartPolling()
        {
            StopPolling();
            var interval = TimeSpan.FromSeconds(_VariableConfig.IntervalSecondRefreshToken);
            _refreshTimer = new Timer(async _ =>
            {
                try
                {
                    await RefreshSession();
                }
                catch (DomainException)
                {
                }
            }, null, interval, interval);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private class LoginVerifier
        {
            public string Verifier { get; set; }
            public string State { get; set; }
        }
    }
}
