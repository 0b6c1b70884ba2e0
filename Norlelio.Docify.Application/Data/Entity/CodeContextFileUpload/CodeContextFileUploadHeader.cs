using Norlelio.Docify.Application.Data.Entity;
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextFileUpload
{
    /// <summary>
    /// The header description.
    /// </summary>
    public class CodeContextFileUploadHeader : HeaderBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextFileUploadHeader"/> class.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="authorization">The authorization token.</param>
        public CodeContextFileUploadHeader(string profileId, string authorization)
        {
            // This overload sets neither Extension nor the file fields, so they stay null.
            ProfileId = profileId;
            // The raw token gets the "Bearer " prefix here. A caller must not add it again.
            Authorization = "Bearer " + authorization;
            // Every constructor hard-codes "Win32", whatever OS the plugin actually runs on.
            Os = "Win32";
            // The "Content-Type" key is serialized alongside the other header values, marking the
            // upload body as raw bytes.
            ContentType = "application/octet-stream";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextFileUploadHeader"/> class.
        /// </summary>
        /// <param name="credentials">The credentials to login successful.</param>
        public CodeContextFileUploadHeader(DocifyCredentials credentials)
        {
            // Throws NullReferenceException when credentials is null.
            ProfileId = credentials.ProfileId;
            Authorization = "Bearer " + credentials.AccessToken;
            Extension = "Visual-Studio";
            Os = "Win32";
            ContentType = "application/octet-stream";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextFileUploadHeader"/> class.
        /// </summary>
        /// <param name="credentials">The credentials to login successful.</param>
        /// <param name="fileName">The name of file will be uploaded.
        /// <code>Ex: TestFile.cs</code>
        /// </param>
        /// <param name="workspacePath">The path of folder solution.
        /// <code>Ex: D:\Upload\Workspace</code>
        /// </param>
        /// <param name="fileHash">The hash SHA256 file to check when generate SAS.</param>
        /// <param name="localPath">Absolute path of upload file.
        /// <code>Ex: D:\Upload\Workspace\TestFile.cs</code>
        /// </param>
        public CodeContextFileUploadHeader(DocifyCredentials credentials, string fileName, string workspacePath, string fileHash, string localPath)
        {
            // The full overload also copies the file details. fileHash is documented as the SHA256
            // checked when the SAS is generated, so it should match the hash sent in
            // GenerateSASRequest.
            ProfileId = credentials.ProfileId;
            Authorization = "Bearer " + credentials.AccessToken;
            Extension = "Visual-Studio";
            Os = "Win32";
            ContentType = "application/octet-stream";
            // The values are stored unchanged, so null or empty strings pass straight through.
            FileName = fileName;
            WorkspacePath = workspacePath;
            FileHash = fileHash;
            LocalPath = localPath;
        }

        /// <summary>
        /// The id of profile docify login, captured in 'userInfo'.
        /// </summary>
        [JsonProperty("profileId")]
        public string ProfileId { get; }

        /// <summary>
        /// The bearer authorization token, captured in 'userInfo'.
        /// </summary>
        [JsonProperty("Authorization")]
        public string Authorization { get; }

        /// <summary>
        /// Information of Docify plugin extension.
        /// </summary>
        [JsonProperty("Extension")]
        public string Extension { get; }

        /// <summary>
        /// Type of content uploaded.
        /// </summary>
        [JsonProperty("Content-Type")]
        public string ContentType { get; }

        /// <summary>
        /// The name of file will be uploaded.
        /// <code>Ex: TestFile.cs</code>
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; }

        /// <summary>
        /// The path of folder solution.
        /// <code>Ex: D:\Upload\Workspace</code>
        /// </summary>
        [JsonProperty("workspacePath")]
        public string WorkspacePath { get; }

        /// <summary>
        /// Absolute path of upload file.
        /// <code>Ex: D:\Upload\Workspace\TestFile.cs</code>
        /// </summary>
        [JsonProperty("localPath")]
        public string LocalPath { get; }

        /// <summary>
        /// The hash SHA256 file to check when generate SAS.
        /// </summary>
        [JsonProperty("fileHash")]
        public string FileHash { get; }

        /// <summary>
        /// The <see cref="OSPlatform"/>.
        /// </summary>
        [JsonProperty("os")]
        public string Os { get; }
    }
}
