using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CodeContext
{
    /// <summary>
    /// The response generate SAS.
    /// </summary>
    public class GenerateSASResponse : ResponseBase
    {
        /// <summary>
        /// Gets or sets the <see cref="SASData"/>.
        /// </summary>
        [JsonProperty("data")]
        public SASData Data { get; set; }
    }

    /// <summary>
    /// The SAS data.
    /// </summary>
    public class SASData
    {
        /// <summary>
        /// Gets or sets the SAS url.
        /// </summary>
        [JsonProperty("sasUrl")]
        public System.Uri SasUrl { get; set; }

        /// <summary>
        /// Gets or sets path of SAS,.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the endpoint.
        /// </summary>
        [JsonProperty("endpoint")]
        public System.Uri Endpoint { get; set; }
    }

}
