/*
 * User info response: the ResponseBase members, then Data holding a "user" object with account,
 * quota, allowed models and nested config fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.UserInfo
{
    public class UserInfoResponse : ResponseBase
    {
        /// <summary>
        /// There is no attribute here; a "data" key still binds to Data because Newtonsoft matches
        /// names without regard to case.
        /// </summary>
        public UserResponse Data { get; set; }
    }

    public class UserResponse
    {
        [JsonProperty("user")]
        public Userprofile User { get; set; }
    }

    /// <summary>
    /// Declared again in this namespace, so it is a distinct type from the UpdateUserProfile
    /// Userprofile, even though the members are the same.
    /// </summary>
    public class Userprofile
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("quota")]
        public long Quota { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("allowModels")]
        public List<string> AllowModels { get; set; }

        [JsonProperty("extensionConfig")]
        public ExtensionConfig ExtensionConfig { get; set; }

        [JsonProperty("jira")]
        public Jira Jira { get; set; }

        [JsonProperty("profileConfig")]
        public ProfileConfig ProfileConfig { get; set; }
    }
}
