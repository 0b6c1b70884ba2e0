using Norlelio.Docify.Application.Data.Entity;
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContextDeleteFile
{
    /// <summary>
    /// The header description.
    /// </summary>
    public class CodeContextDeleteFileHeader : HeaderBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextDeleteFileHeader"/> class.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="authorization">The authorization token.</param>
        public CodeContextDeleteFileHeader(string profileId, string authorization)
        {
            // This overload sets no Extension, so that value stays null.
            ProfileId = profileId;
            // The "Bearer " prefix is added here, so the caller passes only the raw token.
            Authorization = "Bearer " + authorization;
            Os = "Win32";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeContextDeleteFileHeader"/> class.
        /// </summary>
        /// <param name="credentials">The credentials to login successful.</param>
        public CodeContextDeleteFileHeader(DocifyCredentials credentials)
        {
            // Throws NullReferenceException when credentials is null.
            ProfileId = credentials.ProfileId;
            Authorization = "Bearer " + credentials.AccessToken;
            Extension = "Visual-Studio";
            // Always "Win32" in every overload.
            Os = "Win32";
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
        /// The <see cref="OSPlatform"/>.
        /// </summary>
        [JsonProperty("os")]
        public string Os { get; }
    }
}
