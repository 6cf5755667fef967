/*
 * Reads and changes which agents a user, keyed by GuCode, gets notifications from, with the
 * RecipientRule table holding those assignments. The read queries pick one effective allowed rule
 * per agent and join it to the agent definition and category. That rule is chosen by ranking
 * general rules (no company and no financial year) first, then higher Priority, then the newest
 * CreatedDate. All three read queries return the same fourteen columns in the order ReadItem reads
 * them. AssignAgents runs one AssignAgentCore call per code inside a transaction, and
 * UpdateAssignment clamps its inputs and runs one batch. Both writes also adjust the user's
 * NotificationDelivery rows for the agent's active findings, so new settings apply without waiting
 * for a new execution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Data.Admin
{
    public sealed class AgentUserAssignmentRepository : IAgentUserAssignmentRepository
    {
        private readonly ISqlConnectionFactory _connectionFactory;

        public AgentUserAssignmentRepository(ISqlConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException("connectionFactory");
        }

        /// <summary>
        /// PARTITION BY AgentCode numbers each agent's rules separately, so rn=1 keeps one winning
        /// rule per agent. IsEnabled, Priority, MinimumSeverity and Notes come from that rule, and
        /// a NULL MinimumSeverity is read as 1. An agent whose definition or category row is
        /// missing drops out through the inner joins. The null search text leaves Query without
        /// search parameters, and this SQL does not use any.
        /// </summary>
        public IReadOnlyList<AgentUserAssignmentItem> GetAssignedAgents(Guid guCode)
        {
            return Query(@"
;WITH R AS
(
    SELECT r.*,
           ROW_NUMBER() OVER
           (
               PARTITION BY r.[AgentCode]
               ORDER BY CASE WHEN r.[GCompanyID] IS NULL AND r.[FinancialYear] IS NULL THEN 0 ELSE 1 END,
                        r.[Priority] DESC,
                        r.[CreatedDate] DESC
           ) AS rn
    FROM [Agent].[RecipientRule] r WITH(NOLOCK)
    WHERE r.[GuCode]=@GuCode
      AND r.[AgentCode] IS NOT NULL
      AND r.[IsAllowed]=1
)
SELECT d.[GAgentID], d.[AgentCode], d.[AgentName], d.[AgentDescription],
       d.[CategoryCode], c.[CategoryName], d.[AgentLevel],
       d.[IsAIRequired], d.[CanExecuteAction], d.[NeedApproval],
       R.[IsEnabled], R.[Priority], ISNULL(R.[MinimumSeverity],1), R.[Notes]
FROM R
INNER JOIN [Agent].[AgentDefinition] d WITH(NOLOCK)
    ON d.[AgentCode]=R.[AgentCode]
INNER JOIN [Agent].[AgentCategory] c WITH(NOLOCK)
    ON c.[CategoryCode]=d.[CategoryCode]
WHERE R.rn=1
ORDER BY c.[CategoryName], d.[AgentName], d.[AgentCode];", guCode, null);
        }

        public IReadOnlyList<AgentUserAssignmentItem> GetAvailableAgents(Guid guCode, string searchText)
        {
            return Query(@"
SELECT d.[GAgentID], d.[AgentCode], d.[AgentName], d.[AgentDescription],
       d.[CategoryCode], c.[CategoryName], d.[AgentLevel],
       d.[IsAIRequired], d.[CanExecuteAction], d.[NeedApproval],
       CAST(1 AS bit) AS [IsEnabled], CAST(100 AS smallint) AS [Priority],
       CAST(1 AS tinyint) AS [MinimumSeverity], CAST(NULL AS nvarchar(500)) AS [Notes]
FROM [Agent].[AgentDefinition] d WITH(NOLOCK)
INNER JOIN [Agent].[AgentCategory] c WITH(NOLOCK)
    ON c.[CategoryCode]=d.[CategoryCode]
WHERE d.[IsActive]=1
  AND NOT EXISTS
  (
      SELECT 1
      FROM [Agent].[RecipientRule] r WITH(NOLOCK)
      WHERE r.[GuCode]=@GuCode
        AND r.[AgentCode]=d.[AgentCode]
        AND r.[IsAllowed]=1
  )
  AND
  (
      @Search=N''
      OR d.[AgentCode] LIKE @SearchLike
      OR d.[AgentName] LIKE @SearchLike
      OR ISNULL(d.[AgentDescription],N'') LIKE @SearchLike
      OR c.[CategoryName] LIKE @SearchLike
  )
ORDER BY c.[CategoryName], d.[AgentName], d.[AgentCode];", guCode, searchText);
        }

        /// <summary>
        /// Returns null for empty inputs, when the user has no allowed rule for the code, or when
        /// the definition or category row is missing. No PARTITION BY is needed because the WHERE
        /// clause already limits rows to one agent code. It uses the same ordering as
        /// GetAssignedAgents, so both methods report the same winning rule.
        /// </summary>
        public AgentUserAssignmentItem GetAssignment(Guid guCode, string agentCode)
        {
            if (guCode == Guid.Empty || string.IsNullOrWhiteSpace(agentCode)) return null;
            using (var cn = _connectionFactory.Create())
            using (var cmd = new SqlCommand(@"
;WITH R AS
(
    SELECT r.*,
           ROW_NUMBER() OVER
           (
               ORDER BY CASE WHEN r.[GCompanyID] IS NULL AND r.[FinancialYear] IS NULL THEN 0 ELSE 1 END,
                        r.[Priority] DESC,
                        r.[CreatedDate] DESC
           ) AS rn
    FROM [Agent].[RecipientRule] r WITH(NOLOCK)
    WHERE r.[GuCode]=@GuCode
      AND r.[AgentCode]=@AgentCode
      AND r.[IsAllowed]=1
)
SELECT d.[GAgentID], d.[AgentCode], d.[AgentName], d.[AgentDescription],
       d.[CategoryCode], c.[CategoryName], d.[AgentLevel],
       d.[IsAIRequired], d.[CanExecuteAction], d.[NeedApproval],
       R.[IsEnabled], R.[Priority], ISNULL(R.[MinimumSeverity],1), R.[Notes]
FROM R
INNER JOIN [Agent].[AgentDefinition] d WITH(NOLOCK) ON d.[AgentCode]=R.[AgentCode]
INNER JOIN [Agent].[AgentCategory] c WITH(NOLOCK) ON c.[CategoryCode]=d.[CategoryCode]
WHERE R.rn=1;", cn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                // Trimmed, so spaces around the input code do not stop a match with the stored
                // code.
                cmd.Parameters.Add("@AgentCode", SqlDbType.VarChar, 100).Value = agentCode.Trim();
                cn.Open();
                using (var rd = cmd.ExecuteReader())
                    return rd.Read() ? ReadItem(rd) : null;
            }
        }

        /// <summary>
        /// An empty guCode still throws in AssignAgents, while a null or blank code is filtered out
        /// there and the call does nothing.
        /// </summary>
        public void AssignAgent(Guid guCode, string agentCode)
        {
            AssignAgents(guCode, new[] { agentCode });
        }

        public void AssignAgents(Guid guCode, IEnumerable<string> agentCodes)
        {
            if (guCode == Guid.Empty) throw new ArgumentException("User GuCode is required.", "guCode");
            // Blank codes are dropped and the rest are trimmed and deduplicated without regard to
            // case. For example, [" ab ", "AB", null] gives ["ab"], so each agent is processed
            // once per call.
            var codes = (agentCodes ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            // Returns before opening a connection when nothing is left to assign.
            if (codes.Count == 0) return;
            using (var cn = _connectionFactory.Create())
            {
                cn.Open();
                // All codes share one transaction. If any AssignAgentCore call throws, for example
                // for an unknown or inactive code, Commit is not reached. Disposing the
                // transaction then rolls back every assignment made earlier in the loop.
                using (var tx = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    foreach (var code in codes) AssignAgentCore(cn, tx, guCode, code);
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// The UPDATE changes every allowed rule for the user and agent, whatever its scope, but
        /// the old enabled flag and old minimum come from the top-ranked rule only. When no allowed
        /// rule exists, the batch raises a severity-16 error, which ExecuteNonQuery surfaces as a
        /// SqlException.
        /// </summary>
        public void UpdateAssignment(Guid guCode, string agentCode, bool isEnabled, short priority, byte minimumSeverity, string notes)
        {
            if (guCode == Guid.Empty) throw new ArgumentException("User GuCode is required.", "guCode");
            if (string.IsNullOrWhiteSpace(agentCode)) throw new ArgumentException("Agent code is required.", "agentCode");
            // Out-of-range priorities are clamped rather than rejected: 0 becomes 1 and 250
            // becomes 100.
            if (priority < 1) priority = 1; if (priority > 100) priority = 100;
            // Severity is clamped to 1..3 the same way: 0 becomes 1 and 9 becomes 3.
            if (minimumSeverity < 1) minimumSeverity = 1;
            if (minimumSeverity > 3) minimumSeverity = 3;

            // The batch first cancels pending or failed deliveries (status 1 or 3, set to 4) when
            // the assignment is disabled or the finding's severity is below the new minimum. If
            // the assignment ends up enabled and was disabled before or had a higher minimum, it
            // returns status 3 or 4 deliveries to 1 and inserts missing ones. This covers only
            // active findings that were not eligible before. For example, old minimum 3 and new
            // minimum 2 picks severity-2 findings alone. Both delivery steps are skipped if the
            // NotificationDelivery table does not exist.
            using (var cn = _connectionFactory.Create())
            using (var cmd = new SqlCommand(@"
SET NOCOUNT ON;
DECLARE @OldEnabled bit=0, @OldMinimum tinyint=1;

SELECT TOP(1)
       @OldEnabled=[IsEnabled],
       @OldMinimum=ISNULL([MinimumSeverity],1)
FROM [Agent].[RecipientRule] WITH(UPDLOCK,HOLDLOCK)
WHERE [GuCode]=@GuCode
  AND [AgentCode]=@AgentCode
  AND [IsAllowed]=1
ORDER BY CASE WHEN [GCompanyID] IS NULL AND [FinancialYear] IS NULL THEN 0 ELSE 1 END,
         [Priority] DESC,[CreatedDate] DESC;

IF @@ROWCOUNT=0
    RAISERROR(N'تخصیص ایجنت برای این کاربر پیدا نشد.',16,1);
ELSE
BEGIN
    UPDATE [Agent].[RecipientRule]
       SET [IsEnabled]=@IsEnabled,
           [Priority]=@Priority,
           [MinimumSeverity]=@MinimumSeverity,
           [Notes]=@Notes,
           [ModifiedDate]=SYSUTCDATETIME()
     WHERE [GuCode]=@GuCode
       AND [AgentCode]=@AgentCode
       AND [IsAllowed]=1;

    IF OBJECT_ID(N'[Agent].[NotificationDelivery]',N'U') IS NOT NULL
    BEGIN
        -- When delivery is disabled, or minimum severity is raised, cancel only
        -- pending/failed deliveries. Delivered Torrevan cartable messages are never deleted.
        UPDATE d
           SET d.[DeliveryStatus]=4,
               d.[LastError]=N'Cancelled by user-agent delivery settings'
        FROM [Agent].[NotificationDelivery] d
        INNER JOIN [Agent].[Notification] n ON n.[GNotificationID]=d.[GNotificationID]
        INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
        INNER JOIN [Agent].[AgentDefinition] ad ON ad.[GAgentID]=f.[GAgentID]
        WHERE d.[GuCode]=@GuCode
          AND ad.[AgentCode]=@AgentCode
          AND d.[DeliveryStatus] IN(1,3)
          AND (@IsEnabled=0 OR f.[Severity] < @MinimumSeverity);

        -- Re-enabling the assignment, or lowering the minimum severity, must make
        -- currently active findings eligible without waiting for a new execution.
        IF @IsEnabled=1 AND (@OldEnabled=0 OR @MinimumSeverity < @OldMinimum)
        BEGIN
            UPDATE d
               SET d.[DeliveryStatus]=1,
                   d.[GCompanyID]=i.[GCompanyID],
                   d.[FinancialYear]=i.[FinancialYear],
                   d.[DatabaseName]=i.[DatabaseName],
                   d.[LastError]=NULL,
                   d.[DeliveredDate]=NULL
            FROM [Agent].[NotificationDelivery] d
            INNER JOIN [Agent].[Notification] n ON n.[GNotificationID]=d.[GNotificationID]
            INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
            INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
            INNER JOIN [Agent].[AgentDefinition] ad ON ad.[GAgentID]=f.[GAgentID]
            WHERE d.[GuCode]=@GuCode
              AND ad.[AgentCode]=@AgentCode
              AND f.[FindingStatus]=1
              AND f.[Severity]>=@MinimumSeverity
              AND (@OldEnabled=0 OR f.[Severity] < @OldMinimum)
              AND d.[DeliveryStatus] IN(3,4);

            INSERT INTO [Agent].[NotificationDelivery]
            ([GNotificationDeliveryID],[GNotificationID],[GuCode],[GCompanyID],[FinancialYear],[DatabaseName],
             [DeliveryStatus],[AttemptCount],[CreatedDate])
            SELECT NEWID(),n.[GNotificationID],@GuCode,i.[GCompanyID],i.[FinancialYear],i.[DatabaseName],1,0,SYSUTCDATETIME()
            FROM [Agent].[Notification] n
            INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
            INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
            INNER JOIN [Agent].[AgentDefinition] ad ON ad.[GAgentID]=f.[GAgentID]
            WHERE ad.[AgentCode]=@AgentCode
              AND f.[FindingStatus]=1
              AND f.[Severity]>=@MinimumSeverity
              AND (@OldEnabled=0 OR f.[Severity] < @OldMinimum)
              AND NOT EXISTS
              (
                  SELECT 1 FROM [Agent].[NotificationDelivery] d
                  WHERE d.[GNotificationID]=n.[GNotificationID]
                    AND d.[GuCode]=@GuCode
              );
        END
    END
END;", cn))
            {
                cmd.CommandTimeout = 30;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cmd.Parameters.Add("@AgentCode", SqlDbType.VarChar, 100).Value = agentCode.Trim();
                cmd.Parameters.Add("@IsEnabled", SqlDbType.Bit).Value = isEnabled;
                cmd.Parameters.Add("@Priority", SqlDbType.SmallInt).Value = priority;
                cmd.Parameters.Add("@MinimumSeverity", SqlDbType.TinyInt).Value = minimumSeverity;
                // Blank notes are stored as NULL; other notes are trimmed.
                cmd.Parameters.Add("@Notes", SqlDbType.NVarChar, 500).Value = string.IsNullOrWhiteSpace(notes) ? (object)DBNull.Value : notes.Trim();
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns quietly on empty inputs. It deletes every rule for the user and agent, allowed
        /// or not and of any scope, and this method leaves existing delivery rows as they are.
        /// </summary>
        public void RemoveAgent(Guid guCode, string agentCode)
        {
            if (guCode == Guid.Empty) return;
            if (string.IsNullOrWhiteSpace(agentCode)) return;
            Execute(@"
DELETE FROM [Agent].[RecipientRule]
WHERE [GuCode]=@GuCode
  AND [AgentCode]=@AgentCode;", guCode, agentCode.Trim());
        }

        /// <summary>
        /// Runs inside the caller's transaction. Re-assigning only sets IsEnabled=1 and keeps the
        /// existing priority, severity and notes. It then requeues this user's failed or cancelled
        /// deliveries (status 1) and creates missing ones for every active finding (FindingStatus=1) of the agent,
        /// with no severity filter.
        /// </summary>
        private static void AssignAgentCore(SqlConnection cn, SqlTransaction tx, Guid guCode, string agentCode)
        {
            // The RecipientRule existence check uses UPDLOCK,HOLDLOCK, so the matched rows and
            // their key range stay locked until the caller's transaction ends. A new rule is
            // general (no company, year or category), enabled, with priority 100 and minimum
            // severity 1. An unknown or inactive code raises a severity-16 error that stops the
            // caller's loop.
            using (var cmd = new SqlCommand(@"
SET NOCOUNT ON;
IF NOT EXISTS
(
    SELECT 1 FROM [Agent].[AgentDefinition] WITH(NOLOCK)
    WHERE [AgentCode]=@AgentCode AND [IsActive]=1
)
    RAISERROR(N'Agent definition was not found or is inactive.',16,1);
ELSE
BEGIN
    IF EXISTS
    (
        SELECT 1 FROM [Agent].[RecipientRule] WITH(UPDLOCK,HOLDLOCK)
        WHERE [GuCode]=@GuCode AND [AgentCode]=@AgentCode AND [IsAllowed]=1
    )
    BEGIN
        UPDATE [Agent].[RecipientRule]
           SET [IsEnabled]=1,
               [ModifiedDate]=SYSUTCDATETIME()
         WHERE [GuCode]=@GuCode
           AND [AgentCode]=@AgentCode
           AND [IsAllowed]=1;
    END
    ELSE
    BEGIN
        INSERT INTO [Agent].[RecipientRule]
        ([GRecipientRuleID],[GCompanyID],[FinancialYear],[AgentCode],[CategoryCode],[GuCode],
         [IsAllowed],[Priority],[IsEnabled],[MinimumSeverity],[Notes],[CreatedDate])
        VALUES
        (NEWID(),NULL,NULL,@AgentCode,NULL,@GuCode,1,100,1,1,N'User Agent Assignment',SYSUTCDATETIME());
    END

    IF OBJECT_ID(N'[Agent].[NotificationDelivery]',N'U') IS NOT NULL
    BEGIN
        UPDATE d
           SET d.[DeliveryStatus]=1,
               d.[GCompanyID]=i.[GCompanyID],
               d.[FinancialYear]=i.[FinancialYear],
               d.[DatabaseName]=i.[DatabaseName],
               d.[LastError]=NULL,
               d.[DeliveredDate]=NULL
        FROM [Agent].[NotificationDelivery] d
        INNER JOIN [Agent].[Notification] n ON n.[GNotificationID]=d.[GNotificationID]
        INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
        INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
        INNER JOIN [Agent].[AgentDefinition] ad ON ad.[GAgentID]=f.[GAgentID]
        WHERE d.[GuCode]=@GuCode
          AND ad.[AgentCode]=@AgentCode
          AND f.[FindingStatus]=1
          AND d.[DeliveryStatus] IN(3,4);

        INSERT INTO [Agent].[NotificationDelivery]
        ([GNotificationDeliveryID],[GNotificationID],[GuCode],[GCompanyID],[FinancialYear],[DatabaseName],
         [DeliveryStatus],[AttemptCount],[CreatedDate])
        SELECT NEWID(),n.[GNotificationID],@GuCode,i.[GCompanyID],i.[FinancialYear],i.[DatabaseName],1,0,SYSUTCDATETIME()
        FROM [Agent].[Notification] n
        INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
        INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
        INNER JOIN [Agent].[AgentDefinition] ad ON ad.[GAgentID]=f.[GAgentID]
        WHERE ad.[AgentCode]=@AgentCode
          AND f.[FindingStatus]=1
          AND NOT EXISTS
          (
              SELECT 1 FROM [Agent].[NotificationDelivery] d
              WHERE d.[GNotificationID]=n.[GNotificationID]
                AND d.[GuCode]=@GuCode
          );
    END
END;", cn, tx))
            {
                cmd.CommandTimeout = 30;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                // No Trim here, because AssignAgents already passes trimmed codes.
                cmd.Parameters.Add("@AgentCode", SqlDbType.VarChar, 100).Value = agentCode;
                cmd.ExecuteNonQuery();
            }
        }

        private IReadOnlyList<AgentUserAssignmentItem> Query(string sql, Guid guCode, string searchText)
        {
            var result = new List<AgentUserAssignmentItem>();
            using (var cn = _connectionFactory.Create())
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                // This is an ordinal text check, and "@SearchLike" also contains "@Search". A
                // query that uses either name therefore receives both parameters.
                if (sql.IndexOf("@Search", StringComparison.Ordinal) >= 0)
                {
                    var text = (searchText ?? string.Empty).Trim();
                    cmd.Parameters.Add("@Search", SqlDbType.NVarChar, 200).Value = text;
                    // Wraps the trimmed text in % for a contains match; the size of 220 leaves
                    // room for the two added characters beyond @Search's 200.
                    cmd.Parameters.Add("@SearchLike", SqlDbType.NVarChar, 220).Value = "%" + text + "%";
                }
                cn.Open();
                using (var rd = cmd.ExecuteReader()) while (rd.Read()) result.Add(ReadItem(rd));
            }
            return result;
        }

        /// <summary>
        /// Reads by position, so the column order of every SELECT above must match these ordinals.
        /// Nullable text columns map to null. AgentLevel, Priority and MinimumSeverity go through
        /// Convert, so tinyint, smallint or int values all read correctly, such as the CAST(100 AS
        /// smallint) constant.
        /// </summary>
        private static AgentUserAssignmentItem ReadItem(IDataRecord rd)
        {
            return new AgentUserAssignmentItem
            {
                AgentId = rd.GetGuid(0),
                AgentCode = rd.GetString(1),
                AgentName = rd.GetString(2),
                AgentDescription = rd.IsDBNull(3) ? null : rd.GetString(3),
                CategoryCode = rd.GetString(4),
                CategoryName = rd.GetString(5),
                AgentLevel = Convert.ToByte(rd.GetValue(6)),
                IsAIRequired = ReadBoolean(rd, 7),
                CanExecuteAction = ReadBoolean(rd, 8),
                NeedApproval = ReadBoolean(rd, 9),
                IsEnabled = ReadBoolean(rd, 10),
                Priority = Convert.ToInt16(rd.GetValue(11)),
                MinimumSeverity = Convert.ToByte(rd.GetValue(12)),
                Notes = rd.IsDBNull(13) ? null : rd.GetString(13)
            };
        }

        private void Execute(string sql, Guid guCode, string agentCode)
        {
            using (var cn = _connectionFactory.Create())
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cmd.Parameters.Add("@AgentCode", SqlDbType.VarChar, 100).Value = agentCode;
                cn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// NULL reads as false; any other value is converted, so bit columns and nonzero numeric
        /// flags both work.
        /// </summary>
        private static bool ReadBoolean(IDataRecord rd, int ordinal)
        {
            return !rd.IsDBNull(ordinal) && Convert.ToBoolean(rd.GetValue(ordinal));
        }
    }
}
