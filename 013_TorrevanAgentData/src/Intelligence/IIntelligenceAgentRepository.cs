/*
 * Declares intelligence queries over one database and financial year: a single summary, plus
 * source lists filtered either by category code or by action agent code.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Intelligence
{
    public interface IIntelligenceAgentRepository
    {
        IntelligenceSummaryItem GetSummary(string databaseName, int financialYear);
        /// <summary>
        /// Both source queries take a minimum severity byte and a maxRows cap.
        /// </summary>
        IReadOnlyList<IntelligenceSourceItem> GetSources(string databaseName, int financialYear, string categoryCode, byte minSeverity, int maxRows);
        IReadOnlyList<IntelligenceSourceItem> GetActionSources(string databaseName, int financialYear, string actionAgentCode, byte minSeverity, int maxRows);
    }
}
