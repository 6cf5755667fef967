/*
 * Schedules and records agent runs against SQL Server. GetDueInstances lists instances that are
 * enabled, due and not blocked. TryStart claims one instance by pushing its NextRunDate forward
 * and inserting an execution row. Complete or Fail then closes that execution. Complete works in
 * one transaction: it upserts each finding by fingerprint, creates or refreshes that finding's
 * notification with per-recipient rows and delivery entries, and stores action proposals
 * deduplicated against open ones. Each public call opens its own connection from the injected
 * factory, and the expected order per run is GetDueInstances, TryStart, then Complete or Fail with
 * the execution id that TryStart returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Data.Notifications;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Runtime
{
    /// <summary>
    /// Holds no per-call state beyond its two injected dependencies; every method creates, opens
    /// and disposes its own connection.
    /// </summary>
    public sealed class AgentRuntimeRepository : IAgentRuntimeRepository
    {
        private readonly ISqlConnectionFactory _connectionFactory;
        /// <summary>
        /// Optional. When it is null, Complete uses an empty recipient list, so findings are still
        /// stored but EnsureNotification returns before creating any notification.
        /// </summary>
        private readonly IAgentRecipientResolver _recipientResolver;

        /// <summary>
        /// The connection factory is required and a null one throws; the recipient resolver may be
        /// omitted.
        /// </summary>
        public AgentRuntimeRepository(
            ISqlConnectionFactory connectionFactory,
            IAgentRecipientResolver recipientResolver = null)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _recipientResolver = recipientResolver;
        }

        /// <summary>
        /// Returns up to maxCount due instances, highest effective priority first, then earliest
        /// NextRunDate. This is only a candidate list: nothing is locked or updated here, and
        /// TryStart must still claim each item.
        /// </summary>
        public IReadOnlyList<AgentRuntimeItem> GetDueInstances(int maxCount)
        {
            // Clamps the batch size to the range 1 to 100, so 0 becomes 1 and 500 becomes 100, and
            // TOP never gets a non-positive or oversized value.
            if (maxCount < 1) maxCount = 1;
            if (maxCount > 100) maxCount = 100;

            List<AgentRuntimeItem> result = new List<AgentRuntimeItem>();

            using (SqlConnection cn = _connectionFactory.Create())
            {
                // READPAST skips rows that other sessions have locked, so an instance being
                // claimed right now is left out rather than waited on. An instance qualifies when
                // its definition and all three enable flags are on and it is due, with a null
                // NextRunDate counting as due. No active force-disable RemotePolicy may match it;
                // a null agent or company in a policy matches all of them. It must have no
                // status-2 execution started in the last six hours. A null NextRunDate sorts as
                // year 2000, so never-run instances come first within the same priority.
                const string sql = @"
SELECT TOP (@MaxCount)
       d.[GAgentID], i.[GAgentInstanceID], d.[AgentCode], i.[GCompanyID], i.[CompanyID],
       i.[FinancialYear], i.[DatabaseName], ISNULL(i.[Priority],d.[DefaultPriority]) AS [Priority],
       d.[DefaultTimeoutSeconds], i.[ConfigJson], i.[LastRunDate], i.[NextRunDate]
FROM [Agent].[AgentInstance] i WITH (READPAST)
INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=i.[GAgentID]
WHERE d.[IsActive]=1
  AND i.[IsEnabled]=1
  AND i.[LocalEnabled]=1
  AND i.[RemoteEnabled]=1
  AND (i.[NextRunDate] IS NULL OR i.[NextRunDate] <= SYSUTCDATETIME())
  AND NOT EXISTS
  (
      SELECT 1
      FROM [Agent].[RemotePolicy] rp
      WHERE rp.[IsForceDisabled]=1
        AND (rp.[GAgentID] IS NULL OR rp.[GAgentID]=i.[GAgentID])
        AND (rp.[GCompanyID] IS NULL OR rp.[GCompanyID]=i.[GCompanyID])
        AND (rp.[EffectiveFrom] IS NULL OR rp.[EffectiveFrom] <= SYSUTCDATETIME())
        AND (rp.[EffectiveTo] IS NULL OR rp.[EffectiveTo] >= SYSUTCDATETIME())
        AND (rp.[ExpireDate] IS NULL OR rp.[ExpireDate] >= SYSUTCDATETIME())
  )
  AND NOT EXISTS
  (
      SELECT 1 FROM [Agent].[AgentExecution] e WITH (READPAST)
      WHERE e.[GAgentInstanceID]=i.[GAgentInstanceID] AND e.[ExecutionStatus]=2
        AND e.[StartDate] >= DATEADD(HOUR,-6,SYSUTCDATETIME())
  )
ORDER BY ISNULL(i.[Priority],d.[DefaultPriority]) DESC,
         ISNULL(i.[NextRunDate],CONVERT(datetime2(0),'2000-01-01')) ASC;";

                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.CommandTimeout = 15;
                    cmd.Parameters.Add("@MaxCount", SqlDbType.Int).Value = maxCount;
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Ordinals follow the SELECT list. Priority is read with GetInt16 and
                            // the other integers with GetInt32, so these getters rely on the
                            // columns keeping those SQL types.
                            result.Add(new AgentRuntimeItem
                            {
                                AgentId = dr.GetGuid(0),
                                AgentInstanceId = dr.GetGuid(1),
                                AgentCode = dr.GetString(2),
                                GCompanyId = dr.IsDBNull(3) ? (Guid?)null : dr.GetGuid(3),
                                CompanyId = dr.IsDBNull(4) ? (int?)null : dr.GetInt32(4),
                                FinancialYear = dr.GetInt32(5),
                                DatabaseName = dr.GetString(6),
                                Priority = dr.GetInt16(7),
                                TimeoutSeconds = dr.GetInt32(8),
                                ConfigJson = dr.IsDBNull(9) ? null : dr.GetString(9),
                                LastRunDate = dr.IsDBNull(10) ? (DateTime?)null : dr.GetDateTime(10),
                                NextRunDate = dr.IsDBNull(11) ? (DateTime?)null : dr.GetDateTime(11)
                            });
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Claims an instance for this service and returns the new execution's id, start time and
        /// trigger type. It returns null when another caller claimed the instance first or it is no
        /// longer due or enabled.
        /// </summary>
        public AgentExecutionStart TryStart(AgentRuntimeItem item, TimeSpan nextInterval, Guid serviceInstanceId)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            // Floors the reschedule gap at one minute, so 20 seconds becomes 60 and NextRunDate
            // always moves at least a minute past now.
            if (nextInterval < TimeSpan.FromMinutes(1)) nextInterval = TimeSpan.FromMinutes(1);

            using (SqlConnection cn = _connectionFactory.Create())
            {
                // The claim is the conditional UPDATE. Under an update row lock it repeats the
                // due, enable and six-hour status-2 checks, and it moves NextRunDate to now plus
                // @NextSeconds. Only when exactly one row changed does the batch insert the
                // execution row with status 2, which later claims then see in their six-hour
                // check. A RunNowRequested state row switches the trigger type from 1 to 3 and is
                // deleted only after a successful claim, so the request survives a lost race. The
                // final SELECT always returns one row, and its Claimed column tells success.
                const string sql = @"
SET NOCOUNT ON;
DECLARE @Now DATETIME2(0)=SYSUTCDATETIME();
DECLARE @ExecutionID UNIQUEIDENTIFIER=NEWID();
DECLARE @Claimed BIT=0;
DECLARE @TriggerType TINYINT=1;
IF EXISTS(SELECT 1 FROM [Agent].[AgentState] WHERE [GAgentInstanceID]=@InstanceID AND [StateKey]='RunNowRequested' AND [StateValue]='1')
    SET @TriggerType=3;

UPDATE [Agent].[AgentInstance] WITH (UPDLOCK,ROWLOCK)
   SET [NextRunDate]=DATEADD(SECOND,@NextSeconds,@Now), [ModifiedDate]=@Now
 WHERE [GAgentInstanceID]=@InstanceID
   AND [IsEnabled]=1 AND [LocalEnabled]=1 AND [RemoteEnabled]=1
   AND ([NextRunDate] IS NULL OR [NextRunDate] <= @Now)
   AND NOT EXISTS
   (
       SELECT 1 FROM [Agent].[AgentExecution] e WITH (READPAST)
       WHERE e.[GAgentInstanceID]=@InstanceID AND e.[ExecutionStatus]=2
         AND e.[StartDate] >= DATEADD(HOUR,-6,@Now)
   );

IF @@ROWCOUNT=1
BEGIN
    SET @Claimed=1;
    INSERT INTO [Agent].[AgentExecution]
    ([GExecutionID],[GAgentID],[GAgentInstanceID],[GCompanyID],[FinancialYear],[DatabaseName],
     [TriggerType],[QueueDate],[StartDate],[ExecutionStatus],[ServiceInstanceID])
    VALUES
    (@ExecutionID,@AgentID,@InstanceID,@GCompanyID,@FinancialYear,@DatabaseName,
     @TriggerType,@Now,@Now,2,@ServiceInstanceID);

    IF @TriggerType=3
        DELETE FROM [Agent].[AgentState] WHERE [GAgentInstanceID]=@InstanceID AND [StateKey]='RunNowRequested';
END;

SELECT @Claimed AS Claimed,@ExecutionID AS ExecutionID,@Now AS StartDateUtc,@TriggerType AS TriggerType;";

                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.CommandTimeout = 15;
                    // TotalSeconds is a double. Math.Min caps it at int.MaxValue before the cast
                    // so a huge interval can't overflow the int parameter. Fractional seconds are
                    // truncated, so 90.7 seconds becomes 90.
                    cmd.Parameters.Add("@NextSeconds", SqlDbType.Int).Value = (int)Math.Min(int.MaxValue, nextInterval.TotalSeconds);
                    cmd.Parameters.Add("@InstanceID", SqlDbType.UniqueIdentifier).Value = item.AgentInstanceId;
                    cmd.Parameters.Add("@AgentID", SqlDbType.UniqueIdentifier).Value = item.AgentId;
                    // A null company id goes in as DBNull so the execution row stores SQL NULL.
                    cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)item.GCompanyId ?? DBNull.Value;
                    cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = item.FinancialYear;
                    cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = item.DatabaseName;
                    cmd.Parameters.Add("@ServiceInstanceID", SqlDbType.UniqueIdentifier).Value = serviceInstanceId;

                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Null is returned when Claimed is 0. In that case the ExecutionID column
                        // holds a generated id that was never inserted, so it is not read.
                        if (!dr.Read() || !dr.GetBoolean(0)) return null;
                        return new AgentExecutionStart
                        {
                            ExecutionId = dr.GetGuid(1),
                            StartDateUtc = dr.GetDateTime(2),
                            TriggerType = (AgentTriggerType)Convert.ToByte(dr.GetValue(3))
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Records a successful run in one ReadCommitted transaction: findings with their
        /// notifications, then action proposals, then the execution and instance updates. An
        /// exception before Commit leaves none of it saved, because disposing an uncommitted
        /// SqlTransaction rolls it back.
        /// </summary>
        public void Complete(Guid executionId, AgentRuntimeItem item, AgentResult result, long durationMs)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (result == null) throw new ArgumentNullException(nameof(result));

            // Recipients are resolved once, before the connection opens, and reused for every
            // finding.
            IReadOnlyList<AgentRecipient> recipients = _recipientResolver == null
                ? new AgentRecipient[0]
                : _recipientResolver.ResolveRecipients(item);

            using (SqlConnection cn = _connectionFactory.Create())
            {
                cn.Open();
                using (SqlTransaction tx = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    // Each finding is upserted first because the returned state (its id and
                    // whether it was inactive) drives the notification step. A null finding, or
                    // one without a fingerprint, yields null state, and EnsureNotification then
                    // skips it.
                    foreach (AgentFinding finding in result.Findings)
                    {
                        FindingPersistState state = UpsertFinding(cn, tx, executionId, item, finding);
                        EnsureNotification(cn, tx, item, state, finding, recipients);
                    }

                    // Actions are stored after all findings, inside the same transaction.
                    foreach (AgentActionProposal action in result.Actions)
                        PersistActionProposal(cn, tx, item, action);

                    // Sets execution status 3, records the metrics and stamps LastRunDate.
                    // NextRunDate was already advanced by TryStart and is left unchanged here.
                    const string sql = @"
UPDATE [Agent].[AgentExecution]
   SET [EndDate]=SYSUTCDATETIME(), [ExecutionStatus]=3, [DurationMs]=@DurationMs,
       [RowsRead]=@RowsRead, [FindingsCount]=@FindingsCount, [DatabaseTimeMs]=@DatabaseTimeMs
 WHERE [GExecutionID]=@ExecutionID;
UPDATE [Agent].[AgentInstance]
   SET [LastRunDate]=SYSUTCDATETIME(), [ModifiedDate]=SYSUTCDATETIME()
 WHERE [GAgentInstanceID]=@InstanceID;";

                    using (SqlCommand cmd = new SqlCommand(sql, cn, tx))
                    {
                        cmd.Parameters.Add("@DurationMs", SqlDbType.BigInt).Value = durationMs;
                        // Missing metrics are stored as zero rather than NULL. FindingsCount is
                        // the size of the whole list, including items that UpsertFinding returned
                        // null for.
                        cmd.Parameters.Add("@RowsRead", SqlDbType.Int).Value = result.Metrics?.RowsRead ?? 0;
                        cmd.Parameters.Add("@FindingsCount", SqlDbType.Int).Value = result.Findings.Count;
                        cmd.Parameters.Add("@DatabaseTimeMs", SqlDbType.BigInt).Value = result.Metrics?.DatabaseTimeMs ?? 0L;
                        cmd.Parameters.Add("@ExecutionID", SqlDbType.UniqueIdentifier).Value = executionId;
                        cmd.Parameters.Add("@InstanceID", SqlDbType.UniqueIdentifier).Value = item.AgentInstanceId;
                        cmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Records a failed or timed-out run without a transaction and stores no findings or
        /// actions. The instance keeps the NextRunDate that TryStart set.
        /// </summary>
        public void Fail(Guid executionId, AgentRuntimeItem item, Exception exception, long durationMs, bool timedOut)
        {
            using (SqlConnection cn = _connectionFactory.Create())
            {
                const string sql = @"
UPDATE [Agent].[AgentExecution]
   SET [EndDate]=SYSUTCDATETIME(), [ExecutionStatus]=@Status, [DurationMs]=@DurationMs,
       [ErrorCode]=@ErrorCode, [ErrorMessage]=@ErrorMessage
 WHERE [GExecutionID]=@ExecutionID;
UPDATE [Agent].[AgentInstance]
   SET [LastRunDate]=SYSUTCDATETIME(), [ModifiedDate]=SYSUTCDATETIME()
 WHERE [GAgentInstanceID]=@InstanceID;";

                using (SqlCommand cmd = new SqlCommand(sql, cn))
                {
                    cmd.CommandTimeout = 15;
                    // Status 6 is written when timedOut is true and 4 for any other failure.
                    cmd.Parameters.Add("@Status", SqlDbType.TinyInt).Value = timedOut ? (byte)6 : (byte)4;
                    cmd.Parameters.Add("@DurationMs", SqlDbType.BigInt).Value = durationMs;
                    // ErrorCode holds only the exception's type name. The full ToString text,
                    // including the stack trace, goes to the unbounded ErrorMessage column. A null
                    // exception stores fixed placeholder text.
                    cmd.Parameters.Add("@ErrorCode", SqlDbType.VarChar, 100).Value = exception == null ? "Unknown" : exception.GetType().Name;
                    cmd.Parameters.Add("@ErrorMessage", SqlDbType.NVarChar, -1).Value = exception == null ? "Unknown error" : exception.ToString();
                    cmd.Parameters.Add("@ExecutionID", SqlDbType.UniqueIdentifier).Value = executionId;
                    cmd.Parameters.Add("@InstanceID", SqlDbType.UniqueIdentifier).Value = item.AgentInstanceId;
                    cn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts an action proposal unless an open one already matches. Null actions and actions
        /// with a blank ActionType are ignored.
        /// </summary>
        private static void PersistActionProposal(SqlConnection cn, SqlTransaction tx, AgentRuntimeItem item, AgentActionProposal action)
        {
            if (action == null || string.IsNullOrWhiteSpace(action.ActionType))
                return;

            // A match needs the same agent and action type with status 1 or 2, plus either the
            // same finding id or, when the proposal has no finding, an equal payload where NULL
            // and empty compare equal. UPDLOCK with HOLDLOCK keeps that range locked until the
            // transaction ends, so two concurrent Completes can't both insert the same proposal.
            // New rows start at status 1, and NeedApproval adds one approval row in status 1 with
            // no requester.
            const string sql = @"
DECLARE @Existing UNIQUEIDENTIFIER;

SELECT TOP(1) @Existing=a.GActionID
FROM [Agent].[AgentAction] a WITH(UPDLOCK,HOLDLOCK)
WHERE a.[GAgentID]=@AgentID
  AND a.[ActionType]=@ActionType
  AND a.[ActionStatus] IN(1,2)
  AND (
       (@FindingID IS NOT NULL AND a.[GFindingID]=@FindingID)
       OR
       (@FindingID IS NULL AND ISNULL(a.[PayloadJson],N'')=ISNULL(@PayloadJson,N''))
  )
ORDER BY a.[CreatedDate] DESC;

IF @Existing IS NULL
BEGIN
    DECLARE @ActionID UNIQUEIDENTIFIER=NEWID();

    INSERT INTO [Agent].[AgentAction]
    ([GActionID],[GFindingID],[GAgentID],[ActionType],[PayloadJson],[RiskLevel],[NeedApproval],[ActionStatus],[CreatedDate])
    VALUES
    (@ActionID,@FindingID,@AgentID,@ActionType,@PayloadJson,@RiskLevel,@NeedApproval,1,SYSUTCDATETIME());

    IF @NeedApproval=1
    BEGIN
        INSERT INTO [Agent].[ActionApproval]
        ([GApprovalID],[GActionID],[RequestedBy],[RequestedDate],[ApprovalStatus],[Comment])
        VALUES
        (NEWID(),@ActionID,NULL,SYSUTCDATETIME(),1,N'ایجاد خودکار توسط Smart Action Agent - نیازمند تایید کاربر');
    END;
END;";

            using (SqlCommand cmd = new SqlCommand(sql, cn, tx))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@AgentID", SqlDbType.UniqueIdentifier).Value = item.AgentId;
                cmd.Parameters.Add("@FindingID", SqlDbType.UniqueIdentifier).Value = (object)action.FindingId ?? DBNull.Value;
                cmd.Parameters.Add("@ActionType", SqlDbType.VarChar, 100).Value = action.ActionType;
                cmd.Parameters.Add("@PayloadJson", SqlDbType.NVarChar, -1).Value = (object)action.PayloadJson ?? DBNull.Value;
                cmd.Parameters.Add("@RiskLevel", SqlDbType.TinyInt).Value = action.RiskLevel;
                cmd.Parameters.Add("@NeedApproval", SqlDbType.Bit).Value = action.NeedApproval;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts or refreshes a finding keyed by instance and fingerprint. It reports the
        /// finding's id, whether the row was created, and whether its status was something other
        /// than 1 before this run.
        /// </summary>
        private static FindingPersistState UpsertFinding(SqlConnection cn, SqlTransaction tx, Guid executionId, AgentRuntimeItem item, AgentFinding finding)
        {
            if (finding == null || string.IsNullOrWhiteSpace(finding.Fingerprint))
                return null;

            // An existing row is repointed to this execution and its details are replaced. Its
            // OccurrenceCount goes up by one, its status is forced back to 1 and ResolvedDate is
            // cleared. A new row starts with a count of 1 and first and last seen both set to the
            // detected date. For example, a resolved finding seen again returns IsNew 0 and
            // WasInactive 1, which later reactivates its recipients.
            const string sql = @"
DECLARE @FindingID UNIQUEIDENTIFIER;
DECLARE @WasInactive BIT=0;
DECLARE @IsNew BIT=0;

SELECT TOP(1)
       @FindingID=[GFindingID],
       @WasInactive=CASE WHEN [FindingStatus]<>1 THEN 1 ELSE 0 END
FROM [Agent].[AgentFinding] WITH(UPDLOCK,HOLDLOCK)
WHERE [GAgentInstanceID]=@InstanceID AND [Fingerprint]=@Fingerprint;

IF @FindingID IS NOT NULL
BEGIN
    UPDATE [Agent].[AgentFinding]
       SET [GExecutionID]=@ExecutionID,[FindingType]=@FindingType,[Severity]=@Severity,
           [EntityType]=@EntityType,[EntityID]=@EntityID,[Title]=@Title,[Description]=@Description,
           [DataJson]=@DataJson,[LastSeenDate]=@DetectedDate,[OccurrenceCount]=[OccurrenceCount]+1,
           [FindingStatus]=1,[ResolvedDate]=NULL
     WHERE [GFindingID]=@FindingID;
END
ELSE
BEGIN
    SET @FindingID=NEWID();
    SET @IsNew=1;

    INSERT INTO [Agent].[AgentFinding]
    ([GFindingID],[GExecutionID],[GAgentID],[GAgentInstanceID],[FindingType],[Severity],[EntityType],[EntityID],
     [Title],[Description],[DataJson],[Fingerprint],[FindingStatus],[FirstSeenDate],[LastSeenDate],[OccurrenceCount])
    VALUES
    (@FindingID,@ExecutionID,@AgentID,@InstanceID,@FindingType,@Severity,@EntityType,@EntityID,
     @Title,@Description,@DataJson,@Fingerprint,1,@DetectedDate,@DetectedDate,1);
END;

SELECT @FindingID,@IsNew,@WasInactive;";

            using (SqlCommand cmd = new SqlCommand(sql, cn, tx))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@ExecutionID", SqlDbType.UniqueIdentifier).Value = executionId;
                cmd.Parameters.Add("@AgentID", SqlDbType.UniqueIdentifier).Value = item.AgentId;
                cmd.Parameters.Add("@InstanceID", SqlDbType.UniqueIdentifier).Value = item.AgentInstanceId;
                cmd.Parameters.Add("@Fingerprint", SqlDbType.VarChar, 128).Value = finding.Fingerprint;
                // Defaults fill the required columns: a missing type becomes GENERAL and a missing
                // title an empty string, while other optional text is stored as NULL.
                cmd.Parameters.Add("@FindingType", SqlDbType.VarChar, 100).Value = finding.FindingType ?? "GENERAL";
                cmd.Parameters.Add("@Severity", SqlDbType.TinyInt).Value = (byte)finding.Severity;
                cmd.Parameters.Add("@EntityType", SqlDbType.VarChar, 100).Value = (object)finding.EntityType ?? DBNull.Value;
                cmd.Parameters.Add("@EntityID", SqlDbType.NVarChar, 200).Value = (object)finding.EntityId ?? DBNull.Value;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = finding.Title ?? string.Empty;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = (object)finding.Description ?? DBNull.Value;
                cmd.Parameters.Add("@DataJson", SqlDbType.NVarChar, -1).Value = (object)finding.DataJson ?? DBNull.Value;
                // An unset DetectedDate (the DateTime default) is replaced with the current UTC
                // time.
                cmd.Parameters.Add("@DetectedDate", SqlDbType.DateTime2).Value = finding.DetectedDate == default(DateTime) ? DateTime.UtcNow : finding.DetectedDate;

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read()) return null;
                    return new FindingPersistState
                    {
                        FindingId = dr.GetGuid(0),
                        IsNew = dr.GetBoolean(1),
                        WasInactive = dr.GetBoolean(2)
                    };
                }
            }
        }

        /// <summary>
        /// Ensures a finding has one current notification and each eligible recipient has a
        /// recipient row. It queues a delivery when a recipient row is new or the finding came back
        /// from an inactive status.
        /// </summary>
        private static void EnsureNotification(
            SqlConnection cn,
            SqlTransaction tx,
            AgentRuntimeItem item,
            FindingPersistState state,
            AgentFinding finding,
            IReadOnlyList<AgentRecipient> recipients)
        {
            // Nothing is written when there are no recipients, so without a resolver no
            // notification row exists.
            if (state == null || finding == null || recipients == null || recipients.Count == 0)
                return;

            Guid notificationId;

            // Reuses the newest notification for the finding, refreshing its title, message and
            // severity and setting its status back to 1. If none exists, it inserts one with
            // channel 1.
            const string notificationSql = @"
DECLARE @NotificationID UNIQUEIDENTIFIER;

SELECT TOP(1) @NotificationID=[GNotificationID]
FROM [Agent].[Notification] WITH(UPDLOCK,HOLDLOCK)
WHERE [GFindingID]=@FindingID
ORDER BY [CreatedDate] DESC;

IF @NotificationID IS NULL
BEGIN
    SET @NotificationID=NEWID();
    INSERT INTO [Agent].[Notification]
    ([GNotificationID],[GFindingID],[Title],[Message],[Severity],[Channel],[CreatedDate],[NotificationStatus])
    VALUES
    (@NotificationID,@FindingID,@Title,@Message,@Severity,1,SYSUTCDATETIME(),1);
END
ELSE
BEGIN
    UPDATE [Agent].[Notification]
       SET [Title]=@Title,[Message]=@Message,[Severity]=@Severity,[NotificationStatus]=1
     WHERE [GNotificationID]=@NotificationID;
END;

SELECT @NotificationID;";

            using (SqlCommand cmd = new SqlCommand(notificationSql, cn, tx))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@FindingID", SqlDbType.UniqueIdentifier).Value = state.FindingId;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = finding.Title ?? string.Empty;
                cmd.Parameters.Add("@Message", SqlDbType.NVarChar, -1).Value = (object)finding.Description ?? DBNull.Value;
                cmd.Parameters.Add("@Severity", SqlDbType.TinyInt).Value = (byte)finding.Severity;
                // The batch ends by selecting the id, so ExecuteScalar returns it from either
                // branch.
                notificationId = (Guid)cmd.ExecuteScalar();
            }

            // Returns 1 when a delivery should be queued: the recipient row was just inserted, or
            // @Reactivate is set, which also clears read, dismiss and snooze marks. An existing
            // recipient of a still-active finding returns 0, so repeat detections don't queue
            // again.
            const string recipientSql = @"
DECLARE @WasExisting BIT=0;

IF EXISTS
(
    SELECT 1
    FROM [Agent].[NotificationRecipient] WITH(UPDLOCK,HOLDLOCK)
    WHERE [GNotificationID]=@NotificationID AND [GuCode]=@GuCode
)
BEGIN
    SET @WasExisting=1;
    IF @Reactivate=1
    BEGIN
        UPDATE [Agent].[NotificationRecipient]
           SET [IsRead]=0,[ReadDate]=NULL,[IsDismissed]=0,[DismissDate]=NULL,[SnoozeUntil]=NULL
         WHERE [GNotificationID]=@NotificationID AND [GuCode]=@GuCode;
    END
END
ELSE
BEGIN
    INSERT INTO [Agent].[NotificationRecipient]
    ([GNotificationRecipientID],[GNotificationID],[GuCode],[IsRead],[IsDismissed])
    VALUES
    (NEWID(),@NotificationID,@GuCode,0,0);
END;

SELECT CASE WHEN @WasExisting=0 OR @Reactivate=1 THEN 1 ELSE 0 END;";

            foreach (AgentRecipient recipient in recipients)
            {
                // Null recipients and recipients with an empty GuCode are skipped.
                if (recipient == null || recipient.GuCode == Guid.Empty) continue;
                // A minimum severity of 0 is treated as 1. The recipient is skipped when the
                // finding's severity is below the minimum, for example severity 2 against a
                // minimum of 3.
                byte min = recipient.MinimumSeverity < 1 ? (byte)1 : recipient.MinimumSeverity;
                if ((int)finding.Severity < min) continue;

                bool queueDelivery;
                using (SqlCommand cmd = new SqlCommand(recipientSql, cn, tx))
                {
                    cmd.CommandTimeout = 10;
                    cmd.Parameters.Add("@NotificationID", SqlDbType.UniqueIdentifier).Value = notificationId;
                    cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = recipient.GuCode;
                    // WasInactive becomes @Reactivate, so a reopened finding resets each
                    // recipient's read state and queues delivery again.
                    cmd.Parameters.Add("@Reactivate", SqlDbType.Bit).Value = state.WasInactive;
                    queueDelivery = Convert.ToBoolean(cmd.ExecuteScalar());
                }

                if (queueDelivery)
                    QueueTorrevanDelivery(cn, tx, item, notificationId, recipient.GuCode);
            }
        }

        /// <summary>
        /// Creates or resets the per-recipient delivery row that carries the company, financial
        /// year and database name. Items without a database name get no delivery row.
        /// </summary>
        private static void QueueTorrevanDelivery(
            SqlConnection cn,
            SqlTransaction tx,
            AgentRuntimeItem item,
            Guid notificationId,
            Guid guCode)
        {
            if (item == null || string.IsNullOrWhiteSpace(item.DatabaseName))
                return;

            // An existing row for the same notification and recipient gets its context refreshed,
            // its status reset to 1, and its error and delivered date cleared, while AttemptCount
            // keeps its value. New rows start at status 1 with zero attempts.
            const string sql = @"
IF EXISTS
(
    SELECT 1
    FROM [Agent].[NotificationDelivery] WITH(UPDLOCK,HOLDLOCK)
    WHERE [GNotificationID]=@NotificationID AND [GuCode]=@GuCode
)
BEGIN
    UPDATE [Agent].[NotificationDelivery]
       SET [GCompanyID]=@GCompanyID,
           [FinancialYear]=@FinancialYear,
           [DatabaseName]=@DatabaseName,
           [DeliveryStatus]=1,
           [LastError]=NULL,
           [DeliveredDate]=NULL
     WHERE [GNotificationID]=@NotificationID AND [GuCode]=@GuCode;
END
ELSE
BEGIN
    INSERT INTO [Agent].[NotificationDelivery]
    ([GNotificationDeliveryID],[GNotificationID],[GuCode],[GCompanyID],[FinancialYear],[DatabaseName],
     [DeliveryStatus],[AttemptCount],[CreatedDate])
    VALUES
    (NEWID(),@NotificationID,@GuCode,@GCompanyID,@FinancialYear,@DatabaseName,1,0,SYSUTCDATETIME());
END;";

            using (SqlCommand cmd = new SqlCommand(sql, cn, tx))
            {
                cmd.CommandTimeout = 10;
                cmd.Parameters.Add("@NotificationID", SqlDbType.UniqueIdentifier).Value = notificationId;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)item.GCompanyId ?? DBNull.Value;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = item.FinancialYear;
                cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = item.DatabaseName;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Carries UpsertFinding's output for one finding to EnsureNotification within the same
        /// loop pass.
        /// </summary>
        private sealed class FindingPersistState
        {
            public Guid FindingId { get; set; }
            public bool IsNew { get; set; }
            public bool WasInactive { get; set; }
        }
    }
}
