/*
 * Request and reply shapes for inline code completion, with the contract that exchanges them: a
 * request nests the document text split around the cursor and the cursor's place, and the reply
 * wraps the proposed text in a Data object. The call takes a CancellationToken, so a pending
 * request can be abandoned.
 */
using System.Threading;
using System.Threading.Tasks;
using Norlelio.Docify.Domain.Completions.Model;

namespace Norlelio.Docify.Domain.Completions.Model
{
    public class CompletionRequestModel
    {
        public string Path { get; set; }
        public bool Multiline { get; set; }
        public CompletionDocumentModel Document { get; set; }
    }

    public class CompletionDocumentModel
    {
        public int TabSize { get; set; }
        public string CompletePrefix { get; set; }
        public string CompleteSuffix { get; set; }
        /// <summary>
        /// Offset sits beside Position, so the cursor is given both as one count and as a line and
        /// character pair.
        /// </summary>
        public int Offset { get; set; }
        public CompletionDocumentPositionModel Position { get; set; }
    }

    public class CompletionDocumentPositionModel
    {
        public int Line { get; set; }
        public int Character { get; set; }
    }

    public class CompletionResponseModel
    {
        public CompletionDataModel Data { get; set; }
    }

    public class CompletionDataModel
    {
        public string Text { get; set; }
        public string StopReason { get; set; }
        public string RuleId { get; set; }
    }
}

namespace Norlelio.Docify.Domain.Completions.UseCase
{
    public interface ICompletionUseCase
    {
        Task<CompletionResponseModel> GetCompletionAsync(CompletionRequestModel completionRequestModel, CancellationToken token);
    }
}
