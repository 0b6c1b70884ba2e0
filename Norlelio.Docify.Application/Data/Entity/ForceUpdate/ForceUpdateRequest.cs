/*
 * Sends the IDE name and the current version as strings under "ide" and "currentVersion".
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ForceUpdate
{
    public class ForceUpdateRequest
    {
        [JsonProperty("ide")] 
        public string Ide { get; set; }

        [JsonProperty("currentVersion")] 
        public string CurrentVersion { get; set; }
    }
}
