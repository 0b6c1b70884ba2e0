/*
 * Shapes for the version check: the request gives the IDE and the installed version, and the reply
 * says whether an upgrade is required and names both the required and the latest version.
 */
using System.Threading.Tasks;
using Norlelio.Docify.Domain.ForceUpdate.Model;

namespace Norlelio.Docify.Domain.ForceUpdate.Model
{
    public class ForceUpdateRequestModel
    {
        public string Ide { get; set; }
        public string CurrentVersion { get; set; }
    }

    public class ForceUpdateResponseModel
    {
        public bool IsNeedUpgrade { get; set; }
        public string NeedUpgradeVersion { get; set; }
        public string LatestVersion { get; set; }
    }
}

namespace Norlelio.Docify.Domain.ForceUpdate.UseCase
{
    public interface IForceUpdateUseCase
    {
        Task<ForceUpdateResponseModel> CheckForceUpdateVersion(ForceUpdateRequestModel request);
    }
}
