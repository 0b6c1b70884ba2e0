/*
 * Maps the error-logging reply: "data" holds the date split into parts plus two nested results,
 * one with valid and invalid data paths and one with a trace path and a success flag.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ErorrLogging
{
    public class ErrorLoggingResponse : ResponseBase
    {
        [JsonProperty("data")]
        public LogEventData Data { get; set; }
    }

    /// <summary>
    /// Same shape as the EventLogging namespace's LogEventData, but it is a separate type, so
    /// instances cannot be swapped between the two.
    /// </summary>
    public class LogEventData
    {
        [JsonProperty("day")]
        public long Day { get; set; }

        /// <summary>
        /// Month is a string, while Day and Year are read as long numbers.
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
        /// Defaults to false when the field is missing, which looks the same as a reported failure.
        /// </summary>
        [JsonProperty("isIngestedSuccess")]
        public bool IsIngestedSuccess { get; set; }
    }
}
