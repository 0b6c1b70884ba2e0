using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextDeleteFile
{
    /// <summary>
    /// The response after success deleted file.
    /// </summary>
    public class CodeContextDeleteFileResponse : ResponseBase
    {
        /// <summary>
        /// The type adds nothing to ResponseBase and exists to name the delete result.
        /// </summary>
        public CodeContextDeleteFileResponse() { }
    }
}
