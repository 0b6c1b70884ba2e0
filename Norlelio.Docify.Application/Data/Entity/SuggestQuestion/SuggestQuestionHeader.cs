/*
 * Suggest-question header: a profile id and Authorization built as "Bearer " plus the token, both
 * set once from strings or DocifyCredentials.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.SuggestQuestion
{
    public class SuggestQuestionHeader : HeaderBase
    {
        public SuggestQuestionHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }
        public SuggestQuestionHeader(DocifyCredentials credentials)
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
