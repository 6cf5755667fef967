/*
 * Provides data access for the interactive question feature in the Agent schema. The read methods
 * load the catalog: intent aliases, intent definitions, each intent's metric requirements and the
 * acceptance questions. The write methods record one question's life cycle. StartQuery creates the
 * log row and returns its id, then AddEvidence and AddGap attach rows to that id, and
 * CompleteQuery closes it. Each method opens its own connection and runs a single statement with
 * no shared transaction, so rows written before a later failure stay in place. Reads use NOLOCK
 * hints.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class InteractiveCatalogRepository : IInteractiveCatalogRepository
    {
        private readonly ISqlConnectionFactory _factory;
        public InteractiveCatalogRepository(ISqlConnectionFactory factory)
        {
            this._factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// Returns only enabled aliases whose intent is also enabled. The list is ordered by
        /// Priority descending, then AliasText, so a caller taking the first match gets the
        /// highest-priority alias. It is empty when nothing matches.
        /// </summary>
        public IReadOnlyList<InteractiveIntentAlias> GetAliases(string locale)
        {
            var result = new List<InteractiveIntentAlias>();
            const string sql = @"
SELECT a.[GIntentAliasID],a.[IntentCode],a.[Locale],a.[AliasText],a.[Priority],a.[SourceCode]
FROM [Agent].[InteractiveIntentAlias] a WITH(NOLOCK)
INNER JOIN [Agent].[InteractiveIntent] i WITH(NOLOCK) ON i.[IntentCode]=a.[IntentCode]
WHERE a.[IsEnabled]=1 AND i.[IsEnabled]=1 AND a.[Locale]=@Locale
ORDER BY a.[Priority] DESC,a.[AliasText];";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                // A null or blank locale falls back to "fa-IR". The same default is used when
                // StartQuery logs a request.
                cmd.Parameters.Add("@Locale", SqlDbType.VarChar, 10).Value = String.IsNullOrWhiteSpace(locale) ? "fa-IR" : locale;
                c.Open();
                // Priority is read with GetInt16, so the column is expected to be smallint. Only
                // SourceCode is checked for NULL; the other columns are read as non-null.
                using (SqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) result.Add(new InteractiveIntentAlias { AliasId = r.GetGuid(0), IntentCode = r.GetString(1), Locale = r.GetString(2), AliasText = r.GetString(3), Priority = r.GetInt16(4), SourceCode = r.IsDBNull(5) ? null : r.GetString(5) });
            }
            return result;
        }

        /// <summary>
        /// Returns null when the code is not found. Unlike GetAliases, this method does not filter
        /// disabled intents: they come back with IsEnabled false, and the caller must check that
        /// flag.
        /// </summary>
        public InteractiveIntentDefinition GetIntent(string intentCode)
        {
            const string sql = @"
SELECT TOP(1) [IntentCode],[IntentName],[CategoryCode],[QuestionClass],[EngineKey],[IsEnabled]
FROM [Agent].[InteractiveIntent] WITH(NOLOCK)
WHERE [IntentCode]=@IntentCode;";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@IntentCode", SqlDbType.VarChar, 150).Value = intentCode;
                c.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                {
                    if (!r.Read()) return null;
                    // QuestionClass is read as a tinyint byte and cast straight to the enum, so
                    // stored values must match the enum's numbering.
                    return new InteractiveIntentDefinition { IntentCode = r.GetString(0), IntentName = r.GetString(1), CategoryCode = r.IsDBNull(2) ? null : r.GetString(2), QuestionClass = (InteractiveQuestionClass)r.GetByte(3), EngineKey = r.IsDBNull(4) ? null : r.GetString(4), IsEnabled = r.GetBoolean(5) };
                }
            }
        }

        /// <summary>
        /// Each row becomes a MetricRequirement with its MetricDefinition attached from the joined
        /// table. Rows are ordered by Ordinal, then MetricCode. Disabled metrics are still returned
        /// with IsEnabled false, and an intent with no metrics gives an empty list.
        /// </summary>
        public IReadOnlyList<MetricRequirement> GetIntentMetrics(string intentCode)
        {
            var result = new List<MetricRequirement>();
            const string sql = @"
SELECT im.[IntentCode],im.[MetricCode],im.[Ordinal],im.[IsRequired],im.[RoleCode],
       m.[MetricName],m.[CategoryCode],m.[Unit],m.[ProviderKey],m.[ProviderArgument],m.[IsEnabled]
FROM [Agent].[InteractiveIntentMetric] im WITH(NOLOCK)
INNER JOIN [Agent].[MetricDefinition] m WITH(NOLOCK) ON m.[MetricCode]=im.[MetricCode]
WHERE im.[IntentCode]=@IntentCode
ORDER BY im.[Ordinal],im.[MetricCode];";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@IntentCode", SqlDbType.VarChar, 150).Value = intentCode;
                c.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) result.Add(new MetricRequirement { IntentCode = r.GetString(0), MetricCode = r.GetString(1), Ordinal = r.GetInt32(2), IsRequired = r.GetBoolean(3), RoleCode = r.IsDBNull(4) ? null : r.GetString(4),
                        Definition = new MetricDefinition { MetricCode = r.GetString(1), MetricName = r.GetString(5), CategoryCode = r.IsDBNull(6) ? null : r.GetString(6), Unit = r.IsDBNull(7) ? null : r.GetString(7), ProviderKey = r.GetString(8), ProviderArgument = r.IsDBNull(9) ? null : r.GetString(9), IsEnabled = r.GetBoolean(10) } });
            }
            return result;
        }

        /// <summary>
        /// Returns only enabled acceptance questions, in QuestionNo order. Each one is tied to an
        /// IntentCode.
        /// </summary>
        public IReadOnlyList<InteractiveAcceptanceQuestion> GetAcceptanceQuestions()
        {
            var result = new List<InteractiveAcceptanceQuestion>();
            const string sql = @"
SELECT [QuestionNo],[SectionName],[LevelCode],[QuestionText],[IntentCode]
FROM [Agent].[InteractiveAcceptanceQuestion] WITH(NOLOCK)
WHERE [IsEnabled]=1
ORDER BY [QuestionNo];";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                c.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                    while (r.Read()) result.Add(new InteractiveAcceptanceQuestion { QuestionNo = r.GetInt32(0), SectionName = r.GetString(1), LevelCode = r.GetString(2), QuestionText = r.GetString(3), IntentCode = r.GetString(4) });
            }
            return result;
        }

        /// <summary>
        /// Inserts the log row with QueryStatus 0 and a UTC start time taken on the server, then
        /// returns the client-generated id. That id is the key every later AddEvidence, AddGap and
        /// CompleteQuery call needs.
        /// </summary>
        public Guid StartQuery(InteractiveQuestionRequest request, InteractiveRoute route)
        {
            Guid id = Guid.NewGuid();
            const string sql = @"
INSERT INTO [Agent].[InteractiveQueryLog]
([GInteractiveQueryID],[GuCode],[GCompanyID],[CompanyID],[FinancialYear],[DatabaseName],[QuestionText],[Locale],
 [IntentCode],[RouteConfidence],[QueryStatus],[StartDate])
VALUES
(@ID,@GuCode,@GCompanyID,@CompanyID,@FinancialYear,@DatabaseName,@QuestionText,@Locale,
 @IntentCode,@RouteConfidence,0,SYSUTCDATETIME());";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@ID", SqlDbType.UniqueIdentifier).Value = id;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = request.GuCode;
                // The cast to object lets a null nullable value fall through to DBNull.Value, so
                // the column gets NULL rather than a default value.
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)request.GCompanyId ?? DBNull.Value;
                cmd.Parameters.Add("@CompanyID", SqlDbType.Int).Value = (object)request.CompanyId ?? DBNull.Value;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = request.FinancialYear;
                cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = request.DatabaseName ?? String.Empty;
                cmd.Parameters.Add("@QuestionText", SqlDbType.NVarChar, -1).Value = request.QuestionText ?? String.Empty;
                cmd.Parameters.Add("@Locale", SqlDbType.VarChar, 10).Value = String.IsNullOrWhiteSpace(request.Locale) ? "fa-IR" : request.Locale;
                // A null route writes NULL for IntentCode, and the confidence below is written as
                // 0.
                cmd.Parameters.Add("@IntentCode", SqlDbType.VarChar, 150).Value = route == null ? DBNull.Value : (object)route.IntentCode;
                // decimal(9,6) keeps six fractional digits and at most three integer digits, so a
                // confidence of 0.875 is stored as 0.875000.
                System.Data.SqlClient.SqlParameter pConfidence = cmd.Parameters.Add("@RouteConfidence", SqlDbType.Decimal);
                pConfidence.Precision = 9; pConfidence.Scale = 6;
                pConfidence.Value = route == null ? 0m : route.Confidence;
                c.Open(); cmd.ExecuteNonQuery();
            }
            return id;
        }

        /// <summary>
        /// Sets the final status, the UTC end time, the duration and the answer or error text. The
        /// affected-row count is not checked, so an unknown queryId updates nothing and raises no
        /// error.
        /// </summary>
        public void CompleteQuery(Guid queryId, InteractiveQueryStatus status, string answerText, string error, long durationMs)
        {
            const string sql = @"
UPDATE [Agent].[InteractiveQueryLog]
SET [QueryStatus]=@Status,[EndDate]=SYSUTCDATETIME(),[DurationMs]=@DurationMs,[AnswerText]=@AnswerText,[ErrorMessage]=@Error
WHERE [GInteractiveQueryID]=@ID;";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@ID", SqlDbType.UniqueIdentifier).Value = queryId;
                // The status enum is cast to byte for a tinyint column, so its values must fit in
                // 0–255.
                cmd.Parameters.Add("@Status", SqlDbType.TinyInt).Value = (byte)status;
                cmd.Parameters.Add("@DurationMs", SqlDbType.BigInt).Value = durationMs;
                cmd.Parameters.Add("@AnswerText", SqlDbType.NVarChar, -1).Value = (object)answerText ?? DBNull.Value;
                cmd.Parameters.Add("@Error", SqlDbType.NVarChar, -1).Value = (object)error ?? DBNull.Value;
                c.Open(); cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The evidence row's own id comes from NEWID() on the server and is not returned to the
        /// caller.
        /// </summary>
        public void AddEvidence(Guid queryId, InteractiveEvidenceItem evidence)
        {
            const string sql = @"
INSERT INTO [Agent].[InteractiveEvidenceLog]
([GInteractiveEvidenceID],[GInteractiveQueryID],[EvidenceCode],[MetricCode],[NumericValue],[TextValue],[Unit],[Source],[EntityCode],[EntityName],[AsOfDate])
VALUES
(NEWID(),@QueryID,@EvidenceCode,@MetricCode,@NumericValue,@TextValue,@Unit,@Source,@EntityCode,@EntityName,@AsOfDate);";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@QueryID", SqlDbType.UniqueIdentifier).Value = queryId;
                // EvidenceCode and MetricCode are stored as empty strings when null. The remaining
                // optional fields below are stored as NULL instead.
                cmd.Parameters.Add("@EvidenceCode", SqlDbType.VarChar, 150).Value = evidence.EvidenceCode ?? String.Empty;
                cmd.Parameters.Add("@MetricCode", SqlDbType.VarChar, 150).Value = evidence.MetricCode ?? String.Empty;
                System.Data.SqlClient.SqlParameter pNumeric = cmd.Parameters.Add("@NumericValue", SqlDbType.Decimal);
                // decimal(38,8) keeps eight fractional digits for the numeric value.
                pNumeric.Precision = 38; pNumeric.Scale = 8;
                pNumeric.Value = (object)evidence.NumericValue ?? DBNull.Value;
                cmd.Parameters.Add("@TextValue", SqlDbType.NVarChar, -1).Value = (object)evidence.TextValue ?? DBNull.Value;
                cmd.Parameters.Add("@Unit", SqlDbType.NVarChar, 50).Value = (object)evidence.Unit ?? DBNull.Value;
                cmd.Parameters.Add("@Source", SqlDbType.NVarChar, 250).Value = (object)evidence.Source ?? DBNull.Value;
                cmd.Parameters.Add("@EntityCode", SqlDbType.NVarChar, 200).Value = (object)evidence.EntityCode ?? DBNull.Value;
                cmd.Parameters.Add("@EntityName", SqlDbType.NVarChar, 300).Value = (object)evidence.EntityName ?? DBNull.Value;
                // An unset AsOfUtc, meaning default(DateTime), is replaced with the current UTC
                // time.
                cmd.Parameters.Add("@AsOfDate", SqlDbType.DateTime2).Value = evidence.AsOfUtc == default(DateTime) ? DateTime.UtcNow : evidence.AsOfUtc;
                c.Open(); cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Records a capability the system could not supply, with GapStatus 1 and a server UTC
        /// creation time. It returns a CoverageGapItem built from the arguments.
        /// </summary>
        public CoverageGapItem AddGap(Guid queryId, InteractiveQuestionRequest request, string intentCode, string metricCode, string missingCapability)
        {
            Guid id = Guid.NewGuid();
            const string sql = @"
INSERT INTO [Agent].[CoverageGap]
([GCoverageGapID],[GInteractiveQueryID],[GuCode],[GCompanyID],[FinancialYear],[DatabaseName],[QuestionText],[IntentCode],[MetricCode],[MissingCapability],[CreatedDate],[GapStatus])
VALUES
(@ID,@QueryID,@GuCode,@GCompanyID,@FinancialYear,@DatabaseName,@QuestionText,@IntentCode,@MetricCode,@MissingCapability,SYSUTCDATETIME(),1);";
            using (SqlConnection c = this._factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@ID", SqlDbType.UniqueIdentifier).Value = id;
                cmd.Parameters.Add("@QueryID", SqlDbType.UniqueIdentifier).Value = queryId;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = request.GuCode;
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)request.GCompanyId ?? DBNull.Value;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = request.FinancialYear;
                cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = request.DatabaseName ?? String.Empty;
                cmd.Parameters.Add("@QuestionText", SqlDbType.NVarChar, -1).Value = request.QuestionText ?? String.Empty;
                cmd.Parameters.Add("@IntentCode", SqlDbType.VarChar, 150).Value = (object)intentCode ?? DBNull.Value;
                cmd.Parameters.Add("@MetricCode", SqlDbType.VarChar, 150).Value = (object)metricCode ?? DBNull.Value;
                // When missingCapability is null, the database row gets "UnknownCapability".
                cmd.Parameters.Add("@MissingCapability", SqlDbType.NVarChar, 500).Value = missingCapability ?? "UnknownCapability";
                c.Open(); cmd.ExecuteNonQuery();
            }
            // The returned item carries the raw missingCapability argument, which can be null even
            // though the stored row has the fallback text.
            return new CoverageGapItem { GapId=id, QuestionText=request.QuestionText, IntentCode=intentCode, MetricCode=metricCode, MissingCapability=missingCapability };
        }

    }
}
