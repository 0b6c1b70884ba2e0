/*
 * Builds the headers for a feedback upload, adding the uploaded file's name under "filename".
 */
using Norlelio.Docify.Domain.Users.Model;
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.FeedBack
{
    public class FeedBackUploadHeader : HeaderBase
    {
        public FeedBackUploadHeader(string profileId, string authorization)
        {
            ProfileId = profileId;
            // The token gets the "Bearer " prefix here.
            Authorization = $"Bearer {authorization}";
        }

        public FeedBackUploadHeader(DocifyCredentials credentials, string fileName)
        {
            ProfileId = credentials.ProfileId;
            Authorization = $"Bearer {credentials.AccessToken}";
            // Only this constructor sets FileName; the two-string constructor leaves it null.
            FileName = fileName;
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }

        [JsonProperty("Authorization")]
        public string Authorization { get; }

        [JsonProperty("filename")]
        public string FileName { get; }
    }
}
