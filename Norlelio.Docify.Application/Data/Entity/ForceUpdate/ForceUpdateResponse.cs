/*
 * Maps the update-check reply; its upgrade flag and two version strings sit at the top level, not
 * under "data".
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.ForceUpdate
{
    public class ForceUpdateResponse : ResponseBase
    {
        /// <summary>
        /// False when the field is absent.
        /// </summary>
        [JsonProperty("isNeedUpgrade")]
        public bool IsNeedUpgrade { get; set; }

        [JsonProperty("needUpgradeVersion")]
        public string NeedUpgradeVersion { get; set; }

        [JsonProperty("latestVersion")]
        public string LatestVersion { get; set; }
    }
}
