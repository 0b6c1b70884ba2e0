/*
 * Account shapes held after sign-in: the credentials with both tokens and the refresh token's
 * expiry, and the user's info with quota, allowed models, extension switches, Jira link and active
 * profile. The list of profiles to pick from, the switches saved for each profile and a count of
 * prompts sent are kept here as well.
 */
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Domain.Users.Model
{
    /// <summary>
    /// The signed-in session: tokens and the active profile.
    /// </summary>
    public class DocifyCredentials
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        /// <summary>
        /// A DateTimeOffset keeps its offset together with the instant, so the expiry compares
        /// correctly across time zones.
        /// </summary>
        public DateTimeOffset RefreshTokenExpireAt { get; set; }
        public string UserId { get; set; }
        public string ProfileId { get; set; }
    }

    public class UserInfoModel
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Quota is a long here, while the feedback and cross-check quotas are int.
        /// </summary>
        public long Quota { get; set; }
        public string Status { get; set; }
        public string[] AllowModels { get; set; }
        public ExtensionConfigModel ExtensionConfig { get; set; }
        public JiraModel Jira { get; set; }
        public ProfileConfig ProfileConfig { get; set; }
    }

    public class ExtensionConfigModel
    {
        /// <summary>
        /// These three flags match the three status flags of UserExtensionConfigModel, which also
        /// holds the ProfileId they belong to.
        /// </summary>
        public bool EnablePreviousMessage { get; set; }
        public bool EnableSuggestNextPrompt { get; set; }
        public bool EnableAutoComplete { get; set; }
    }

    public class JiraModel
    {
        public long ProjectId { get; set; }
        public string ProjectKey { get; set; }
        public string Fsu { get; set; }
        public long FsuId { get; set; }
        public long GroupId { get; set; }
        public string GroupName { get; set; }
        public string Username { get; set; }
    }

    public class ProfileConfig
    {
        public string Id { get; set; }
        public string ProfileName { get; set; }
        public string UserGroupId { get; set; }
    }

    public class UserProfileModel
    {
        public List<ProfileConfig> Data { get; set; }
    }

    /// <summary>
    /// Extension switches kept per profile.
    /// </summary>
    public class UserExtensionConfigModel
    {
        public string ProfileId { get; set; }
        public bool PreviousMessageStatus { get; set; }
        public bool SuggestNextPromptStatus { get; set; }
        public bool AutoCompleteStatus { get; set; }
    }

    public class PromptsSentModel
    {
        public int Total { get; set; }
    }
}
