/*
 * Maps the git-logging reply, whose "data" object holds only an access token string.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.GitLogging
{
    public class GitLoggingResponse : ResponseBase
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
