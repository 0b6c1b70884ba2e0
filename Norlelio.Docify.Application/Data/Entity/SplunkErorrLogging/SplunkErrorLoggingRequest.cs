/*
 * Error report body built from a LogEvent: its EventType becomes the level, its Message fills both
 * message and context.error, its StackTrace fills context.stack, and feat is always "common".
 */
using Norlelio.Docify.Application.Data.Entity.ErorrLogging;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.SplunkErorrLogging
{
    public class SplunkErrorLoggingRequest
    {
        /// <summary>
        /// A null logEvent throws NullReferenceException at the first property read.
        /// </summary>
        public SplunkErrorLoggingRequest(LogEvent logEvent)
        {
            Level = logEvent.EventType;
            Feat = "common";
            Message = logEvent.Message;
            Context = new SplunkErrorContext
            {
                Error = logEvent.Message,
                Stack = logEvent.StackTrace
            };
        }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("feat")]
        public string Feat { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("context")]
        public SplunkErrorContext Context { get; set; }
    }

    public class SplunkErrorContext
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("stack")]
        public string Stack { get; set; }
    }
}
