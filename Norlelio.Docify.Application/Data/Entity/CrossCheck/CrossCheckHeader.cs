/*
 * Builds the request headers for cross-check calls, with the profile id and a bearer token.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CrossCheck
{
    public  class CrossCheckHeader : HeaderBase
    {
        public CrossCheckHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // The token gets the "Bearer " prefix here; pass the bare token.
            Authorization = $"Bearer {authorization}";
        }
        /// <summary>
        /// Unlike the comment-generation header, this type has no Extension field.
        /// </summary>
        public CrossCheckHeader(DocifyCredentials credentials)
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
