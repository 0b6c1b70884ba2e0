/*
 * Builds the JSON body for reporting error events: an ErrorLoggingRequest holds a list of LogEvent
 * records that Newtonsoft writes under the key "events". Each LogEvent carries a timestamp, event
 * type, message, stack trace and two version strings, and its full constructor stamps the time as
 * it is built.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.ErorrLogging
{
    public class ErrorLoggingRequest
    {
        /// <summary>
        /// Leaves LogEvents null, so an empty request serializes "events" as null rather than an
        /// empty list.
        /// </summary>
        public ErrorLoggingRequest() { }
        /// <summary>
        /// Wraps one event in a new single-item list under "events".
        /// </summary>
        public ErrorLoggingRequest(LogEvent logEvent)
        {
            LogEvents = new List<LogEvent> { logEvent};
        }
        [JsonProperty("events")]
        public List<LogEvent> LogEvents { get; set; }
    }


    public class LogEvent
    {
        /// <summary>
        /// Leaves Timestamp at 0 and every string null until set.
        /// </summary>
        public LogEvent() { }

        /// <summary>
        /// Timestamp is taken at construction in Unix milliseconds, while the session ids elsewhere
        /// use seconds.
        /// </summary>
        public LogEvent(string eventType, string message, string stackTrace, string appVersion, string releasedVersion)
        {
            // Local time still yields a correct Unix value, because the conversion is
            // offset-independent.
            Timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
            EventType = eventType;
            Message = message;
            StackTrace = stackTrace;
            AppVersion = appVersion;
            ReleasedVersion = releasedVersion;
        }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("eventType")]
        public string EventType { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// Wire names come from the attributes, so renaming these properties leaves the snake_case
        /// keys unchanged.
        /// </summary>
        [JsonProperty("app_version")]
        public string AppVersion { get; set; }

        [JsonProperty("released_version")]
        public string ReleasedVersion { get; set; }
    }
}
