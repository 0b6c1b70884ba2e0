/*
 * Prompt library header: a profile id and Authorization formed as "Bearer " plus the token. Both
 * are set once, from two strings or from DocifyCredentials.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.PromptLibrary
{
    public class PromptLibraryHeader : HeaderBase
    {
        public PromptLibraryHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }
        public PromptLibraryHeader(DocifyCredentials credentials)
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
