/*
 * Exercises chat through a socket.io connection opened by the fixture, emitting the same events
 * and payloads the chat window sends, then checks history paging, the cached first page, related
 * questions and the saved conversation id. SendAsync runs one message exchange: it subscribes to
 * the answer events, sends, waits for the completed answer and unsubscribes, so the tests can call
 * it repeatedly on one socket.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Mapster;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.Application.Data.Entity.SendMessage;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.Users.UserCase;
using SocketIOClient;
using Unity;
using Xunit;

namespace Norlelio.Docify.Tests
{
    /// <summary>
    /// The chat window itself needs WPF, which does not run here; these tests send messages the
    /// way its ChatSocket/SendAnotherChat do (the same entities, events and payloads) and check
    /// the chat service jobs around them.
    /// </summary>
    [Collection("backend")]
    public class ChatTests
    {
        private readonly BackendFixture _fixture;

        public ChatTests(BackendFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Returns the answer twice, as the concatenated chunks and as the completed message, so
        /// callers can check that the stream adds up to the whole answer.
        /// </summary>
        private static async Task<(string streamed, string completed)> SendAsync(SocketIO socket, IChatUserCase chat, string convId, string text)
        {
            var chunks = new StringBuilder();
            var completed = new TaskCompletionSource<string>();
            // The handlers are attached before the message is emitted so that no early chunk is
            // missed, and the lock guards the builder because socket handlers may run on threads
            // other than the test's.
            socket.On("AI_RESPONSE_CHUNK", response => { lock (chunks) chunks.Append(response.GetValue<ChatMessageResponse>().Content); });
            // TrySetResult ignores a repeated completion event instead of throwing.
            socket.On("AI_RESPONSE_COMPLETED", response => completed.TrySetResult(response.GetValue<ChatCompletedResponse>().Adapt<ChatCompletedMessageModel>().Content));
            var request = new SendMessageRequest { ConvId = convId, MessageId = await chat.GetMessageIdAsync(convId) };
            request.Content.HumanMessage = text;
            await socket.EmitAsync("SEND_MESSAGE", request.ToJson());
            // Waits at most 20 seconds, so a missing completion fails the assertion below instead
            // of hanging the test.
            await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromSeconds(20)));
            Assert.True(completed.Task.IsCompleted, "No AI_RESPONSE_COMPLETED arrived.");
            var answer = await completed.Task;
            // Removing both handlers stops them from running again during the next exchange on the
            // same socket.
            socket.Off("AI_RESPONSE_CHUNK");
            socket.Off("AI_RESPONSE_COMPLETED");
            return (chunks.ToString(), answer);
        }

        [Fact]
        public async Task Message_IsStreamed_ThenPagedInHistory_NewestFirst()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "chat");
            var chat = container.Resolve<IChatUserCase>();
            var socket = await _fixture.ConnectSocketAsync(container);
            string convId = "";
            for (var i = 0; i < 4; i++)
            {
                var (streamed, completed) = await SendAsync(socket, chat, convId, $"How do I sort list number {i} in C#?");
                Assert.Equal(completed, streamed);
                Assert.Contains("sort", completed);
                // After each exchange the newest conversation in the history is taken, so the
                // later messages join the conversation that the first one started.
                convId = (await chat.InitHistory()).Data.First().ConvId;
            }
            await socket.DisconnectAsync();

            // Each exchange records two history entries, so four sends leave eight: a cursor of 0
            // returns the newest page of 6, and asking for entries older than the oldest of those,
            // by its Unix-millisecond time, returns the remaining 2.
            var newest = await container.Resolve<IChatUserCase>().GetChatHistory(0, convId);
            Assert.Equal(6, newest.Data.Count);
            var oldest = newest.Data.Min(m => m.CreatedAt);
            var older = await chat.GetChatHistory(oldest.ToUnixTimeMilliseconds(), convId);
            Assert.Equal(2, older.Data.Count);
            Assert.All(older.Data, m => Assert.True(m.CreatedAt < oldest));

            // Each of the four messages counts as one prompt sent in the last seven days.
            Assert.Equal(4, (await container.Resolve<Norlelio.Docify.Domain.Users.UserCase.IUserUseCase>().GetPromptsSent7days()).Total);
        }

        [Fact]
        public async Task CachedFirstPage_IsOnlyForItsOwnConversation()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "cache");
            var chat = container.Resolve<IChatUserCase>();
            var socket = await _fixture.ConnectSocketAsync(container);
            await SendAsync(socket, chat, "", "Explain async await");
            await socket.DisconnectAsync();

            // One exchange gives two entries in the cached first page, while a different
            // conversation id must not get that page back.
            Assert.Equal(2, (await chat.InitHistory()).Data.Count);
            Assert.Empty((await chat.GetChatHistory(0, "000000000000000000000000")).Data);
        }

        [Fact]
        public async Task RelatedQuestions_AndConversationIdKeptPerProfile()
        {
            var container = _fixture.NewContainer();
            await _fixture.SignInAsync(container, "related");
            var chat = container.Resolve<IChatUserCase>();

            var related = await chat.GetChatSuggestQuestion("How do I read a JSON file in C#?");
            Assert.NotEmpty(related.ListQuestion);
            Assert.Contains(related.ListQuestion, q => q.Contains("JSON"));

            // The id saved here must outlast the later unsaved change and be what a freshly
            // resolved chat service reads.
            await chat.ChangeConversationIdAsync("conversation-1");
            await chat.SaveConversationIdAsync();
            await chat.ChangeConversationIdAsync("");
            Assert.Equal("conversation-1", await container.Resolve<IChatUserCase>().GetConversationIdAsync());
        }
    }
}
