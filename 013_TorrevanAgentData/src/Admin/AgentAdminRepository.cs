/*
 * Reads and writes the operational tables behind an agent management screen, all in the Agent
 * schema. The process keys on a context ID. The company database context table maps it to a
 * company, database name and financial year, and most queries begin by loading those into T-SQL
 * variables. Each query is then scoped to the agent instances for that pair. Every public method
 * opens its own connection from the injected factory, runs one batch with a fixed timeout and
 * disposes everything before returning. There is no shared state between calls, so methods can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Admin;

namespace Torrevan.Agent.Data.Admin
{
    /// <summary>
    /// Agent Manager rši›leri iēźn operasyonel SQL sorgularż.
    /// TŁm sorgular yalnżzca Agent schema nesneleri kullanżr; dbo tablolarż deūiĢtirilmez.
    /// </summary>
    public sealed class AgentAdminRepository : IAgentAdminRepository
    {
        /// <summary>
        /// Source of a new connection for every call. The repository never holds a connection open
        /// between methods.
        /// </summary>
        private readonly ISqlConnectionFactory _connectionFactory;

        /// <summary>
        /// Rejects a null factory immediately rather than failing later on the first query.
        /// </summary>
        public AgentAdminRepository(ISqlConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException("connectionFactory");
        }

        /// <summary>
        /// Lists only contexts flagged enabled, sorted by company name and then newest financial
        /// year first. A company with years 2023 and 2024 therefore lists 2024 first. A null
        /// company GUID stays null and a null company name becomes an empty string. Database name
        /// and year are read without null checks.
        /// </summary>
        public IReadOnlyList<AgentContextItem> GetContexts()
        {
            const string sql = @"
SELECT [GContextID], [CompanyID], [GCompanyID], [CompanyName], [FinancialYear], [DatabaseName], [IsEnabled]
FROM [Agent].[CompanyDatabaseContext]
WHERE [IsEnabled] = 1
ORDER BY [CompanyName], [FinancialYear] DESC;";

            List<AgentContextItem> items = new List<AgentContextItem>();
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Ordinals 0 to 6 follow the SELECT column order, so adding or reordering
                        // columns in the query requires changing these indexes too.
                        items.Add(new AgentContextItem
                        {
                            ContextId = dr.GetGuid(0),
                            CompanyId = dr.GetInt32(1),
                            GCompanyId = dr.IsDBNull(2) ? (Guid?)null : dr.GetGuid(2),
                            CompanyName = dr.IsDBNull(3) ? string.Empty : dr.GetString(3),
                            FinancialYear = dr.GetInt32(4),
                            DatabaseName = dr.GetString(5),
                            IsEnabled = dr.GetBoolean(6)
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Returns every agent definition for the context, whether or not an instance exists for
        /// its database and year. The context is looked up without the enabled filter. If the ID
        /// matches no context, the variables stay NULL and the instance join matches nothing, so
        /// each definition comes back with no instance ID and LocalEnabled 0.
        /// </summary>
        public IReadOnlyList<AgentAdminItem> GetAgents(Guid contextId)
        {
            // RemoteState folds the policies currently in force into one row per agent ID,
            // including a separate row for policies whose agent ID is NULL. A policy counts when
            // its company is NULL or matches, and its date window contains the current UTC time.
            // MAX makes any force-disable win, and MIN makes any policy not enabled turn remote
            // off. The OUTER APPLY merges an agent's own row with the NULL-agent row. Example: a
            // NULL-agent policy with IsEnabled 0 gives every agent RemoteEnabled 0.
            const string sql = @"
DECLARE @CompanyID INT, @GCompanyID UNIQUEIDENTIFIER, @FinancialYear INT, @DatabaseName SYSNAME;
SELECT @CompanyID=[CompanyID], @GCompanyID=[GCompanyID], @FinancialYear=[FinancialYear], @DatabaseName=[DatabaseName]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID;

;WITH RemoteState AS
(
    SELECT rp.[GAgentID],
           MAX(CASE WHEN rp.[IsForceDisabled]=1 THEN 1 ELSE 0 END) AS IsForceDisabled,
           MIN(CASE WHEN rp.[IsEnabled]=1 THEN 1 ELSE 0 END) AS RemoteEnabled
    FROM [Agent].[RemotePolicy] rp
    WHERE (rp.[GCompanyID] IS NULL OR rp.[GCompanyID]=@GCompanyID)
      AND (rp.[EffectiveFrom] IS NULL OR rp.[EffectiveFrom] <= SYSUTCDATETIME())
      AND (rp.[EffectiveTo] IS NULL OR rp.[EffectiveTo] >= SYSUTCDATETIME())
      AND (rp.[ExpireDate] IS NULL OR rp.[ExpireDate] >= SYSUTCDATETIME())
    GROUP BY rp.[GAgentID]
)
SELECT d.[GAgentID], i.[GAgentInstanceID], d.[AgentCode], d.[AgentName], d.[AgentDescription],
       d.[CategoryCode], c.[CategoryName], d.[AgentLevel], d.[TriggerType], d.[DefaultSchedule],
       d.[AgentVersion], d.[IsActive],
       CASE WHEN i.[GAgentInstanceID] IS NULL THEN 0 ELSE ISNULL(i.[LocalEnabled],0) END AS LocalEnabled,
       CASE WHEN ISNULL(i.[RemoteEnabled],1)=1 AND ISNULL(r.[RemoteEnabled],1)=1 THEN 1 ELSE 0 END AS InstanceRemoteEnabled,
       ISNULL(r.[IsForceDisabled],0) AS IsForceDisabled,
       CASE WHEN i.[GAgentInstanceID] IS NOT NULL AND d.[IsActive]=1 AND ISNULL(i.[LocalEnabled],0)=1 AND ISNULL(i.[RemoteEnabled],1)=1
                  AND ISNULL(r.[IsForceDisabled],0)=0 AND ISNULL(r.[RemoteEnabled],1)=1 THEN 1 ELSE 0 END AS EffectiveEnabled,
       ISNULL(i.[Priority],d.[DefaultPriority]) AS Priority,
       d.[DefaultTimeoutSeconds], i.[LastRunDate], i.[NextRunDate], i.[ConfigJson],
       d.[IsAIRequired], d.[CanExecuteAction], d.[NeedApproval],
       le.[ExecutionStatus], le.[DurationMs], le.[FindingsCount], le.[ErrorMessage]
FROM [Agent].[AgentDefinition] d
JOIN [Agent].[AgentCategory] c ON c.[CategoryCode]=d.[CategoryCode]
LEFT JOIN [Agent].[AgentInstance] i ON i.[GAgentID]=d.[GAgentID]
    AND i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear
OUTER APPLY
(
    SELECT MAX(rs.[IsForceDisabled]) AS IsForceDisabled, MIN(rs.[RemoteEnabled]) AS RemoteEnabled
    FROM RemoteState rs
    WHERE rs.[GAgentID]=d.[GAgentID] OR rs.[GAgentID] IS NULL
) r
OUTER APPLY
(
    SELECT TOP (1) e.[ExecutionStatus], e.[DurationMs], e.[FindingsCount], e.[ErrorMessage]
    FROM [Agent].[AgentExecution] e
    WHERE i.[GAgentInstanceID] IS NOT NULL AND e.[GAgentInstanceID]=i.[GAgentInstanceID]
    ORDER BY ISNULL(e.[StartDate],e.[QueueDate]) DESC
) le
ORDER BY c.[DisplayOrder], d.[AgentName];";

            List<AgentAdminItem> items = new List<AgentAdminItem>();
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 20;
                // The only parameter. The company, year and database the batch needs are resolved
                // from it on the server side.
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // EffectiveEnabled (ordinal 15) is 1 only when an instance exists, the
                        // definition is active, local is 1, instance remote is NULL or 1, no
                        // policy force-disables, and merged policy remote is NULL or 1. Priority
                        // falls back to the definition's default when the instance has none.
                        // Numeric columns go through Convert so any integer SQL type maps, while
                        // the CASE-derived flags at 12 to 15 arrive as int and are handled by
                        // ReadBoolean.
                        items.Add(new AgentAdminItem
                        {
                            AgentId = dr.GetGuid(0),
                            AgentInstanceId = dr.IsDBNull(1) ? (Guid?)null : dr.GetGuid(1),
                            AgentCode = dr.GetString(2),
                            AgentName = dr.GetString(3),
                            AgentDescription = dr.IsDBNull(4) ? null : dr.GetString(4),
                            CategoryCode = dr.GetString(5),
                            CategoryName = dr.GetString(6),
                            AgentLevel = Convert.ToByte(dr.GetValue(7)),
                            TriggerType = Convert.ToByte(dr.GetValue(8)),
                            DefaultSchedule = dr.IsDBNull(9) ? null : dr.GetString(9),
                            AgentVersion = dr.GetString(10),
                            DefinitionActive = ReadBoolean(dr, 11),
                            LocalEnabled = ReadBoolean(dr, 12),
                            RemoteEnabled = ReadBoolean(dr, 13),
                            IsForceDisabled = ReadBoolean(dr, 14),
                            EffectiveEnabled = ReadBoolean(dr, 15),
                            Priority = Convert.ToInt16(dr.GetValue(16)),
                            TimeoutSeconds = dr.GetInt32(17),
                            LastRunDate = dr.IsDBNull(18) ? (DateTime?)null : dr.GetDateTime(18),
                            NextRunDate = dr.IsDBNull(19) ? (DateTime?)null : dr.GetDateTime(19),
                            ConfigJson = dr.IsDBNull(20) ? null : dr.GetString(20),
                            IsAIRequired = ReadBoolean(dr, 21),
                            CanExecuteAction = ReadBoolean(dr, 22),
                            NeedApproval = ReadBoolean(dr, 23),
                            LastExecutionStatus = dr.IsDBNull(24) ? (byte?)null : Convert.ToByte(dr.GetValue(24)),
                            LastExecutionDurationMs = dr.IsDBNull(25) ? (long?)null : Convert.ToInt64(dr.GetValue(25)),
                            LastExecutionFindingsCount = dr.IsDBNull(26) ? (int?)null : Convert.ToInt32(dr.GetValue(26)),
                            LastExecutionError = dr.IsDBNull(27) ? null : dr.GetString(27)
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Only changes the local flag. Passing null priority and config makes SaveCore keep an
        /// existing instance's Priority and ConfigJson unchanged.
        /// </summary>
        public void SetLocalEnabled(Guid contextId, Guid agentId, bool enabled)
        {
            SaveCore(contextId, agentId, enabled, null, null);
        }

        /// <summary>
        /// Agent'ż bir sonraki poll dŲngŁsŁnde deūerlendirilecek Ģekilde iĢaretler.
        /// Yerel/uzak politika engeli varsa Service hiÁbir zaman baĢlatmaz; bu yŁzden hata yerine
        /// iĢlem yapżlmadż bilgisini dŲndŁrŁrŁz.
        /// </summary>
        public bool RequestRunNow(Guid contextId, Guid agentId)
        {
            // Resolves the context only if it is enabled, then picks the instance only when the
            // definition is active, the instance's IsEnabled, LocalEnabled and RemoteEnabled are
            // all 1, and no in-force policy for this agent or all agents force-disables or has
            // IsEnabled 0. If the context is missing or disabled, the NULL variables fail every
            // comparison and nothing changes. On a match, NextRunDate moves one second into the
            // past so it is already due. The RunNowRequested state row is then updated if present
            // or inserted otherwise.
            const string sql = @"
DECLARE @GCompanyID UNIQUEIDENTIFIER, @FinancialYear INT, @DatabaseName SYSNAME;
SELECT @GCompanyID=[GCompanyID], @FinancialYear=[FinancialYear], @DatabaseName=[DatabaseName]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID AND [IsEnabled]=1;

DECLARE @Changed INT=0, @InstanceID UNIQUEIDENTIFIER;
SELECT @InstanceID=i.[GAgentInstanceID]
FROM [Agent].[AgentInstance] i
INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=i.[GAgentID]
WHERE i.[GAgentID]=@GAgentID
  AND i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear
  AND d.[IsActive]=1
  AND i.[IsEnabled]=1 AND i.[LocalEnabled]=1 AND i.[RemoteEnabled]=1
  AND NOT EXISTS
  (
      SELECT 1 FROM [Agent].[RemotePolicy] rp
      WHERE (rp.[GAgentID] IS NULL OR rp.[GAgentID]=i.[GAgentID])
        AND (rp.[GCompanyID] IS NULL OR rp.[GCompanyID]=@GCompanyID)
        AND (rp.[EffectiveFrom] IS NULL OR rp.[EffectiveFrom] <= SYSUTCDATETIME())
        AND (rp.[EffectiveTo] IS NULL OR rp.[EffectiveTo] >= SYSUTCDATETIME())
        AND (rp.[ExpireDate] IS NULL OR rp.[ExpireDate] >= SYSUTCDATETIME())
        AND (rp.[IsForceDisabled]=1 OR rp.[IsEnabled]=0)
  );

IF @InstanceID IS NOT NULL
BEGIN
    UPDATE [Agent].[AgentInstance]
       SET [NextRunDate]=DATEADD(SECOND,-1,SYSUTCDATETIME()), [ModifiedDate]=SYSUTCDATETIME()
     WHERE [GAgentInstanceID]=@InstanceID;

    IF EXISTS(SELECT 1 FROM [Agent].[AgentState] WHERE [GAgentInstanceID]=@InstanceID AND [StateKey]='RunNowRequested')
        UPDATE [Agent].[AgentState] SET [StateValue]='1',[ModifiedDate]=SYSUTCDATETIME()
         WHERE [GAgentInstanceID]=@InstanceID AND [StateKey]='RunNowRequested';
    ELSE
        INSERT INTO [Agent].[AgentState]([GAgentInstanceID],[StateKey],[StateValue],[ModifiedDate])
        VALUES(@InstanceID,'RunNowRequested','1',SYSUTCDATETIME());
    SET @Changed=1;
END;

SELECT @Changed;";

            // All of the batch's assignments and DML produce no result set, so the scalar read is
            // the final SELECT of @Changed.
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GAgentID", SqlDbType.UniqueIdentifier).Value = agentId;
                conn.Open();
                // True only when the batch found an eligible instance and marked it. A blocked or
                // unknown agent yields false instead of an exception.
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Uses only the single row with the newest heartbeat, regardless of machine or context.
        /// </summary>
        public AgentServiceStatusItem GetServiceStatus()
        {
            const string sql = @"
SELECT TOP (1)
       [ServiceInstanceID],[MachineName],[AgentServiceVersion],[LastHeartbeat],[ServiceStartDate],[Status],[QueueLength]
FROM [Agent].[ServiceHeartbeat]
ORDER BY [LastHeartbeat] DESC;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 10;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // An empty heartbeat table yields an offline status with every other field
                    // left at its default.
                    if (!dr.Read())
                        return new AgentServiceStatusItem { IsOnline = false };

                    DateTime lastHeartbeat = dr.GetDateTime(3);
                    // Status is read through Convert so any integer column type works.
                    byte status = Convert.ToByte(dr.GetValue(5));
                    return new AgentServiceStatusItem
                    {
                        ServiceInstanceId = dr.GetGuid(0),
                        MachineName = dr.GetString(1),
                        AgentServiceVersion = dr.GetString(2),
                        LastHeartbeat = lastHeartbeat,
                        ServiceStartDate = dr.GetDateTime(4),
                        QueueLength = dr.IsDBNull(6) ? (int?)null : Convert.ToInt32(dr.GetValue(6)),
                        IsOnline = status == 1 && lastHeartbeat >= DateTime.UtcNow.AddSeconds(-35)
                    };
                }
            }
        }

        /// <summary>
        /// Builds six counters in one round trip.
        /// </summary>
        public AgentDashboardSummaryItem GetDashboardSummary(Guid contextId)
        {
            // Only TotalAgents ignores the context, counting active definitions across all
            // databases. The other five compare against the context's database and year, so an
            // unknown or disabled context leaves them at 0. Open findings exclude status 2, which
            // SetFindingResolved writes, plus dismissed findings and findings snoozed into the
            // future. The failed count uses EndDate, else StartDate, within the last 24 hours, so
            // rows with both dates NULL are never counted.
            const string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID AND [IsEnabled]=1;

SELECT
    (SELECT COUNT(*) FROM [Agent].[AgentDefinition] WHERE [IsActive]=1) AS TotalAgents,
    (SELECT COUNT(*)
       FROM [Agent].[AgentInstance] i
       INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=i.[GAgentID]
      WHERE i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear
        AND d.[IsActive]=1 AND i.[IsEnabled]=1 AND i.[LocalEnabled]=1 AND i.[RemoteEnabled]=1) AS ActiveAgents,
    (SELECT COUNT(*)
       FROM [Agent].[AgentFinding] f
       INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
      WHERE i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear
        AND f.[FindingStatus]<>2 AND f.[IsDismissed]=0 AND f.[IsRead]=0
        AND (f.[SnoozeUntil] IS NULL OR f.[SnoozeUntil] <= SYSUTCDATETIME())) AS UnreadFindings,
    (SELECT COUNT(*)
       FROM [Agent].[AgentFinding] f
       INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
      WHERE i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear
        AND f.[FindingStatus]<>2 AND f.[IsDismissed]=0 AND f.[Severity]=3
        AND (f.[SnoozeUntil] IS NULL OR f.[SnoozeUntil] <= SYSUTCDATETIME())) AS CriticalFindings,
    (SELECT COUNT(*)
       FROM [Agent].[AgentExecution] e
      WHERE e.[DatabaseName]=@DatabaseName AND e.[FinancialYear]=@FinancialYear
        AND e.[ExecutionStatus] IN (4,6)
        AND ISNULL(e.[EndDate],e.[StartDate]) >= DATEADD(HOUR,-24,SYSUTCDATETIME())) AS FailedExecutionsLast24Hours,
    (SELECT COUNT(*)
       FROM [Agent].[AgentExecution] e
      WHERE e.[DatabaseName]=@DatabaseName AND e.[FinancialYear]=@FinancialYear
        AND e.[ExecutionStatus]=2) AS RunningExecutions;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    // The final SELECT has no FROM and so yields one row. A zeroed summary is
                    // returned if none is read.
                    if (!dr.Read())
                        return new AgentDashboardSummaryItem();

                    return new AgentDashboardSummaryItem
                    {
                        TotalAgents = Convert.ToInt32(dr.GetValue(0)),
                        ActiveAgents = Convert.ToInt32(dr.GetValue(1)),
                        UnreadFindings = Convert.ToInt32(dr.GetValue(2)),
                        CriticalFindings = Convert.ToInt32(dr.GetValue(3)),
                        FailedExecutionsLast24Hours = Convert.ToInt32(dr.GetValue(4)),
                        RunningExecutions = Convert.ToInt32(dr.GetValue(5))
                    };
                }
            }
        }

        /// <summary>
        /// Returns the newest executions for the context, optionally for one agent.
        /// </summary>
        public IReadOnlyList<AgentExecutionHistoryItem> GetExecutionHistory(
            Guid contextId, Guid? agentId, int maxCount)
        {
            // Clamps the row limit to 1 through 1000, so 0 becomes 1 and 5000 becomes 1000 before
            // it reaches TOP.
            if (maxCount < 1) maxCount = 1;
            if (maxCount > 1000) maxCount = 1000;

            // Scopes executions through their instance's database and year, not the execution
            // row's own columns. Rows are sorted by StartDate, or QueueDate when the run has not
            // started.
            const string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID;

SELECT TOP (@MaxCount)
       e.[GExecutionID], e.[GAgentID], e.[GAgentInstanceID], d.[AgentCode], d.[AgentName],
       e.[StartDate], e.[EndDate], e.[ExecutionStatus], e.[DurationMs], e.[RowsRead],
       e.[FindingsCount], e.[ErrorMessage], e.[QueueDate], e.[FinancialYear], e.[DatabaseName],
       e.[TriggerType], e.[DatabaseTimeMs]
FROM [Agent].[AgentExecution] e
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=e.[GAgentInstanceID]
INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=e.[GAgentID]
WHERE i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear
  AND (@GAgentID IS NULL OR e.[GAgentID]=@GAgentID)
ORDER BY ISNULL(e.[StartDate],e.[QueueDate]) DESC;";

            List<AgentExecutionHistoryItem> items = new List<AgentExecutionHistoryItem>();
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 20;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                // A null agent ID is sent as DBNull, which makes the @GAgentID IS NULL branch
                // return every agent.
                cmd.Parameters.Add("@GAgentID", SqlDbType.UniqueIdentifier).Value = (object)agentId ?? DBNull.Value;
                cmd.Parameters.Add("@MaxCount", SqlDbType.Int).Value = maxCount;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        items.Add(new AgentExecutionHistoryItem
                        {
                            ExecutionId = dr.GetGuid(0),
                            AgentId = dr.GetGuid(1),
                            AgentInstanceId = dr.GetGuid(2),
                            AgentCode = dr.GetString(3),
                            AgentName = dr.GetString(4),
                            StartDate = dr.IsDBNull(5) ? (DateTime?)null : dr.GetDateTime(5),
                            EndDate = dr.IsDBNull(6) ? (DateTime?)null : dr.GetDateTime(6),
                            ExecutionStatus = Convert.ToByte(dr.GetValue(7)),
                            DurationMs = dr.IsDBNull(8) ? (long?)null : Convert.ToInt64(dr.GetValue(8)),
                            RowsRead = dr.IsDBNull(9) ? (int?)null : Convert.ToInt32(dr.GetValue(9)),
                            FindingsCount = dr.IsDBNull(10) ? (int?)null : Convert.ToInt32(dr.GetValue(10)),
                            ErrorMessage = dr.IsDBNull(11) ? null : dr.GetString(11),
                            QueueDate = dr.IsDBNull(12) ? (DateTime?)null : dr.GetDateTime(12),
                            FinancialYear = dr.GetInt32(13),
                            DatabaseName = dr.GetString(14),
                            TriggerType = Convert.ToByte(dr.GetValue(15)),
                            DatabaseTimeMs = dr.IsDBNull(16) ? (long?)null : Convert.ToInt64(dr.GetValue(16))
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Returns findings for the context, optionally narrowed to one agent, with a row cap of 1
        /// to 2000.
        /// </summary>
        public IReadOnlyList<AgentFindingAdminItem> GetFindings(
            Guid contextId, Guid? agentId, bool includeResolved, int maxCount)
        {
            // Same clamping as the history query with a higher ceiling: 0 becomes 1 and 3000
            // becomes 2000.
            if (maxCount < 1) maxCount = 1;
            if (maxCount > 2000) maxCount = 2000;

            // With @IncludeResolved 0, resolved (status 2), dismissed and still-snoozed findings
            // are hidden. With 1, every finding for the context is returned. Unread findings come
            // first, then higher severity, then the most recently seen.
            const string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID;

SELECT TOP (@MaxCount)
       f.[GFindingID], f.[GAgentID], f.[GAgentInstanceID], d.[AgentCode], d.[AgentName],
       f.[FindingType], f.[Severity], f.[EntityType], f.[EntityID], f.[Title], f.[Description],
       f.[FindingStatus], f.[FirstSeenDate], f.[LastSeenDate], f.[OccurrenceCount], f.[ResolvedDate],
       f.[DataJson], f.[IsRead], f.[ReadDate], f.[IsDismissed], f.[DismissDate], f.[SnoozeUntil]
FROM [Agent].[AgentFinding] f
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=f.[GAgentID]
WHERE i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear
  AND (@GAgentID IS NULL OR f.[GAgentID]=@GAgentID)
  AND
  (
      @IncludeResolved=1
      OR
      (
          f.[FindingStatus]<>2
          AND f.[IsDismissed]=0
          AND (f.[SnoozeUntil] IS NULL OR f.[SnoozeUntil] <= SYSUTCDATETIME())
      )
  )
ORDER BY CASE WHEN f.[IsRead]=0 THEN 0 ELSE 1 END, f.[Severity] DESC, f.[LastSeenDate] DESC;";

            List<AgentFindingAdminItem> items = new List<AgentFindingAdminItem>();
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 20;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GAgentID", SqlDbType.UniqueIdentifier).Value = (object)agentId ?? DBNull.Value;
                // Bound as a bit so the batch can test it against 1.
                cmd.Parameters.Add("@IncludeResolved", SqlDbType.Bit).Value = includeResolved;
                cmd.Parameters.Add("@MaxCount", SqlDbType.Int).Value = maxCount;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        items.Add(new AgentFindingAdminItem
                        {
                            FindingId = dr.GetGuid(0),
                            AgentId = dr.GetGuid(1),
                            AgentInstanceId = dr.GetGuid(2),
                            AgentCode = dr.GetString(3),
                            AgentName = dr.GetString(4),
                            FindingType = dr.GetString(5),
                            Severity = Convert.ToByte(dr.GetValue(6)),
                            EntityType = dr.IsDBNull(7) ? null : dr.GetString(7),
                            EntityId = dr.IsDBNull(8) ? null : dr.GetString(8),
                            Title = dr.GetString(9),
                            Description = dr.IsDBNull(10) ? null : dr.GetString(10),
                            FindingStatus = Convert.ToByte(dr.GetValue(11)),
                            FirstSeenDate = dr.GetDateTime(12),
                            LastSeenDate = dr.GetDateTime(13),
                            OccurrenceCount = dr.GetInt32(14),
                            ResolvedDate = dr.IsDBNull(15) ? (DateTime?)null : dr.GetDateTime(15),
                            DataJson = dr.IsDBNull(16) ? null : dr.GetString(16),
                            IsRead = ReadBoolean(dr, 17),
                            ReadDate = dr.IsDBNull(18) ? (DateTime?)null : dr.GetDateTime(18),
                            IsDismissed = ReadBoolean(dr, 19),
                            DismissDate = dr.IsDBNull(20) ? (DateTime?)null : dr.GetDateTime(20),
                            SnoozeUntil = dr.IsDBNull(21) ? (DateTime?)null : dr.GetDateTime(21)
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Resolving sets status 2 and stamps ResolvedDate, while unresolving sets status 1 and
        /// clears it.
        /// </summary>
        public void SetFindingResolved(Guid contextId, Guid findingId, bool resolved)
        {
            // The join to the instance's database and year means a finding ID from another
            // context, or an unknown context, updates no rows and raises no error.
            const string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext]
WHERE [GContextID]=@ContextID;

UPDATE f
   SET [FindingStatus]=CASE WHEN @Resolved=1 THEN 2 ELSE 1 END,
       [ResolvedDate]=CASE WHEN @Resolved=1 THEN SYSUTCDATETIME() ELSE NULL END
FROM [Agent].[AgentFinding] f
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
WHERE f.[GFindingID]=@GFindingID
  AND i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GFindingID", SqlDbType.UniqueIdentifier).Value = findingId;
                cmd.Parameters.Add("@Resolved", SqlDbType.Bit).Value = resolved;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Marking read stamps ReadDate with the current time, and marking unread clears it.
        /// Marking an already read finding as read again moves the date forward.
        /// </summary>
        public void SetFindingRead(Guid contextId, Guid findingId, bool isRead)
        {
            UpdateFindingInteraction(contextId, findingId,
                "[IsRead]=@Value,[ReadDate]=CASE WHEN @Value=1 THEN SYSUTCDATETIME() ELSE NULL END",
                isRead);
        }

        /// <summary>
        /// Same pattern as SetFindingRead applied to the dismiss flag and its date.
        /// </summary>
        public void SetFindingDismissed(Guid contextId, Guid findingId, bool dismissed)
        {
            UpdateFindingInteraction(contextId, findingId,
                "[IsDismissed]=@Value,[DismissDate]=CASE WHEN @Value=1 THEN SYSUTCDATETIME() ELSE NULL END",
                dismissed);
        }

        /// <summary>
        /// A null time is sent as DBNull and clears the snooze.
        /// </summary>
        public void SnoozeFinding(Guid contextId, Guid findingId, DateTime? snoozeUntilUtc)
        {
            // Snoozing also marks the finding read. COALESCE keeps an existing ReadDate and only
            // stamps the current time when it was NULL. The GetFindings and dashboard filters hide
            // the finding until SnoozeUntil passes.
            const string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext] WHERE [GContextID]=@ContextID;

UPDATE f SET [SnoozeUntil]=@SnoozeUntil, [IsRead]=1,
             [ReadDate]=COALESCE([ReadDate],SYSUTCDATETIME())
FROM [Agent].[AgentFinding] f
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
WHERE f.[GFindingID]=@GFindingID AND i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GFindingID", SqlDbType.UniqueIdentifier).Value = findingId;
                cmd.Parameters.Add("@SnoozeUntil", SqlDbType.DateTime2).Value = (object)snoozeUntilUtc ?? DBNull.Value;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Shared update for the read and dismiss flags, scoped to the context like the other
        /// finding writers.
        /// </summary>
        private void UpdateFindingInteraction(Guid contextId, Guid findingId, string setClause, bool value)
        {
            // The clause is spliced verbatim into the UPDATE text, so it may refer only to columns
            // of f and the three parameters bound below.
            string sql = @"
DECLARE @DatabaseName SYSNAME, @FinancialYear INT;
SELECT @DatabaseName=[DatabaseName], @FinancialYear=[FinancialYear]
FROM [Agent].[CompanyDatabaseContext] WHERE [GContextID]=@ContextID;

UPDATE f SET " + setClause + @"
FROM [Agent].[AgentFinding] f
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
WHERE f.[GFindingID]=@GFindingID AND i.[DatabaseName]=@DatabaseName AND i.[FinancialYear]=@FinancialYear;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GFindingID", SqlDbType.UniqueIdentifier).Value = findingId;
                cmd.Parameters.Add("@Value", SqlDbType.Bit).Value = value;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The method validates the request object and then delegates to the shared upsert.
        /// Priority and config come straight from the update.
        /// </summary>
        public void SaveInstance(AgentInstanceUpdate update)
        {
            // Throws before any database work when the update is missing.
            if (update == null) throw new ArgumentNullException("update");
            SaveCore(update.ContextId, update.AgentId, update.LocalEnabled, update.Priority, update.ConfigJson);
        }

        /// <summary>
        /// Creates or updates the single instance for this agent, database and year.
        /// </summary>
        private void SaveCore(Guid contextId, Guid agentId, bool localEnabled, short? priority, string configJson)
        {
            // An unknown context raises error 51001, which surfaces to the caller as a
            // SqlException. An existing instance recomputes IsEnabled from the new local flag and
            // its stored RemoteEnabled, and a NULL priority keeps the stored one. A new instance
            // starts with RemoteEnabled 1 and IsEnabled equal to LocalEnabled. A NULL priority is
            // stored as NULL, so GetAgents later falls back to the definition default.
            const string sql = @"
DECLARE @CompanyID INT, @GCompanyID UNIQUEIDENTIFIER, @FinancialYear INT, @DatabaseName SYSNAME;
SELECT @CompanyID=[CompanyID], @GCompanyID=[GCompanyID], @FinancialYear=[FinancialYear], @DatabaseName=[DatabaseName]
FROM [Agent].[CompanyDatabaseContext] WHERE [GContextID]=@ContextID;

IF @DatabaseName IS NULL THROW 51001, 'Agent context was not found.', 1;

IF EXISTS(SELECT 1 FROM [Agent].[AgentInstance] WHERE [GAgentID]=@GAgentID AND [DatabaseName]=@DatabaseName AND [FinancialYear]=@FinancialYear)
BEGIN
    UPDATE [Agent].[AgentInstance]
       SET [CompanyID]=@CompanyID, [GCompanyID]=@GCompanyID,
           [LocalEnabled]=@LocalEnabled,
           [IsEnabled]=CASE WHEN @LocalEnabled=1 AND [RemoteEnabled]=1 THEN 1 ELSE 0 END,
           [Priority]=COALESCE(@Priority,[Priority]),
           [ConfigJson]=CASE WHEN @WriteConfig=1 THEN @ConfigJson ELSE [ConfigJson] END,
           [ModifiedDate]=SYSUTCDATETIME()
     WHERE [GAgentID]=@GAgentID AND [DatabaseName]=@DatabaseName AND [FinancialYear]=@FinancialYear;
END
ELSE
BEGIN
    INSERT INTO [Agent].[AgentInstance]
    ([GAgentInstanceID],[GAgentID],[GCompanyID],[CompanyID],[FinancialYear],[DatabaseName],[IsEnabled],[LocalEnabled],[RemoteEnabled],[Priority],[ConfigJson],[CreatedDate])
    VALUES
    (NEWID(),@GAgentID,@GCompanyID,@CompanyID,@FinancialYear,@DatabaseName,@LocalEnabled,@LocalEnabled,1,@Priority,
     CASE WHEN @WriteConfig=1 THEN @ConfigJson ELSE NULL END,SYSUTCDATETIME());
END;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ContextID", SqlDbType.UniqueIdentifier).Value = contextId;
                cmd.Parameters.Add("@GAgentID", SqlDbType.UniqueIdentifier).Value = agentId;
                cmd.Parameters.Add("@LocalEnabled", SqlDbType.Bit).Value = localEnabled;
                cmd.Parameters.Add("@Priority", SqlDbType.SmallInt).Value = (object)priority ?? DBNull.Value;
                // WriteConfig decides whether ConfigJson is replaced. With both priority and
                // config null it is 0, and the stored JSON is kept on update or NULL on insert.
                cmd.Parameters.Add("@WriteConfig", SqlDbType.Bit).Value = priority.HasValue || configJson != null;
                // Size -1 binds the parameter as nvarchar(max), so long JSON is not truncated.
                cmd.Parameters.Add("@ConfigJson", SqlDbType.NVarChar, -1).Value = (object)configJson ?? DBNull.Value;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Turns a column into a bool whether it arrives as bit or as an integer from a CASE
        /// expression. NULL reads as false.
        /// </summary>
        private static bool ReadBoolean(IDataRecord record, int ordinal)
        {
            if (record.IsDBNull(ordinal)) return false;
            object value = record.GetValue(ordinal);
            // Bit columns come back from SqlClient as bool and are returned as-is.
            if (value is bool) return (bool)value;
            // Other values are treated as numbers, so an int 1 from a CASE column gives true and 0
            // gives false.
            return Convert.ToInt32(value) != 0;
        }
    }
}
