/*
 * Declares retrieval of management control alerts, taking a reference date, a current period
 * start, and a previous period's from and to dates.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Management
{
    public interface IManagementAgentRepository
    {
        IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string currentFromDate, string previousFromDate, string previousToDate, ManagementQueryOptions options);
    }
}
