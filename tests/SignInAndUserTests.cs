/*
 * Covers sign-in, session refresh, sign-out, callback checking and per-user settings through the
 * login and user use cases. It uses the shared backend fixture to create containers and sign users
 * in. Tests that sign in do so before resolving the use cases. The profile test reads the result
 * of an update through a second resolved instance.
 */
using System.Linq;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.Users.Model;
using Norlelio.Docify.Domain.Users.UserCase;
using Unity;
using Xunit;

namespace Norlelio.Docify.Tests
{
    [Collection("backend")]
    public class SignInAndUserTests
    {
        private readonly BackendFixture _fixture;

        public SignInAndUserTests(BackendFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SignIn_RefreshSession_SignOut()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "signin");
            var login = container.Resolve<ILogin>();

            var credentials = await login.CurrentUserCredential(false);
            Assert.True(await login.IsLogined(false, true));
            Assert.False(string.IsNullOrEmpty(credentials.ProfileId));

            await login.RefreshSession();
            // A refresh must issue a new access token, so the token read before it has to differ.
            Assert.NotEqual(credentials.AccessToken, (await login.CurrentUserCredential(false)).AccessToken);

            await login.LogOut();
            Assert.False(await login.IsLogined());
            login.StopPolling();
        }

        [Fact]
        public async Task Callback_ForAnotherSignIn_IsRefused()
        {
            var container = _fixture.NewContainer();
            var login = container.Resolve<ILogin>();
            // The sign-in is started with 1 and the callback below carries state=2, so the two do
            // not match and the callback must be refused with this exact message.
            await login.LoginViaClientAsync("github", 1);

            var error = await Assert.ThrowsAsync<DomainException>(() => login.HandleCallBack("code=abc&state=2&isExternal=true"));
            Assert.Equal("The sign-in does not match the one started.", error.Message);
        }

        [Fact]
        public async Task UserInfo_Profiles_PromptCounts_ExtensionSwitches()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "profiles");
            var users = container.Resolve<IUserUseCase>();
            // Resolved once and kept, as the autocomplete provider holds it.
            var autocompleteUsers = container.Resolve<IUserUseCase>();

            var fresh = await users.GetUserInfo(false);
            Assert.Equal("profiles", fresh.Username);
            Assert.Equal(fresh.Id, (await users.GetUserInfo()).Id);

            var profiles = await users.GetUserProfile();
            // Picks any profile other than the current one, so the fixture must offer this user at
            // least two.
            var other = profiles.Data.First(p => p.Id != fresh.ProfileConfig.Id);
            var switched = await users.UpdateProfile(other);
            Assert.Equal(other.Id, switched.ProfileConfig.Id);
            // Switching the profile must also change the profile id in the stored credential, read
            // here through a newly resolved login.
            Assert.Equal(other.Id, (await container.Resolve<ILogin>().CurrentUserCredential(false)).ProfileId);

            // A newly signed-in user has sent no prompts in either window.
            Assert.Equal(0, (await users.GetPromptsSent7days()).Total);
            Assert.Equal(0, (await users.GetPromptsSent30days()).Total);

            switched.ExtensionConfig = new ExtensionConfigModel { EnableAutoComplete = true, EnablePreviousMessage = true };
            await users.UpdateExtensionConfig(switched);
            // The saved extension config is read through the other instance, so it must be visible
            // beyond the instance that wrote it. Only the autocomplete switch is expected on.
            var config = await autocompleteUsers.GetExtensionConfigAsync();
            Assert.Equal(other.Id, config.ProfileId);
            Assert.True(config.AutoCompleteStatus);
            Assert.False(config.SuggestNextPromptStatus);
        }

        [Fact]
        public async Task UserInfo_ForAProfileOfAnotherUser_IsADomainError()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "noprofile");

            // Asking for user info with this explicit profile id must surface as a
            // DomainException.
            await Assert.ThrowsAsync<DomainException>(() => container.Resolve<IUserUseCase>().GetUserInfo(false, "000000000000000000000000"));
        }
    }
}
