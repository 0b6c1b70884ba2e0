using System.Threading.Tasks;
using Norlelio.Docify.Domain.CommentCode.Model;

namespace Norlelio.Docify.Domain.CommentCode.Model
{
    /// <summary>
    /// The code sent for commenting and the code with the generated comments.
    /// </summary>
    public class CommentCodeModel
    {
        public CommentCodeModel(string code)
        {
            CurrentCode = code;
        }

        public string CurrentCode { get; set; }
        public string GeneratedCode { get; set; }
    }
}

namespace Norlelio.Docify.Domain.CommentCode.UseCase
{
    public interface ICommentCodeUseCase
    {
        Task<CommentCodeModel> GetCommentCode(string code, string filePath);
    }
}
