/*
 * Body carrying one profile id under "profileId"; the id is getter-only and fixed by the
 * constructor.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.UpdateUserProfile
{
    public class UpdateUserProfileRequest
    {
        public UpdateUserProfileRequest(string profileId)
        {
            ProfileId = profileId;
        }

        [JsonProperty("profileId")]
        public string ProfileId { get; }
    }
}
