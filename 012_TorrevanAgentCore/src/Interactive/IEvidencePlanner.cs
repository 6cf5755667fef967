/*
 * Builds an EvidencePlan from an InteractiveRoute alone.
 */
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IEvidencePlanner
    {
        EvidencePlan Build(InteractiveRoute route);
    }
}
