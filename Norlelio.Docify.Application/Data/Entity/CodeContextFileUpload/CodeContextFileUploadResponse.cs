using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextFileUpload
{
    /// <summary>
    /// The response after success uploaded file.
    /// </summary>
    public class CodeContextFileUploadResponse : ResponseBase
    {
        /// <summary>
        /// The type adds nothing to ResponseBase and exists to name the upload result.
        /// </summary>
        public CodeContextFileUploadResponse() { }
    }
}
