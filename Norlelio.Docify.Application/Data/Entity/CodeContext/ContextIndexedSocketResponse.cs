/*
 * Models a JSON response about one source file, with a "metadata" part and a "data" part. The path
 * constructor builds both parts up front, with the path stored in Metadata and an empty Data, so
 * callers can set Data fields without first checking for null.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContext
{
    public class ContextIndexedSocketResponse : ResponseBase
    {
        /// <summary>
        /// Leaves Metadata and Data null; Newtonsoft can use this constructor and then fill both
        /// from the JSON.
        /// </summary>
        public ContextIndexedSocketResponse() { }
        public ContextIndexedSocketResponse(string filePath) {
            Metadata = new Metadata()
            {
                FilePath = filePath,
            };

            Data = new Data();
        }

        [JsonProperty("metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }
    }
    public class Data
    {
        [JsonProperty("embedded")]
        public Embedded Embedded { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("errorMsg")]
        public string ErrorMsg { get; set; }
    }
}
