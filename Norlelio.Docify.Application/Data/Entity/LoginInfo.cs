/*
 * JSON shapes for the signed-in account as the server returns it, with LoginInfo nesting
 * ExtensionConfig feature switches, Jira project placement and the ProfileConfig in use, and each
 * member mapped by JsonProperty to its wire key. Newtonsoft fills these by name when reading. A
 * key missing from the payload leaves strings and nested objects null, longs at zero and bools
 * false. A ToJson extension writes a VerifiedResponse back out.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity
{
    public class LoginInfo
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("quota")]
        public long Quota { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Maps the underscore-prefixed "_id" key; the plain property name Id would not match it
        /// without the attribute.
        /// </summary>
        [JsonProperty("_id")]
        public string Id { get; set; }

        /// <summary>
        /// An array rather than a list; a missing key leaves it null, not empty, so check it before
        /// iterating.
        /// </summary>
        [JsonProperty("allowModels")]
        public string[] AllowModels { get; set; }

        [JsonProperty("extensionConfig")]
        public ExtensionConfig ExtensionConfig { get; set; }

        [JsonProperty("jira")]
        public Jira Jira { get; set; }

        [JsonProperty("profileConfig")]
        public ProfileConfig ProfileConfig { get; set; }
    }

    /// <summary>
    /// Each switch reads as false when its key is missing, so an absent flag behaves as off.
    /// </summary>
    public class ExtensionConfig
    {
        [JsonProperty("enableTrustLayerWithDLP")]
        public bool EnableTrustLayerWithDlp { get; set; }

        [JsonProperty("enableTrustLayerWithLLAMA")]
        public bool EnableTrustLayerWithLlama { get; set; }

        [JsonProperty("enableTrustLayerWithRule")]
        public bool EnableTrustLayerWithRule { get; set; }

        [JsonProperty("enablePreviousMessage")]
        public bool EnablePreviousMessage { get; set; }

        [JsonProperty("enableSuggestNextPrompt")]
        public bool EnableSuggestNextPrompt { get; set; }

        [JsonProperty("enableAutoComplete")]
        public bool EnableAutoComplete { get; set; }
    }

    /// <summary>
    /// The Enc-prefixed members are plain strings kept beside the long ids with matching names;
    /// nothing here links or converts one to the other.
    /// </summary>
    public class Jira
    {
        [JsonProperty("projectId")]
        public long ProjectId { get; set; }

        [JsonProperty("projectKey")]
        public string ProjectKey { get; set; }

        [JsonProperty("projectCode")]
        public string ProjectCode { get; set; }

        [JsonProperty("projectName")]
        public string ProjectName { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("fsu")]
        public string Fsu { get; set; }

        [JsonProperty("fsuId")]
        public long FsuId { get; set; }

        [JsonProperty("groupId")]
        public long GroupId { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("encProjectId")]
        public string EncProjectId { get; set; }

        [JsonProperty("encFsuId")]
        public string EncFsuId { get; set; }

        [JsonProperty("encGroupId")]
        public string EncGroupId { get; set; }
    }

    public class ProfileConfig
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("profileName")]
        public string ProfileName { get; set; }

        [JsonProperty("userGroupId")]
        public string UserGroupId { get; set; }
    }

    /// <summary>
    /// Unlike the ToJson helpers in the request namespaces, this one passes no Converter.Settings,
    /// so the serializer's default settings apply and null members are written as null.
    /// </summary>
    public static class Serialize
    {
        public static string ToJson(this VerifiedResponse self) => JsonConvert.SerializeObject(self);
    }
}
