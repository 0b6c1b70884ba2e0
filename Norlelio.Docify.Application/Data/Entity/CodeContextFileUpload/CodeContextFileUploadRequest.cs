using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextFileUpload
{
    /// <summary>
    /// The request param upload file to get description.
    /// </summary>
    public class CodeContextFileUploadRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextFileUploadRequest"/> class.
        /// </summary>
        public CodeContextFileUploadRequest()
        {
        }
    }
}
