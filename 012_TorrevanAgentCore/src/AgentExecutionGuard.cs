/*
 * Checks an agent execution context and throws on the first missing field. A null context gives
 * ArgumentNullException; an empty AgentId, AgentInstanceId or ExecutionId, a FinancialYear of zero
 * or less, or a blank DatabaseName gives InvalidOperationException.
 */
using System;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Core
{
    public sealed class AgentExecutionGuard : IAgentExecutionGuard
    {
        public void Validate(AgentContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (context.AgentId == Guid.Empty) throw new InvalidOperationException("AgentId is required.");
            if (context.AgentInstanceId == Guid.Empty) throw new InvalidOperationException("AgentInstanceId is required.");
            if (context.ExecutionId == Guid.Empty) throw new InvalidOperationException("ExecutionId is required.");
            if (context.FinancialYear <= 0) throw new InvalidOperationException("FinancialYear is required.");
            if (string.IsNullOrWhiteSpace(context.DatabaseName)) throw new InvalidOperationException("DatabaseName is required.");
        }
    }
}
