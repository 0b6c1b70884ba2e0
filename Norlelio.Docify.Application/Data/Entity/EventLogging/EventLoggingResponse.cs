/*
 * Maps the event-logging reply: "data" holds the day, month and year plus two nested ingestion
 * results.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.EventLogging
{
    public class EventLoggingResponse : ResponseBase
    {
        [JsonProperty("data")]
        public LogEventData Data { get; set; }
    }

    /// <summary>
    /// Same fields as the ErrorLogging namespace's LogEventData but a different type in this
    /// namespace, so code that refers to both must qualify the name.
    /// </summary>
    public class LogEventData
    {
        [JsonProperty("day")]
        public long Day { get; set; }

        /// <summary>
        /// Month binds as a string, unlike Day and Year.
        /// </summary>
        [JsonProperty("month")]
        public string Month { get; set; }

        [JsonProperty("year")]
        public long Year { get; set; }

        [JsonProperty("azureIngestedResponse")]
        public AzureIngestedResponse AzureIngestedResponse { get; set; }

        [JsonProperty("ingestELSResponse")]
        public IngestElsResponse IngestElsResponse { get; set; }
    }

    public class AzureIngestedResponse
    {
        [JsonProperty("validDataPath")]
        public string ValidDataPath { get; set; }

        [JsonProperty("invalidDataPath")]
        public string InvalidDataPath { get; set; }
    }

    public class IngestElsResponse
    {
        [JsonProperty("tracePath")]
        public string TracePath { get; set; }

        /// <summary>
        /// A missing field reads as false.
        /// </summary>
        [JsonProperty("isIngestedSuccess")]
        public bool IsIngestedSuccess { get; set; }
    }
}
