/*
 * Reads and updates one user's notification inbox in the agent database. GetInbox and
 * GetUnreadCount share ScopeFilter and AddScopeParameters. Because of this, a row is listed and
 * counted only when it is not dismissed, is not snoozed, belongs to an open finding, and matches
 * the given database, year and optional company. MarkRead, Dismiss and Snooze all run through
 * Execute, which binds the recipient id together with the user code. Each UPDATE matches on both,
 * so a row changes only when it belongs to that user code. Every call opens and disposes its own
 * connection from the factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Notifications;

namespace Torrevan.Agent.Data.Notifications
{
    /// <summary>
    /// One user's notification inbox: the NotificationRecipient rows of that user, joined through
    /// the notification's finding to the agent instance of the company, year and database asked for.
    /// </summary>
    public sealed class AgentNotificationRepository : IAgentNotificationRepository
    {
        /// <summary>
        /// Each method asks this factory for a fresh connection and disposes it before returning.
        /// </summary>
        private readonly ISqlConnectionFactory _connectionFactory;

        public AgentNotificationRepository(ISqlConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException("connectionFactory");
        }

        /// <summary>
        /// Dismissed rows and rows snoozed into the future are left out, as are notifications of
        /// resolved findings or findings dismissed in the agent center. Unread rows come first, then
        /// higher severity, then the newest.
        /// </summary>
        public IReadOnlyList<NotificationInboxItem> GetInbox(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName, bool includeRead, int maxCount)
        {
            // Clamps the row limit so TOP always gets 1 to 2000; for example 0 becomes 1 and 5000
            // becomes 2000.
            if (maxCount < 1) maxCount = 1;
            if (maxCount > 2000) maxCount = 2000;

            // ScopeFilter is itself a constant, so the whole statement is fixed text and every
            // value arrives as a parameter. With @IncludeRead=0 only unread rows are returned.
            const string sql = @"
SELECT TOP (@MaxCount)
       nr.[GNotificationRecipientID], n.[GNotificationID], n.[GFindingID], d.[AgentCode], d.[AgentName], d.[CategoryCode],
       n.[Title], n.[Message], n.[Severity], n.[CreatedDate], nr.[IsRead], nr.[ReadDate], nr.[IsDismissed], nr.[SnoozeUntil],
       i.[DatabaseName], i.[FinancialYear]
FROM [Agent].[NotificationRecipient] nr
INNER JOIN [Agent].[Notification] n ON n.[GNotificationID]=nr.[GNotificationID]
INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
INNER JOIN [Agent].[AgentDefinition] d ON d.[GAgentID]=f.[GAgentID]
WHERE nr.[GuCode]=@GuCode" + ScopeFilter + @"
  AND (@IncludeRead=1 OR nr.[IsRead]=0)
ORDER BY CASE WHEN nr.[IsRead]=0 THEN 0 ELSE 1 END, n.[Severity] DESC, n.[CreatedDate] DESC;";

            var items = new List<NotificationInboxItem>();
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Kept short because this query serves an interactive inbox.
                cmd.CommandTimeout = 15;
                AddScopeParameters(cmd, guCode, gCompanyId, financialYear, databaseName);
                cmd.Parameters.Add("@IncludeRead", SqlDbType.Bit).Value = includeRead;
                cmd.Parameters.Add("@MaxCount", SqlDbType.Int).Value = maxCount;
                conn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Ordinals follow the SELECT list order, so reordering the columns means
                        // updating these indexes. Title and DatabaseName are read without a null
                        // check and throw on NULL. Severity and the flags go through Convert, so
                        // any numeric or bit column type converts.
                        items.Add(new NotificationInboxItem
                        {
                            NotificationRecipientId = dr.GetGuid(0),
                            NotificationId = dr.GetGuid(1),
                            FindingId = dr.IsDBNull(2) ? (Guid?)null : dr.GetGuid(2),
                            AgentCode = dr.IsDBNull(3) ? null : dr.GetString(3),
                            AgentName = dr.IsDBNull(4) ? null : dr.GetString(4),
                            CategoryCode = dr.IsDBNull(5) ? null : dr.GetString(5),
                            Title = dr.GetString(6),
                            Message = dr.IsDBNull(7) ? null : dr.GetString(7),
                            Severity = Convert.ToByte(dr.GetValue(8)),
                            CreatedDate = dr.GetDateTime(9),
                            IsRead = Convert.ToBoolean(dr.GetValue(10)),
                            ReadDate = dr.IsDBNull(11) ? (DateTime?)null : dr.GetDateTime(11),
                            IsDismissed = Convert.ToBoolean(dr.GetValue(12)),
                            SnoozeUntil = dr.IsDBNull(13) ? (DateTime?)null : dr.GetDateTime(13),
                            DatabaseName = dr.GetString(14),
                            FinancialYear = dr.GetInt32(15)
                        });
                    }
                }
            }
            // An empty list, not null, when nothing matches.
            return items;
        }

        /// <summary>
        /// Counts the unread rows the inbox would show.
        /// </summary>
        public int GetUnreadCount(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName)
        {
            // Applies the same scope filter as GetInbox but keeps only unread rows and has no TOP.
            // The count can therefore exceed what GetInbox returns under its maxCount.
            const string sql = @"
SELECT COUNT(*)
FROM [Agent].[NotificationRecipient] nr
INNER JOIN [Agent].[Notification] n ON n.[GNotificationID]=nr.[GNotificationID]
INNER JOIN [Agent].[AgentFinding] f ON f.[GFindingID]=n.[GFindingID]
INNER JOIN [Agent].[AgentInstance] i ON i.[GAgentInstanceID]=f.[GAgentInstanceID]
WHERE nr.[GuCode]=@GuCode" + ScopeFilter + @"
  AND nr.[IsRead]=0;";

            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 10;
                AddScopeParameters(cmd, guCode, gCompanyId, financialYear, databaseName);
                conn.Open();
                // COUNT(*) always yields one row, so ExecuteScalar returns a number even when
                // nothing matches.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Marking unread clears ReadDate; marking read again keeps the first ReadDate.
        /// </summary>
        public void MarkRead(Guid notificationRecipientId, Guid guCode, bool isRead)
        {
            // With two read calls in a row, the first sets ReadDate to the current UTC time and
            // COALESCE leaves it unchanged on the second. A call with isRead false sets it to
            // NULL.
            Execute(@"
UPDATE [Agent].[NotificationRecipient]
   SET [IsRead]=@Value,
       [ReadDate]=CASE WHEN @Value=1 THEN COALESCE([ReadDate],SYSUTCDATETIME()) ELSE NULL END
 WHERE [GNotificationRecipientID]=@RecipientID AND [GuCode]=@GuCode;", notificationRecipientId, guCode,
                cmd => cmd.Parameters.Add("@Value", SqlDbType.Bit).Value = isRead);
        }

        /// <summary>
        /// Sets the flag and stamps DismissDate in UTC; ScopeFilter then excludes the row from both
        /// inbox and count.
        /// </summary>
        public void Dismiss(Guid notificationRecipientId, Guid guCode)
        {
            Execute(@"
UPDATE [Agent].[NotificationRecipient]
   SET [IsDismissed]=1, [DismissDate]=SYSUTCDATETIME()
 WHERE [GNotificationRecipientID]=@RecipientID AND [GuCode]=@GuCode;", notificationRecipientId, guCode, null);
        }

        /// <summary>
        /// The row is hidden until snoozeUntilUtc and keeps its read state, so an unread reminder
        /// comes back unread; a null time ends the snooze.
        /// </summary>
        public void Snooze(Guid notificationRecipientId, Guid guCode, DateTime? snoozeUntilUtc)
        {
            // The value is compared with SYSUTCDATETIME in ScopeFilter, so callers pass UTC. A
            // time already past makes the row visible again at once, and the <= test shows it at
            // exactly that moment.
            Execute(@"
UPDATE [Agent].[NotificationRecipient]
   SET [SnoozeUntil]=@SnoozeUntil
 WHERE [GNotificationRecipientID]=@RecipientID AND [GuCode]=@GuCode;", notificationRecipientId, guCode,
                cmd => cmd.Parameters.Add("@SnoozeUntil", SqlDbType.DateTime2).Value = (object)snoozeUntilUtc ?? DBNull.Value);
        }

        /// <summary>
        /// A null company id leaves the company unfiltered; year and database always filter.
        /// </summary>
        private const string ScopeFilter = @"
  AND nr.[IsDismissed]=0
  AND (nr.[SnoozeUntil] IS NULL OR nr.[SnoozeUntil] <= SYSUTCDATETIME())
  AND f.[FindingStatus]<>2 AND f.[IsDismissed]=0
  AND i.[DatabaseName]=@DatabaseName
  AND i.[FinancialYear]=@FinancialYear
  AND (@GCompanyID IS NULL OR i.[GCompanyID]=@GCompanyID)";

        private static void AddScopeParameters(SqlCommand cmd, Guid guCode, Guid? gCompanyId, int financialYear, string databaseName)
        {
            cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
            cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)gCompanyId ?? DBNull.Value;
            cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = financialYear;
            cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value = (databaseName ?? string.Empty).Trim();
        }

        /// <summary>
        /// Shared by the three updates. addParameters adds the parameters specific to each
        /// statement and is null for Dismiss. The affected row count is not read, so an unknown id
        /// changes nothing and raises no error.
        /// </summary>
        private void Execute(string sql, Guid notificationRecipientId, Guid guCode, Action<SqlCommand> addParameters)
        {
            using (SqlConnection conn = _connectionFactory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 15;
                cmd.Parameters.Add("@RecipientID", SqlDbType.UniqueIdentifier).Value = notificationRecipientId;
                cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = guCode;
                if (addParameters != null) addParameters(cmd);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
