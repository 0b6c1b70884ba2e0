/*
 * Builds the client authentication body, whose JSON keys are the lowercase property names as
 * written.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ClientAuthenticate
{
    public class ClientAuthRequest
    {
        public string accessToken { get; set; }
        public string userId { get; set; }
        public string profileId { get; set; }
    }
    public static class Serialize
    {
        /// <summary>
        /// Uses Json.NET default settings; a null request gives the text null.
        /// </summary>
        public static string ToJson(this ClientAuthRequest self) => JsonConvert.SerializeObject(self);
    }
}
