/*
 * Adds nothing to HeaderBase and carries no profile or token of its own.
 */
namespace Norlelio.Docify.Application.Data.Entity.ForceUpdate
{
    public class ForceUpdateHeader : HeaderBase
    {
        public ForceUpdateHeader()
        {
        }
    }
}
