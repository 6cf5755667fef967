/*
 * Declares retrieval of asset alerts for an agent and financial year, given the current month, a
 * reference date and a stale date.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Assets
{
    public interface IAssetAgentRepository
    {
        IReadOnlyList<AssetAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, int currentMonth, string referenceDate, string staleDate, AssetQueryOptions options);
    }
}
