/*
 * Refresh result: the ResponseBase members plus a "data" object carrying the new access token
 * string.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.RefreshToken
{
    public class RefreshTokenResponse : ResponseBase
    {
        [JsonProperty("data")]
        public RefreshToken Data { get; set; }
    }

    public class RefreshToken
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
