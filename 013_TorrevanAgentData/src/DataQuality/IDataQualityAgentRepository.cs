/*
 * Declares retrieval of data quality control alerts for an agent, database and financial year,
 * shaped by options.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.DataQuality
{
    public interface IDataQualityAgentRepository
    {
        IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, DataQualityQueryOptions options);
    }
}
