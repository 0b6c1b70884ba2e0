/*
 * Carries a previous answer, a result count and a conversation id, under snake_case and camelCase
 * JSON names.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.CrossCheck
{
    public class CrossCheckRequest
    {
        /// <summary>
        /// Leaves both strings null and NumResults at 0 until they are set.
        /// </summary>
        public CrossCheckRequest()
        {
        }
        public CrossCheckRequest(string prevAnswer, int numResults, string convId)
        {
            PrevAnswer = prevAnswer;
            NumResults = numResults;
            ConvId = convId;
        }

        [JsonProperty("prev_answer")]
        public string PrevAnswer { get; set; }

        [JsonProperty("num_results")]
        public int NumResults { get; set; }


        [JsonProperty("convId")]
        public string ConvId { get; set; }
    }
}
