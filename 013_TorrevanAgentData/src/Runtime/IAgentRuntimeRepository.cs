/*
 * Declares the execution lifecycle of scheduled agent instances: fetch up to maxCount due
 * instances, try to start one with its next interval and service instance id, then record
 * completion or failure.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Runtime
{
    public interface IAgentRuntimeRepository
    {
        IReadOnlyList<AgentRuntimeItem> GetDueInstances(int maxCount);
        AgentExecutionStart TryStart(AgentRuntimeItem item, TimeSpan nextInterval, Guid serviceInstanceId);
        /// <summary>
        /// Complete and Fail both take an execution id and the elapsed milliseconds, and Fail also
        /// records whether the run timed out.
        /// </summary>
        void Complete(Guid executionId, AgentRuntimeItem item, AgentResult result, long durationMs);
        void Fail(Guid executionId, AgentRuntimeItem item, Exception exception, long durationMs, bool timedOut);
    }
}
