/*
 * Declares retrieval of system health control alerts for an agent, database and financial year.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.SystemHealth
{
    public interface ISystemHealthAgentRepository
    {
        IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, SystemHealthQueryOptions options);
    }
}
