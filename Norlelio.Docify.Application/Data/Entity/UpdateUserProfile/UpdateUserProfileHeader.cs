/*
 * Header for updating the user profile: a profile id and Authorization formed as "Bearer " plus
 * the token, fixed at construction from strings or DocifyCredentials.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.UpdateUserProfile
{
    public class UpdateUserProfileHeader : HeaderBase
    {
        public UpdateUserProfileHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }

        public UpdateUserProfileHeader(DocifyCredentials credentials)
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
