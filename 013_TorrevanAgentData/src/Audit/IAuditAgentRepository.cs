/*
 * Declares retrieval of audit control alerts for an agent and financial year, from a given start
 * date up to a reference date.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Audit
{
    public interface IAuditAgentRepository
    {
        IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, AuditQueryOptions options);
    }
}
