/*
 * Declares how agents are tied to a user identified by guCode: listing assigned agents, searching
 * available ones by text, fetching one assignment by agent code, assigning one or many, updating
 * enablement, priority, minimum severity and notes, and removing an agent.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Data.Admin
{
    public interface IAgentUserAssignmentRepository
    {
        IReadOnlyList<AgentUserAssignmentItem> GetAssignedAgents(Guid guCode);
        IReadOnlyList<AgentUserAssignmentItem> GetAvailableAgents(Guid guCode, string searchText);
        AgentUserAssignmentItem GetAssignment(Guid guCode, string agentCode);
        void AssignAgent(Guid guCode, string agentCode);
        void AssignAgents(Guid guCode, IEnumerable<string> agentCodes);
        void UpdateAssignment(Guid guCode, string agentCode, bool isEnabled, short priority, byte minimumSeverity, string notes);
        void RemoveAgent(Guid guCode, string agentCode);
    }
}
