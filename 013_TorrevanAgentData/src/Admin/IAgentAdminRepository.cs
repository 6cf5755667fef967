/*
 * Declares the administrative contract over agents grouped by context. It covers listing contexts
 * and their agents, saving instance settings, toggling local enablement, requesting an immediate
 * run, and reading service status, dashboard summaries, execution history and findings. Findings
 * are addressed by context id and finding id, and can be marked resolved, read, dismissed or
 * snoozed.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Data.Admin
{
    public interface IAgentAdminRepository
    {
        IReadOnlyList<AgentContextItem> GetContexts();
        IReadOnlyList<AgentAdminItem> GetAgents(Guid contextId);
        void SaveInstance(AgentInstanceUpdate update);
        void SetLocalEnabled(Guid contextId, Guid agentId, bool enabled);
        bool RequestRunNow(Guid contextId, Guid agentId);
        AgentServiceStatusItem GetServiceStatus();
        AgentDashboardSummaryItem GetDashboardSummary(Guid contextId);
        /// <summary>
        /// The signature allows a null agentId, and maxCount limits how many entries are requested.
        /// </summary>
        IReadOnlyList<AgentExecutionHistoryItem> GetExecutionHistory(Guid contextId, Guid? agentId, int maxCount);
        IReadOnlyList<AgentFindingAdminItem> GetFindings(Guid contextId, Guid? agentId, bool includeResolved, int maxCount);
        void SetFindingResolved(Guid contextId, Guid findingId, bool resolved);
        void SetFindingRead(Guid contextId, Guid findingId, bool isRead);
        void SetFindingDismissed(Guid contextId, Guid findingId, bool dismissed);
        void SnoozeFinding(Guid contextId, Guid findingId, DateTime? snoozeUntilUtc);
    }
}
