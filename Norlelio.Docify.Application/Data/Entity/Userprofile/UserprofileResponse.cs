/*
 * Response whose "data" is a list of profiles, each with an id and a profile name; this
 * ProfileConfig is its own type, without the UserGroupId of the LoginInfo one.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.Userprofile
{
    public class UserprofileResponse : ResponseBase
    {
        [JsonProperty("data")]
        public List<ProfileConfig> Data { get; set; }
    }

    public class ProfileConfig
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("profileName")]
        public string ProfileName { get; set; }
    }
}
