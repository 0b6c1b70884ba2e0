/*
 * Builds the request headers for git-logging calls from a profile id and an access token.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.GitLogging
{
    public class GitLoggingHeader : HeaderBase
    {
        public GitLoggingHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // Pass the bare token; the "Bearer " prefix is added here.
            Authorization = $"Bearer {authorization}";
        }

        public GitLoggingHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
            // Only the credentials constructor sets Extension; the string constructor leaves it
            // null.
            Extension = "Visual-Studio";
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }

        [JsonProperty("Extension")]
        public string Extension { get; }
    }

}
