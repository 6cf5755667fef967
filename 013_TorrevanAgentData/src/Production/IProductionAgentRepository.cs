/*
 * Declares retrieval of production alerts for an agent and financial year, bounded by reference,
 * start and stale dates.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Production
{
    public interface IProductionAgentRepository
    {
        IReadOnlyList<ProductionAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, string staleDate, ProductionQueryOptions options);
    }
}
