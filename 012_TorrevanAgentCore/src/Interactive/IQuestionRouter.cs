/*
 * Maps an incoming question request to an InteractiveRoute.
 */
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IQuestionRouter
    {
        InteractiveRoute Route(InteractiveQuestionRequest request);
    }
}
