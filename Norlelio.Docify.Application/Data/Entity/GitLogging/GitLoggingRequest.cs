/*
 * Shapes git-logging records: each request pairs a file path, accepted code lines and commit text
 * with a Meta object holding user, project, device and version fields. Meta builds its session id
 * from the user id plus a session start in Unix seconds. That start is kept in a static value of
 * its own, separate from the one in LogEventItem. The ToJson extension serializes a whole list of
 * requests at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.GitLogging
{
    public class GitLoggingRequest
    {
        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("meta")]
        public Meta Meta { get; set; }

        [JsonProperty("acceptedCode")]
        public List<string> AcceptedCode { get; set; }

        [JsonProperty("commitContent")]
        public string CommitContent { get; set; }
    }

    public class Meta
    {
        /// <summary>
        /// Static and shared by every Meta instance; 0 means no start time has been taken yet.
        /// </summary>
        private static long sessionTime { get; set; }
        /// <summary>
        /// The first read stores the current UTC Unix seconds and then returns that value. Because
        /// it is only set while 0, every later Meta reuses the first value.
        /// </summary>
        private long SessionStart
        {
            get
            {
                if (sessionTime == 0)
                {
                    sessionTime = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
                }

                return sessionTime;
            }
        }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("userId")] public string UserId { get; set; }

        /// <summary>
        /// With UserId "u1" and a stored start of 1234 this yields "u1::1234"; it is written to
        /// JSON even though it is computed.
        /// </summary>
        [JsonProperty("sessionId")] public string SessionId => $"{UserId}::{SessionStart}";

        [JsonProperty("jiraUsername")]
        public string JiraUsername { get; set; }

        [JsonProperty("jiraProjectKey")]
        public string JiraProjectKey { get; set; }

        [JsonProperty("jiraFsuId")]
        public string JiraFsuId { get; set; }

        [JsonProperty("jiraFsuName")]
        public string JiraFsuName { get; set; }

        [JsonProperty("jiraGroupName")]
        public string JiraGroupName { get; set; }

        [JsonProperty("jiraGroupId")]
        public string JiraGroupId { get; set; }

        [JsonProperty("device")]
        public string Device { get; set; }

        /// <summary>
        /// Uses snake_case keys, while most other Meta keys are camelCase; the server-side names
        /// must match exactly.
        /// </summary>
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("released_version")]
        public string ReleasedVersion { get; set; }

        [JsonProperty("numberLocAdded")]
        public long NumberLocAdded { get; set; }
    }

    public static class Serialize
    {
        /// <summary>
        /// Serializes the list as a JSON array with default Newtonsoft settings.
        /// </summary>
        public static string ToJson(this List<GitLoggingRequest> self) => JsonConvert.SerializeObject(self);
    }
}
