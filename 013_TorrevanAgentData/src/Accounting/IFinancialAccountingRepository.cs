/*
 * Declares the contract for fetching accounting alerts for one agent, company database and
 * financial year, within a date window and shaped by query options.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Accounting
{
    public interface IFinancialAccountingRepository
    {
        IReadOnlyList<AccountingAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, string beforeDate, AccountingQueryOptions options);
    }
}
