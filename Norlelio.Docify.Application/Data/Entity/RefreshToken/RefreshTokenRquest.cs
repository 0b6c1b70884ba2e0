/*
 * Carries the same two values as RefreshTokenHeader, with the same JSON keys and the same "Bearer
 * " prefix, but as a class that does not derive from HeaderBase.
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.RefreshToken
{
    public class RefreshTokenRquest
    {
        public RefreshTokenRquest(string refreshToken, string authorization)
        {
            RefreshToken = refreshToken;
            Authorization = $"Bearer {authorization}";
        }

        [JsonProperty("RefreshToken")]
        public string RefreshToken { get;  }


        [JsonProperty("Authorization")]
        public string Authorization { get; }

    }
}
