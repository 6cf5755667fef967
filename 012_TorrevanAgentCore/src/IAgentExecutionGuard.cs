/*
 * Contract for a check on an AgentContext that returns no value.
 */
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Core
{
    public interface IAgentExecutionGuard
    {
        void Validate(AgentContext context);
    }
}
