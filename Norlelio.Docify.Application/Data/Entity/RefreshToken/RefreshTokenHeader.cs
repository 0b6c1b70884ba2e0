/*
 * Header pair for a token refresh: the refresh token goes out under the "RefreshToken" key and the
 * access token as "Bearer " plus its value.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.RefreshToken
{
    public class RefreshTokenHeader : HeaderBase
    {
        public RefreshTokenHeader(string refreshToken, string authorization)
        {
            RefreshTk = refreshToken;
            Authorization = $"Bearer {authorization}";
        }

        [JsonProperty("RefreshToken")]
        public string RefreshTk { get; }


        [JsonProperty("Authorization")]
        public string Authorization { get; }
    }
}
