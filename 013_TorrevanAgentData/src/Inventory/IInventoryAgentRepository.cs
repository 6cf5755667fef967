/*
 * Declares retrieval of inventory alerts for an agent and financial year, bounded by reference,
 * start, stale and expiry dates.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Inventory
{
    public interface IInventoryAgentRepository
    {
        IReadOnlyList<InventoryAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, string staleDate, string expiryDate, InventoryQueryOptions options);
    }
}
