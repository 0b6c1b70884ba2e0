/*
 * Exercise the code-context and telemetry use cases end to end against the shared backend fixture,
 * which supplies fresh Unity containers, signs a named user in, opens a socket and exposes
 * recorded server state by key. The indexing test needs a fixed order: set the working folder,
 * subscribe to the socket, index, wait for the embedding event, then hand its payload back to
 * UpdateIndexedStatusQueue before reading the index. The span test runs without signing in or
 * calling the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.CodeContext.Model;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.Logging.Model;
using Norlelio.Docify.Domain.Logging.UseCase;
using Unity;
using Xunit;

namespace Norlelio.Docify.Tests
{
    [Collection("backend")]
    public class CodeContextAndLoggingTests
    {
        private readonly BackendFixture _fixture;

        public CodeContextAndLoggingTests(BackendFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task CodeContext_IndexesAFile_MentionsItsSymbols_AndDeletesIt()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "codecontext");
            var solution = Directory.CreateDirectory(Path.Combine(_fixture.TempFolder, "Solution")).FullName;
            var file = Path.Combine(solution, "Calculator.cs");
            File.WriteAllText(file, "public class Calculator\n{\n    public int Add(int a, int b) => a + b;\n}\n");
            var files = new List<FileModel> { new FileModel { FileName = "Calculator.cs", FullFilePath = file } };
            var codeContext = container.Resolve<ICodeContextUseCase>();
            codeContext.SetWorkingFolder(solution);
            var socket = await _fixture.ConnectSocketAsync(container);
            var embedded = new TaskCompletionSource<string>();
            // The handler is registered before IndexFile runs so an early EMBEDDING_SUCCESS is not
            // missed, and TrySetResult ignores any repeat event.
            socket.On("EMBEDDING_SUCCESS", response => embedded.TrySetResult(response.ToString()));

            var indexed = await codeContext.IndexFile(files, ActionType.FromSettingPaged);
            // WhenAny returns whichever task finishes first, so this fails if ten seconds pass
            // before the embedding event arrives.
            Assert.Same(embedded.Task, await Task.WhenAny(embedded.Task, Task.Delay(10000)));
            await socket.DisconnectAsync();
            // Passing the event payload back with true is what must mark the file as indexed,
            // which the Indexed check below relies on.
            await codeContext.UpdateIndexedStatusQueue(await embedded.Task, true);

            Assert.Single(indexed.ListFileSuccess);
            Assert.Contains(await codeContext.GetListFileIndexeds(), f => f.FullFilePath == file && f.Indexed);
            Assert.Equal(file, (await codeContext.GetCodeContext("@Calculator")).FullFilePath);
            // Indexing the same unchanged file again must report it as unchanged rather than as a
            // new success.
            Assert.Single((await codeContext.IndexFile(files, ActionType.FromSettingPaged)).ListFileUnChange);

            await codeContext.Delete(file);
            Assert.Empty(await codeContext.GetListFileIndexeds());
            // Deletion must also reach the server, which the fixture records under the deletions
            // key.
            Assert.Contains(await _fixture.StateAsync("deletions"), d => d.ToString().Contains("Calculator.cs"));
        }

        [Fact]
        public void MarkedText_CutIntoIsRemovedWhole_AndSpansAfterAnEditMove()
        {
            var codeContext = _fixture.NewContainer().Resolve<ICodeContextUseCase>();
            var spans = new List<MarkedText>
            {
                new MarkedText { DisplayText = "@Calculator", StartPos = 8, EndPos = 19 },
                new MarkedText { DisplayText = "@Add", StartPos = 24, EndPos = 28 },
            };
            var old = "Explain @Calculator and @Add";

            // Worked case: dropping the t turns @Calculator into @Calculaor, so that edited span
            // is removed whole. @Add at 24 moves back 1 for the deleted letter and 10 for the
            // removed text, landing on 13.
            var cut = codeContext.UpdateMarkIndexText(new MessageMarkedText { OldHumanMessage = old, NewHumanMessage = "Explain @Calculaor and @Add", MarkedTexts = spans });

            Assert.Equal("Explain  and @Add", cut.Message);
            // The caller's list is updated in place, leaving only the untouched span.
            Assert.Equal("@Add", spans.Single().DisplayText);
            Assert.Equal(13, spans.Single().StartPos);
        }

        [Fact]
        public async Task Telemetry_EventsErrorsAndAcceptedCode_ReachTheService()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "telemetry");
            var logging = container.Resolve<ILogging>();
            var file = Path.Combine(_fixture.TempFolder, "Accepted.cs");
            File.WriteAllText(file, "int x = 1;\nint y = 2;\n");

            await logging.LogEvent("Microsoft Visual Studio 2022", "CHAT", "CLICK_SEND_MESSAGE");
            await logging.SubmitLog();
            await logging.LogError(new ErrorModel(ErrorType.Business, "ER_11001", "No related questions"));
            await logging.GitLogging(file, "int x = 1;\nint y = 2;");
            await logging.SubmitGitLogging();

            Assert.Contains(await _fixture.StateAsync("events"), e => (string)e["event"] == "CLICK_SEND_MESSAGE" && (string)e["feature"] == "CHAT");
            Assert.Contains(await _fixture.StateAsync("errors"), e => (string)e["eventType"] == "Business" && (string)e["message"] == "ER_11001");
            var git = (await _fixture.StateAsync("gitlogs")).Single(g => (string)g["filePath"] == file);
            // The two accepted lines written to Accepted.cs count as two lines added.
            Assert.Equal(2, (int)git["meta"]["numberLocAdded"]);
        }
    }
}
