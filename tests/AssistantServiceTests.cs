/*
 * Drives each assistant service through the container the package builds, against the backend that
 * the shared BackendFixture runs. Every test except the forced-update check first signs in under
 * its own user name, so the records the backend keeps for one test stay apart from another's. Each
 * test resolves a use case, calls it as the extension would, and asserts on the returned models or
 * on what the backend recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.CommentCode.UseCase;
using Norlelio.Docify.Domain.Completions.Model;
using Norlelio.Docify.Domain.Completions.UseCase;
using Norlelio.Docify.Domain.CrossCheck.Model;
using Norlelio.Docify.Domain.CrossCheck.UseCase;
using Norlelio.Docify.Domain.Exceptions;
using Norlelio.Docify.Domain.FeedBack.Model;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using Norlelio.Docify.Domain.ForceUpdate.Model;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;
using Norlelio.Docify.Domain.Users.UserCase;
using Unity;
using Xunit;

namespace Norlelio.Docify.Tests
{
    /// <summary>
    /// Autocomplete, comment code, cross-check, feedback, forced update and the prompt library.
    /// The conversation list (INewConversationUseCase) returns NewConversationModel, whose WPF
    /// members cannot load under Mono, so those jobs are followed through the code only.
    /// </summary>
    [Collection("backend")]
    public class AssistantServiceTests
    {
        /// <summary>
        /// xUnit hands this one fixture to every class in the "backend" collection, so its backend
        /// process and temp folder live for the whole collection.
        /// </summary>
        private readonly BackendFixture _fixture;

        public AssistantServiceTests(BackendFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task Autocomplete_ContinuesTheCodeBeforeTheCaret()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "complete");
            var prefix = "public int Add(int first, int second)\n{\n    return first + sec";
            var request = new CompletionRequestModel
            {
                Path = "Calc.cs",
                Document = new CompletionDocumentModel { TabSize = 4, CompletePrefix = prefix, CompleteSuffix = "\n}", Offset = prefix.Length, Position = new CompletionDocumentPositionModel { Line = 2, Character = 22 } },
            };

            var completion = await container.Resolve<ICompletionUseCase>().GetCompletionAsync(request, CancellationToken.None);

            // Only the rest of the word is expected back, not the whole line: completing "sec" to
            // "second" leaves "ond".
            Assert.Equal("ond", completion.Data.Text);
        }

        [Fact]
        public async Task CommentCode_ReturnsTheCodeWithItsComment()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "comment");
            var code = "public int Add(int first, int second)\n{\n    return first + second;\n}";

            var commentCode = container.Resolve<ICommentCodeUseCase>();
            var result = await commentCode.GetCommentCode(code, "Calc.cs");
            // The second call uses CRLF line breaks to check where the comment lands: the last
            // assertion expects it right after the class's opening brace, with the CRLF breaks
            // kept.
            var inserted = await commentCode.GetCommentCode("public class Calc\r\n{\r\n    public void Clear() { }\r\n}", "Calc.cs");

            Assert.Contains(code, result.GeneratedCode);
            Assert.Contains("Calc.cs", result.GeneratedCode);
            Assert.Contains("public class Calc\r\n{\r\n    // Clear: declared in Calc.cs", inserted.GeneratedCode);
        }

        [Fact]
        public async Task CrossCheck_FindsCitations()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "crosscheck");

            var result = await container.Resolve<ICrossCheckUseCase>().CrossCheck(new CrossCheckRequestModel { PrevAnswer = "Use List.Sort with a Comparison delegate", NumResults = 3, ConvId = "" });

            // The results of all citations are flattened before counting, so the three asked for
            // by NumResults may be spread over any number of citations.
            Assert.Equal(3, result.Data.Citations.SelectMany(c => c.Results).Count());
        }

        [Fact]
        public async Task Feedback_WithScreenshot_IsLinkedToTheUpload_UntilQuotaRunsOut()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "feedback");
            var feedback = container.Resolve<IFeedBackUseCase>();
            var image = Path.Combine(_fixture.TempFolder, "screen.png");
            File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3 });

            // The screenshot is uploaded first, and passing its FeedBackId on the feedback that
            // follows is what links the two, as the backend's last "feedback" record shows.
            var upload = await feedback.FeedBackUploadFile(new FeedBackUploadRequestModel { FileName = "screen.png", FullFilePath = image });
            var sent = await feedback.FeedBack(new FeedBackRequestModel { FeedbackType = "bug", UserMsg = "It crashed", FeedBackId = upload.FeedBackId });

            var recorded = (await _fixture.StateAsync("feedback")).Last();
            Assert.Equal("screen.png", (string)recorded["linkedUpload"]);
            // QuotaFeedback is taken as the number of sends left after the first one: a value of
            // 2, for example, gives two more sends here, and the send after the loop must then be
            // refused with the error code asserted.
            for (var left = sent.QuotaFeedback; left > 0; left--)
                await feedback.FeedBack(new FeedBackRequestModel { FeedbackType = "idea", UserMsg = "More" });
            var error = await Assert.ThrowsAsync<DomainException>(() => feedback.FeedBack(new FeedBackRequestModel { FeedbackType = "idea", UserMsg = "Again" }));
            Assert.Equal("ER_21001", error.ErrorCode);
        }

        [Fact]
        public async Task ForceUpdate_IsNeededForAnOldVersion()
        {
            // No sign-in is needed, because the version check runs on a container with no user.
            var update = _fixture.NewContainer().Resolve<IForceUpdateUseCase>();

            var old = await update.CheckForceUpdateVersion(new ForceUpdateRequestModel { Ide = "visual-studio", CurrentVersion = "1.0.0" });

            Assert.True(old.IsNeedUpgrade);
        }

        [Fact]
        public async Task PromptLibrary_IsPagedAndSearchedByName()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "prompts");
            var library = container.Resolve<IPromptLibraryUseCase>();

            var all = await library.GetPromptLibrary(1, 100, "");
            var firstPage = await library.GetPromptLibrary(1, 2, "");
            var name = all.DataWrapper.Data.First().Name;
            var found = await library.GetPromptLibrary(1, 100, name);
            var withAmpersand = await library.GetPromptLibrary(1, 100, "& cons");

            // Total matching the count of the first page shows that the whole library fits in a
            // page of 100, while the page size of 2 needs at least two prompts to exist.
            Assert.Equal(all.DataWrapper.Metadata.Total, all.DataWrapper.Data.Count);
            Assert.Equal(2, firstPage.DataWrapper.Data.Count);
            Assert.All(found.DataWrapper.Data, p => Assert.Contains(name, p.Name));
            // Search text with an ampersand must reach the match intact and pick out a single
            // prompt.
            Assert.Equal("Pros & cons of this design", Assert.Single(withAmpersand.DataWrapper.Data).Name);
        }

        [Fact]
        public async Task ExpiredAccessToken_IsRefreshedAndTheCallRepeated()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "expired");
            var login = container.Resolve<ILogin>();
            var credentials = await login.CurrentUserCredential(false);
            // The stored access token is replaced with an expired one and synced back, so the chat
            // call below has to refresh it before it can succeed.
            credentials.AccessToken = "expired-token";
            await login.SyncCredentials(credentials);

            var related = await container.Resolve<IChatUserCase>().GetChatSuggestQuestion("How do I parse XML?");

            Assert.NotEmpty(related.ListQuestion);
            // Passing means the call both returned related questions and wrote the refreshed token
            // back to the stored credentials.
            Assert.NotEqual("expired-token", (await login.CurrentUserCredential(false)).AccessToken);
        }
    }
}
