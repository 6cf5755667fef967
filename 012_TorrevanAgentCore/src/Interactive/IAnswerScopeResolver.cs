/*
 * Derives an AnswerScope from a question request and the route chosen for it.
 */
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IAnswerScopeResolver
    {
        AnswerScope Resolve(InteractiveQuestionRequest request, InteractiveRoute route);
    }
}
