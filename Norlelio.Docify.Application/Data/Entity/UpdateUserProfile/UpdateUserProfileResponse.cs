/*
 * Response returning the updated user: the ResponseBase members, then Data holding a "user" object
 * with account, quota, model list and nested config fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.UpdateUserProfile
{
    public class UpdateUserProfileResponse : ResponseBase
    {
        /// <summary>
        /// There is no JsonProperty here, yet Newtonsoft still binds a "data" key to Data because
        /// its name matching ignores case when reading.
        /// </summary>
        public UserResponse Data { get; set; }
    }

    public class UserResponse
    {
        [JsonProperty("user")]
        public Userprofile User { get; set; }
    }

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

        /// <summary>
        /// A List here, where LoginInfo uses a string array for the same key.
        /// </summary>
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
