/*
 * Holds a single Id with no JsonProperty, so it serializes under the key "Id".
 */
namespace Norlelio.Docify.Application.Data.Entity.Userprofile
{
    public class UserprofileRequest
    {
        public string Id { get; set; }
    }
}
