/*
 * Shapes a batch of logged events for sending. Each LogEventItem carries an event name, a feature,
 * a timestamp, user and project fields, and a free-form "other" dictionary. Its session id comes
 * from the user id plus a session start time in Unix seconds, held in one static value. That value
 * is set on the first read from any item and then reused by every later item in the process, so
 * every event after that shares one start time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.EventLogging
{
    public class EventLoggingRequest
    {
        /// <summary>
        /// Stores the caller's list as given; the list is not copied.
        /// </summary>
        public EventLoggingRequest(List<LogEventItem> events)
        {
            Events = events;
        }

        [JsonProperty("events")]
        public List<LogEventItem> Events { get; set; }
    }

    public class LogEventItem
    {
        public LogEventItem()
        {
             // Other starts as an empty dictionary, so callers can add keys without a null check
             // and it serializes as {} rather than null.
             Other = new Dictionary<string, object>();
        }

        [JsonProperty("event_id")]
        public long EventId { get; set; }

        [JsonProperty("event")]
        public string Event { get; set; }

        [JsonProperty("feature")]
        public string Feature { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        /// <summary>
        /// Static, so it is shared by all LogEventItem instances; 0 means no session start has been
        /// taken yet.
        /// </summary>
        private static long sessionTime { get; set; }
        /// <summary>
        /// On first read it stores the current UTC time in Unix seconds and then returns that same
        /// value. For example, a first read at 1234 seconds makes every later item return 1234.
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

        /// <summary>
        /// Serialized even though it is read-only; with UserId "u1" and a session start of 1234 it
        /// yields "u1::1234". A null UserId gives "::1234".
        /// </summary>
        [JsonProperty("session_id")]
        public string SessionId => $"{UserId}::{SessionStart}";

        [JsonProperty("jira")]
        public Jira Jira { get; set; }

        [JsonProperty("other")]
        public Dictionary<string, object> Other { get; set; }

        [JsonProperty("user_group_id")]
        public string UserGroupId { get; set; }

        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("released_version")]
        public string ReleasedVersion { get; set; }

        [JsonProperty("device")]
        public string Device { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    public class Jira
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }

        [JsonProperty("projectKey")]
        public string ProjectKey { get; set; }

        [JsonProperty("fsuName")]
        public string Fsu { get; set; }

        [JsonProperty("fsuId")]
        public string FsuId { get; set; }

        [JsonProperty("groupId")]
        public string GroupId { get; set; }

        [JsonProperty("groupName")]
        public string GroupName { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }
    }

    public static class Serialize
    {
        /// <summary>
        /// Serializes one event with default Newtonsoft settings, so the private SessionStart is
        /// left out and SessionId is written.
        /// </summary>
        public static string ToJson(this LogEventItem self) => JsonConvert.SerializeObject(self);
    }
}
