/*
 * Declares retrieval of payroll alerts for an agent, database, financial year and current month,
 * shaped by options.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Payroll
{
    public interface IPayrollAgentRepository
    {
        IReadOnlyList<PayrollAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, int currentMonth, PayrollQueryOptions options);
    }
}
