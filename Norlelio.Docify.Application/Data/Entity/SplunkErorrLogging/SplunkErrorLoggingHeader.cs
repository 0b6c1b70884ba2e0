/*
 * Header values for error logging: a profile id, Authorization as "Bearer " plus the token, and an
 * Extension marker fixed to "Visual-Studio". Only the DocifyCredentials constructor sets
 * Extension; the two-string constructor leaves it null, and all three values are getter-only.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.SplunkErorrLogging
{
    public class SplunkErrorLoggingHeader : HeaderBase
    {
        public SplunkErrorLoggingHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }
        public SplunkErrorLoggingHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
            Extension = "Visual-Studio";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get;  }

        [JsonProperty("Authorization")]
        public string Authorization { get; }

        [JsonProperty("Extension")]
        public string Extension { get; }
    }
}
