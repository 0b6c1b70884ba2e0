using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContext
{
    /// <summary>
    /// The request param generate SAS.
    /// </summary>
    public class GenerateSASRequest
    {
        /// <summary>
        /// The name of file will be upload.
        /// <code>Ex: TestFile.cs</code>
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// The workspace path that shows absolute path of upload file to Folder Solution.
        /// <code>Ex: D:\Upload\Workspace</code>
        /// </summary>
        [JsonProperty("workspacePath")]
        public string WorkspacePath { get; set; }

        /// <summary>
        /// The size file upload.
        /// </summary>
        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        /// <summary>
        /// Absolute path of upload file.
        /// <code>Ex: D:\Upload\Workspace\TestFile.cs</code>
        /// </summary>
        [JsonProperty("localPath")]
        public string LocalPath { get; set; }

        /// <summary>
        /// The <see cref="OSPlatform"/>.
        /// </summary>
        [JsonProperty("os")]
        public string Os { get; set; }

        /// <summary>
        /// File hash of upload.
        /// </summary>
        [JsonProperty("fileHash")]
        public string FileHash { get; set; }
    }
}
