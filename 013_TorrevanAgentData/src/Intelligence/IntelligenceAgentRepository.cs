/*
 * Reads agent findings and execution counts from the Agent schema for one database name and
 * financial year. GetSummary returns a single row of counters. GetSources and GetActionSources
 * build the same top-N finding query and differ only in the extra filter they add. Both hand it to
 * the private Query, which binds the parameters, reads rows in column order and maps them to
 * IntelligenceSourceItem. Each call creates, opens and disposes its own connection from the
 * injected factory, so the factory is the only shared state. Every read uses NOLOCK hints.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Intelligence
{
    /// <summary>
    /// All metadata reads always filter by DatabaseName and FinancialYear.
    /// </summary>
    public sealed class IntelligenceAgentRepository : IIntelligenceAgentRepository
    {
        /// <summary>
        /// Source of connections; every method asks it for a new SqlConnection and disposes it
        /// before returning.
        /// </summary>
        private readonly ISqlConnectionFactory _factory;

        public IntelligenceAgentRepository(ISqlConnectionFactory factory)
        {
            _factory = factory ?? throw new ArgumentNullException("factory");
        }

        /// <summary>
        /// One SELECT of five scalar subqueries gives a single row. Findings with FindingStatus=1
        /// are counted as active, and of those Severity 3 is counted as critical and 2 as warning.
        /// Executions with ExecutionStatus 4 or 6 whose EndDate falls in the last 24 hours of
        /// SYSUTCDATETIME are counted as failed; status 2 is counted as running.
        /// </summary>
        public IntelligenceSummaryItem GetSummary(string databaseName, int financialYear)
        {
            const string sql = @"
SELECT
 (SELECT COUNT(*) FROM Agent.AgentFinding f WITH(NOLOCK)
  INNER JOIN Agent.AgentInstance i WITH(NOLOCK) ON i.GAgentInstanceID=f.GAgentInstanceID
  WHERE i.DatabaseName=@Db AND i.FinancialYear=@Year AND f.FindingStatus=1) ActiveCount,
 (SELECT COUNT(*) FROM Agent.AgentFinding f WITH(NOLOCK)
  INNER JOIN Agent.AgentInstance i WITH(NOLOCK) ON i.GAgentInstanceID=f.GAgentInstanceID
  WHERE i.DatabaseName=@Db AND i.FinancialYear=@Year AND f.FindingStatus=1 AND f.Severity=3) CriticalCount,
 (SELECT COUNT(*) FROM Agent.AgentFinding f WITH(NOLOCK)
  INNER JOIN Agent.AgentInstance i WITH(NOLOCK) ON i.GAgentInstanceID=f.GAgentInstanceID
  WHERE i.DatabaseName=@Db AND i.FinancialYear=@Year AND f.FindingStatus=1 AND f.Severity=2) WarningCount,
 (SELECT COUNT(*) FROM Agent.AgentExecution e WITH(NOLOCK)
  WHERE e.DatabaseName=@Db AND e.FinancialYear=@Year AND e.EndDate>=DATEADD(HOUR,-24,SYSUTCDATETIME())
    AND e.ExecutionStatus IN(4,6)) Failed24,
 (SELECT COUNT(*) FROM Agent.AgentExecution e WITH(NOLOCK)
  WHERE e.DatabaseName=@Db AND e.FinancialYear=@Year AND e.ExecutionStatus=2) RunningCount;";

            using (SqlConnection cn = _factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 10;
                // @Db and @Year are bound once and reused by all five subqueries, so the counts
                // always share the same database and year scope.
                cmd.Parameters.Add("@Db", SqlDbType.NVarChar, 128).Value = databaseName;
                cmd.Parameters.Add("@Year", SqlDbType.Int).Value = financialYear;
                cn.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    // A SELECT with no FROM yields one row, so this branch only keeps the method
                    // from returning null; the empty item carries zero counts.
                    if (!r.Read()) return new IntelligenceSummaryItem();
                    // COUNT(*) never yields NULL, yet each ordinal is still NULL-checked and read
                    // as 0 in that case.
                    return new IntelligenceSummaryItem
                    {
                        ActiveFindingCount = r.IsDBNull(0) ? 0 : r.GetInt32(0),
                        CriticalFindingCount = r.IsDBNull(1) ? 0 : r.GetInt32(1),
                        WarningFindingCount = r.IsDBNull(2) ? 0 : r.GetInt32(2),
                        FailedExecutionCount24Hours = r.IsDBNull(3) ? 0 : r.GetInt32(3),
                        RunningExecutionCount = r.IsDBNull(4) ? 0 : r.GetInt32(4)
                    };
                }
            }
        }

        /// <summary>
        /// Returns active findings at or above minSeverity for the database and year, excluding the
        /// AI and ACTION categories, optionally narrowed to one category.
        /// </summary>
        public IReadOnlyList<IntelligenceSourceItem> GetSources(string databaseName, int financialYear,
            string categoryCode, byte minSeverity, int maxRows)
        {
            // Clamps maxRows to 1..200 before it reaches TOP(@MaxRows); for example 0 becomes 1
            // and 500 becomes 200.
            if (maxRows < 1) maxRows = 1;
            if (maxRows > 200) maxRows = 200;
            // The @CategoryCode='' test lets an empty code match every category. Rows come highest
            // severity first, then by most occurrences, then by most recent sighting.
            const string sql = @"
SELECT TOP(@MaxRows)
 f.GFindingID,d.AgentCode,d.AgentName,d.CategoryCode,f.FindingType,f.Severity,
 f.EntityType,f.EntityID,f.Title,f.Description,f.DataJson,f.OccurrenceCount,f.LastSeenDate
FROM Agent.AgentFinding f WITH(NOLOCK)
INNER JOIN Agent.AgentInstance i WITH(NOLOCK) ON i.GAgentInstanceID=f.GAgentInstanceID
INNER JOIN Agent.AgentDefinition d WITH(NOLOCK) ON d.GAgentID=f.GAgentID
WHERE i.DatabaseName=@Db AND i.FinancialYear=@Year
  AND f.FindingStatus=1 AND f.Severity>=@MinSeverity
  AND d.CategoryCode NOT IN('AI','ACTION')
  AND (@CategoryCode='' OR d.CategoryCode=@CategoryCode)
ORDER BY f.Severity DESC,f.OccurrenceCount DESC,f.LastSeenDate DESC;";
            // A null categoryCode becomes the empty string, which selects all categories; no
            // action code is passed.
            return Query(sql, databaseName, financialYear, categoryCode ?? string.Empty, minSeverity, maxRows, null);
        }

        /// <summary>
        /// Runs the same finding query but narrowed by a predicate chosen from the action agent
        /// code; the category parameter is bound as empty and is not referenced by this SQL.
        /// </summary>
        public IReadOnlyList<IntelligenceSourceItem> GetActionSources(string databaseName, int financialYear,
            string actionAgentCode, byte minSeverity, int maxRows)
        {
            // The cap here is 100 rather than 200, so a request for 150 rows returns at most 100.
            if (maxRows < 1) maxRows = 1;
            if (maxRows > 100) maxRows = 100;
            string predicate;
            // Matching is upper-invariant, so case does not matter; a null code becomes the empty
            // string and falls to the default branch.
            switch ((actionAgentCode ?? string.Empty).ToUpperInvariant())
            {
                case "ACTION.CREATE.PURCHASE_REQUEST":
                    // LIKE with leading and trailing % matches the word anywhere in FindingType,
                    // so any type containing REORDER qualifies.
                    predicate = "(d.CategoryCode='INVENTORY' OR d.CategoryCode='PRODUCTION') " +
                        "AND (f.FindingType LIKE '%LOW%' OR f.FindingType LIKE '%REORDER%' OR f.FindingType LIKE '%SHORTAGE%' OR f.FindingType LIKE '%OUT_OF_STOCK%')";
                    break;
                case "ACTION.CREATE.COLLECTION_TASK":
                    predicate = "(d.CategoryCode IN('TREASURY','SALES')) " +
                        "AND (f.FindingType LIKE '%DEBT%' OR f.FindingType LIKE '%RECEIV%' OR f.FindingType LIKE '%OVERDUE%' OR f.FindingType LIKE '%CHEQUE%')";
                    break;
                case "ACTION.CREATE.DRAFT_VOUCHER":
                    predicate = "d.CategoryCode IN('ACCOUNTING','TREASURY') AND f.Severity>=2";
                    break;
                case "ACTION.CREATE.INVENTORY_REQUEST":
                    predicate = "d.CategoryCode IN('INVENTORY','PRODUCTION') AND f.Severity>=2";
                    break;
                case "ACTION.PREPARE.BANK_RECONCILIATION":
                    // Bank findings are matched by FindingType, or by an N-prefixed Unicode
                    // literal in Title or Description so that non-Latin text compares correctly.
                    predicate = "d.CategoryCode='TREASURY' AND (f.FindingType LIKE '%BANK%' OR f.Title LIKE N'%بانک%' OR f.Description LIKE N'%بانک%')";
                    break;
                case "ACTION.PREPARE.PAYMENT_PLAN":
                    predicate = "d.CategoryCode IN('TREASURY','PAYROLL','SALES') AND f.Severity>=2";
                    break;
                case "ACTION.PREPARE.CASH_PLAN":
                    predicate = "d.CategoryCode IN('TREASURY','MANAGEMENT') AND f.FindingStatus=1";
                    break;
                case "ACTION.CREATE.APPROVAL_REQUEST":
                    // Only severity 3 findings from any category qualify, and the outer
                    // minimum-severity test still applies on top.
                    predicate = "f.Severity=3";
                    break;
                default:
                    // An unknown code repeats the minimum-severity test that the outer WHERE
                    // already applies, so it returns the same rows as GetSources with no category.
                    predicate = "f.Severity>=@MinSeverity";
                    break;
            }
            // The predicate is always one of the literals above. It is wrapped in parentheses so
            // that its OR terms cannot escape the surrounding AND conditions.
            string sql = @"
SELECT TOP(@MaxRows)
 f.GFindingID,d.AgentCode,d.AgentName,d.CategoryCode,f.FindingType,f.Severity,
 f.EntityType,f.EntityID,f.Title,f.Description,f.DataJson,f.OccurrenceCount,f.LastSeenDate
FROM Agent.AgentFinding f WITH(NOLOCK)
INNER JOIN Agent.AgentInstance i WITH(NOLOCK) ON i.GAgentInstanceID=f.GAgentInstanceID
INNER JOIN Agent.AgentDefinition d WITH(NOLOCK) ON d.GAgentID=f.GAgentID
WHERE i.DatabaseName=@Db AND i.FinancialYear=@Year
  AND f.FindingStatus=1 AND f.Severity>=@MinSeverity
  AND d.CategoryCode NOT IN('AI','ACTION')
  AND (" + predicate + @")
ORDER BY f.Severity DESC,f.OccurrenceCount DESC,f.LastSeenDate DESC;";
            return Query(sql, databaseName, financialYear, string.Empty, minSeverity, maxRows, actionAgentCode);
        }

        /// <summary>
        /// Shared executor for both finding queries. It binds all five parameters whether or not
        /// the SQL names them and allows 15 seconds.
        /// </summary>
        private IReadOnlyList<IntelligenceSourceItem> Query(string sql, string databaseName, int financialYear,
            string categoryCode, byte minSeverity, int maxRows, string actionCode)
        {
            var rows = new List<IntelligenceSourceItem>();
            using (SqlConnection cn = _factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@Db", SqlDbType.NVarChar, 128).Value = databaseName;
                cmd.Parameters.Add("@Year", SqlDbType.Int).Value = financialYear;
                cmd.Parameters.Add("@CategoryCode", SqlDbType.VarChar, 50).Value = categoryCode ?? string.Empty;
                cmd.Parameters.Add("@MinSeverity", SqlDbType.TinyInt).Value = minSeverity;
                cmd.Parameters.Add("@MaxRows", SqlDbType.Int).Value = maxRows;
                cn.Open();
                // With SequentialAccess, columns must be read in ascending ordinal order; the
                // initializer reads 0 through 12 in that order, so reordering the reads would
                // throw.
                using (SqlDataReader r = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (r.Read())
                    {
                        // NULL text columns become null, and a NULL severity or count becomes 0. A
                        // NULL LastSeenDate is replaced by the current UTC time.
                        rows.Add(new IntelligenceSourceItem
                        {
                            FindingId = r.GetGuid(0),
                            AgentCode = r.IsDBNull(1) ? null : r.GetString(1),
                            AgentName = r.IsDBNull(2) ? null : r.GetString(2),
                            CategoryCode = r.IsDBNull(3) ? null : r.GetString(3),
                            FindingType = r.IsDBNull(4) ? null : r.GetString(4),
                            Severity = r.IsDBNull(5) ? (byte)0 : r.GetByte(5),
                            EntityType = r.IsDBNull(6) ? null : r.GetString(6),
                            EntityId = r.IsDBNull(7) ? null : r.GetString(7),
                            Title = r.IsDBNull(8) ? null : r.GetString(8),
                            Description = r.IsDBNull(9) ? null : r.GetString(9),
                            DataJson = r.IsDBNull(10) ? null : r.GetString(10),
                            OccurrenceCount = r.IsDBNull(11) ? 0 : r.GetInt32(11),
                            LastSeenDate = r.IsDBNull(12) ? DateTime.UtcNow : r.GetDateTime(12)
                        });
                    }
                }
            }
            // Holds no items, never null, when the query matched nothing.
            return rows;
        }
    }
}
