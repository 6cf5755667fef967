/*
 * Declares retrieval of sales alerts for an agent and financial year, using a current window, a
 * previous window and a stale date.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Sales
{
    public interface ISalesAgentRepository
    {
        IReadOnlyList<SalesAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, string previousFromDate, string previousToDate, string staleDate, SalesQueryOptions options);
    }
}
