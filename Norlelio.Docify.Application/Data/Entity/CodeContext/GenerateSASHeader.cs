using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContext
{
    /// <summary>
    /// The header generate SAS.
    /// </summary>
    public class GenerateSASHeader : HeaderBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateSASHeader"/> class.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="authorization">The authorization token.</param>
        public GenerateSASHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // The "Bearer " prefix is added here, so the caller passes only the raw token. Passing
            // "Bearer abc" would send "Bearer Bearer abc".
            Authorization = "Bearer " + authorization;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateSASHeader"/> class.
        /// </summary>
        /// <param name="credentials">The credentials to login successful.</param>
        public GenerateSASHeader(DocifyCredentials credentials)
        {
            // Throws NullReferenceException when credentials is null.
            ProfileId = credentials.ProfileId;
            Authorization = "Bearer " + credentials.AccessToken;
            // Only this constructor sets Extension. The profileId overload leaves it null.
            Extension = "Visual-Studio";
        }

        /// <summary>
        /// The id of profile docify login, get in 'userInfo'.
        /// </summary>
        [JsonProperty("profileId")]
        public string ProfileId { get; }

        /// <summary>
        /// The bearer authrization token, get in 'userInfo'.
        /// </summary>
        [JsonProperty("Authorization")]
        public string Authorization { get; }

        /// <summary>
        /// A getter-only property with no setter, so Newtonsoft cannot fill it back in when
        /// deserializing.
        /// </summary>
        [JsonProperty("Extension")]
        public string Extension { get; }
    }
}
