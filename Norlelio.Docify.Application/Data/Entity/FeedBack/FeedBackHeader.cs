/*
 * Builds the request headers for feedback calls from a profile id and a bearer token.
 */
using Newtonsoft.Json;
using Norlelio.Docify.Domain.Users.Model;

namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackHeader : HeaderBase
    {
        public FeedBackHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // The "Bearer " prefix is added here, so callers pass only the token.
            Authorization = $"Bearer {authorization}";
        }
        /// <summary>
        /// There is no Extension field, unlike the logging headers.
        /// </summary>
        public FeedBackHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }
    }
}
