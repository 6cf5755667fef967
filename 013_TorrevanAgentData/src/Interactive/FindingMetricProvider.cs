/*
 * Reads active agent findings for the requested database and financial year and turns them into
 * evidence items. The query can be narrowed to one category taken from the requirement's
 * definition. At most 20 rows are read, most severe first and then most recently seen. When
 * nothing matches, a single zero-valued placeholder item is returned instead, so a call that
 * completes never yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class FindingMetricProvider : IMetricProvider
    {
        private readonly ISqlConnectionFactory _factory;

        public string ProviderKey { get { return "FINDINGS"; } }

        public FindingMetricProvider(ISqlConnectionFactory factory)
        {
            if (factory == null) throw new ArgumentNullException("factory");
            _factory = factory;
        }

        public IReadOnlyList<InteractiveEvidenceItem> GetEvidence(
            InteractiveQuestionRequest request,
            MetricRequirement requirement,
            System.Threading.CancellationToken cancellationToken)
        {
            // Cancellation is checked only here, before any connection is opened.
            cancellationToken.ThrowIfCancellationRequested();
            var result = new List<InteractiveEvidenceItem>();
            using (var cn = _factory.Create())
            using (var cmd = new SqlCommand(@"
SELECT TOP (20) d.[AgentCode],d.[CategoryCode],f.[FindingType],f.[Severity],f.[Title],f.[Description],f.[LastSeenDate]
FROM [Agent].[AgentFinding] f WITH(NOLOCK)
INNER JOIN [Agent].[AgentDefinition] d WITH(NOLOCK) ON d.[GAgentID]=f.[GAgentID]
INNER JOIN [Agent].[AgentInstance] i WITH(NOLOCK) ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
WHERE f.[FindingStatus]=1
  AND i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear
  AND (@CategoryCode='' OR d.[CategoryCode]=@CategoryCode)
ORDER BY f.[Severity] DESC,f.[LastSeenDate] DESC;", cn))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = request.DatabaseName;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = request.FinancialYear;
                // The category is chosen in order: "ALL" in any letter case becomes an empty
                // string, which the SQL `@CategoryCode=''` test treats as no filter. A blank
                // argument falls back to the definition's CategoryCode. Any other value is used as
                // given. For example, ProviderArgument "all" gives '' and a null argument gives
                // the definition's category.
                var category = requirement.Definition.ProviderArgument;
                if (string.Equals(category, "ALL", StringComparison.OrdinalIgnoreCase)) category = string.Empty;
                else if (string.IsNullOrWhiteSpace(category)) category = requirement.Definition.CategoryCode;
                // A null category here also becomes '', so it disables the category filter rather
                // than matching nothing.
                cmd.Parameters.Add("@CategoryCode", SqlDbType.VarChar, 50).Value = category ?? string.Empty;

                cn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // EvidenceCode joins AgentCode and FindingType with ':'. Severity is read
                        // as a byte and becomes NumericValue. The text is the title, plus " | "
                        // and the description when the description is not NULL. AsOfUtc takes
                        // LastSeenDate exactly as stored.
                        result.Add(new InteractiveEvidenceItem
                        {
                            EvidenceCode = reader.GetString(0) + ":" + reader.GetString(2),
                            MetricCode = requirement.MetricCode,
                            NumericValue = Convert.ToDecimal(reader.GetByte(3)),
                            Unit = "Severity",
                            TextValue = reader.GetString(4) + (reader.IsDBNull(5) ? string.Empty : " | " + reader.GetString(5)),
                            AsOfUtc = reader.GetDateTime(6),
                            Source = "AgentFinding:" + reader.GetString(0),
                            EntityCode = reader.GetString(2),
                            EntityName = reader.GetString(4)
                        });
                    }
                }
            }
            // The placeholder's EvidenceCode ends in ":EMPTY" and its NumericValue is 0. Its text
            // is a fixed Persian message saying there is no active finding for the selected
            // company and year.
            if (result.Count == 0)
            {
                result.Add(new InteractiveEvidenceItem
                {
                    EvidenceCode = requirement.MetricCode + ":EMPTY",
                    MetricCode = requirement.MetricCode,
                    NumericValue = 0m,
                    Unit = "Finding",
                    TextValue = "Finding فعالی در این حوزه برای شرکت/سال انتخابی وجود ندارد.",
                    AsOfUtc = DateTime.UtcNow,
                    Source = "AgentFinding"
                });
            }
            return result;
        }
    }
}
