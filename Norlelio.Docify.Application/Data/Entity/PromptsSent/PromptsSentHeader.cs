/*
 * Header for the prompts-sent call: a profile id and Authorization as "Bearer " plus the token,
 * fixed at construction from strings or DocifyCredentials.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.PromptsSent
{
    public class PromptsSentHeader : HeaderBase
    {
        public PromptsSentHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }

        public PromptsSentHeader(DocifyCredentials credentials)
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
