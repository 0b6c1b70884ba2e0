/*
 * Header values for a new-conversation call: a profile id and an Authorization value that always
 * begins with "Bearer " and then the token, so "abc" becomes "Bearer abc". Both values are
 * getter-only and fixed at construction, from either two strings or DocifyCredentials.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation
{
    public class NewMunticonversationHeader : HeaderBase
    {
        public NewMunticonversationHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            Authorization = $"Bearer {authorization}";
        }
        public NewMunticonversationHeader(DocifyCredentials credentials)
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
