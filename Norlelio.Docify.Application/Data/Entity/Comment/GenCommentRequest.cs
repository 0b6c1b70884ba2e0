/*
 * Carries a piece of code and its file path for a comment-generation request; FilePath goes out
 * under the JSON name "path".
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.Comment
{
    public class GenCommentRequest
    {
        public GenCommentRequest(string code, string filePath)
        {
            Code = code;
            FilePath = filePath;
        }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("path")]
        public string FilePath { get; set; }
    }
}
