/*
 * Models a verification request and its response. VerifiedRequest holds two strings and an
 * external flag. VerifiedResponse extends ResponseBase with a Data payload that carries access and
 * refresh tokens, the refresh expiry and user info.
 */
using System;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity
{
    public class VerifiedRequest
    {
        public VerifiedRequest(string codeVerified,string authCode, bool isExternal)
        {
            CodeVerified = codeVerified;
            AuthCode = authCode;
            IsExternal = isExternal;
        }

        public string CodeVerified { get; set; }
        public string AuthCode { get; set; }

        /// <summary>
        /// Only IsExternal gets an explicit camelCase JSON name; the other two properties keep
        /// their own names.
        /// </summary>
        [JsonProperty("isExternal")]
        public bool IsExternal { get; set; }
    }

    public class VerifiedResponse:ResponseBase
    {
        [JsonProperty("data")]
        public Data Data { get; set; }
    }


    public class Data
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }

        [JsonProperty("refreshTokenExpireAt")]
        public DateTimeOffset RefreshTokenExpireAt { get; set; }

        [JsonProperty("user")]
        public LoginInfo User { get; set; }
    }
}
