/*
 * Result of an error log post: the ResponseBase members plus a "data" object with a day, month and
 * year, and two nested results holding paths and a success flag.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.SplunkErorrLogging
{
    public class SplunkErrorLoggingResponse : ResponseBase
    {
        [JsonProperty("data")]
        public LogEventData Data { get; set; }
    }

    public class LogEventData
    {
        /// <summary>
        /// Day and Year are longs while Month is a string, so the three cannot be combined into a
        /// date without converting Month.
        /// </summary>
        [JsonProperty("day")]
        public long Day { get; set; }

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

        [JsonProperty("isIngestedSuccess")]
        public bool IsIngestedSuccess { get; set; }
    }
}
