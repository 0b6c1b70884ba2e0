/*
 * Builds the request headers for comment generation from a profile id and an access token.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.Comment
{
    public class GenCommentHeader : HeaderBase
    {
        public GenCommentHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // The raw token is wrapped as "Bearer <token>", so pass it without the prefix or the
            // header ends up with it twice.
            Authorization = $"Bearer {authorization}";
        }
        public GenCommentHeader(DocifyCredentials credentials)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
            // Only this constructor sets Extension; the string constructor leaves it null.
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
