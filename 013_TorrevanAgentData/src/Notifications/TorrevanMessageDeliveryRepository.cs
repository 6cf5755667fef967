/*
 * Moves notifications from the agent database's delivery outbox into cartable tables in company
 * databases. A caller reads a batch with GetPending and passes each item to DeliverToTorrevan. It
 * then records the outcome with MarkDelivered or MarkFailed; this class does not run that loop
 * itself. _agentDbFactory serves the outbox reads and status updates, and _erpFactory serves the
 * cartable writes. The status constants and MaxAttempts tie the retry filter in GetPending to the
 * counters that the Mark methods increase.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Torrevan.Agent.Data.Notifications
{
    /// <summary>
    /// Reads the agent database's delivery outbox and writes each message into the user's cartable
    /// in the company database the delivery names.
    /// </summary>
    public sealed class TorrevanMessageDeliveryRepository
    {
        /// <summary>
        /// Values stored in DeliveryStatus; GetPending selects status 1, and status 3 only under
        /// the retry rules, while status 2 rows are never selected again.
        /// </summary>
        private const byte PendingStatus = 1;
        private const byte DeliveredStatus = 2;
        private const byte FailedStatus = 3;
        /// <summary>
        /// A failed row is retried while AttemptCount is below this, so a row with 4 attempts is
        /// picked and one with 5 is not.
        /// </summary>
        private const int MaxAttempts = 5;

        /// <summary>
        /// Agent database connections for the outbox; _erpFactory connections are switched to each
        /// delivery's database before use.
        /// </summary>
        private readonly ISqlConnectionFactory _agentDbFactory;
        private readonly ISqlConnectionFactory _erpFactory;

        public TorrevanMessageDeliveryRepository(
            ISqlConnectionFactory agentDbFactory,
            ISqlConnectionFactory erpFactory)
        {
            _agentDbFactory = agentDbFactory ?? throw new ArgumentNullException("agentDbFactory");
            _erpFactory = erpFactory ?? throw new ArgumentNullException("erpFactory");
        }

        /// <summary>
        /// Pending deliveries first, then failed ones under the attempt limit whose last attempt is
        /// at least five minutes old.
        /// </summary>
        public IReadOnlyList<TorrevanMessageDeliveryItem> GetPending(int maxCount)
        {
            var result = new List<TorrevanMessageDeliveryItem>();
            // A zero or negative limit returns an empty list without opening a connection.
            if (maxCount < 1) return result;

            // ORDER BY DeliveryStatus puts status 1 before status 3, oldest first within each. A
            // row that failed at 12:00 becomes eligible again only after 12:05.
            using (var connection = _agentDbFactory.Create())
            using (var command = new SqlCommand(@"
SELECT TOP(@MaxCount)
       d.[GNotificationDeliveryID],d.[GNotificationID],d.[GuCode],d.[GCompanyID],d.[FinancialYear],d.[DatabaseName],
       n.[Title],n.[Message],n.[Severity],d.[AttemptCount]
FROM [Agent].[NotificationDelivery] d WITH(NOLOCK)
INNER JOIN [Agent].[Notification] n WITH(NOLOCK)
    ON n.[GNotificationID]=d.[GNotificationID]
WHERE
(
    d.[DeliveryStatus]=@PendingStatus
    OR
    (
        d.[DeliveryStatus]=@FailedStatus
        AND d.[AttemptCount]<@MaxAttempts
        AND (d.[LastAttemptDate] IS NULL OR d.[LastAttemptDate]<DATEADD(MINUTE,-5,SYSUTCDATETIME()))
    )
)
ORDER BY d.[DeliveryStatus],d.[CreatedDate];", connection))
            {
                command.CommandTimeout = 15;
                command.Parameters.Add("@MaxCount", SqlDbType.Int).Value = maxCount;
                command.Parameters.Add("@PendingStatus", SqlDbType.TinyInt).Value = PendingStatus;
                command.Parameters.Add("@FailedStatus", SqlDbType.TinyInt).Value = FailedStatus;
                command.Parameters.Add("@MaxAttempts", SqlDbType.Int).Value = MaxAttempts;

                connection.Open();

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinals follow the SELECT list. GetByte requires Severity to be a
                        // tinyint column, and GetInt32 requires int for FinancialYear and
                        // AttemptCount.
                        result.Add(new TorrevanMessageDeliveryItem
                        {
                            DeliveryId = reader.GetGuid(0),
                            NotificationId = reader.GetGuid(1),
                            GuCode = reader.GetGuid(2),
                            GCompanyId = reader.IsDBNull(3) ? (Guid?)null : reader.GetGuid(3),
                            FinancialYear = reader.GetInt32(4),
                            DatabaseName = reader.GetString(5),
                            Title = reader.GetString(6),
                            Message = reader.IsDBNull(7) ? null : reader.GetString(7),
                            Severity = reader.GetByte(8),
                            AttemptCount = reader.GetInt32(9)
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes one cartable message for the user into the delivery's company database, keyed by
        /// the delivery id; a requeued delivery brings that message back unread with the current text.
        /// </summary>
        public void DeliverToTorrevan(TorrevanMessageDeliveryItem item)
        {
            // Both checks run before any connection is opened; a blank or whitespace database name
            // throws instead of writing to the factory's default database.
            if (item == null) throw new ArgumentNullException("item");
            if (string.IsNullOrWhiteSpace(item.DatabaseName))
                throw new InvalidOperationException("Delivery " + item.DeliveryId + " has no database name.");

            // The script first creates the table and its user index in that database if they are
            // missing, then upserts by GMessageID. Because the key is the delivery id, delivering
            // the same item twice leaves one row. The second write resets IsRead, ReadDate and
            // CreatedDate.
            using (var connection = _erpFactory.Create())
            using (var command = new SqlCommand(@"
IF OBJECT_ID(N'[dbo].[AgentCartableMessage]', N'U') IS NULL
BEGIN
    CREATE TABLE [dbo].[AgentCartableMessage]
    (
        [GMessageID] UNIQUEIDENTIFIER NOT NULL,
        [GNotificationID] UNIQUEIDENTIFIER NOT NULL,
        [GuCode] UNIQUEIDENTIFIER NOT NULL,
        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [FinancialYear] INT NOT NULL,
        [Title] NVARCHAR(500) NOT NULL,
        [Message] NVARCHAR(MAX) NULL,
        [Severity] TINYINT NOT NULL,
        [IsRead] BIT NOT NULL CONSTRAINT [DF_AgentCartableMessage_IsRead] DEFAULT (0),
        [ReadDate] DATETIME2(0) NULL,
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AgentCartableMessage_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        CONSTRAINT [PK_AgentCartableMessage] PRIMARY KEY CLUSTERED ([GMessageID])
    );

    CREATE NONCLUSTERED INDEX [IX_AgentCartableMessage_User]
        ON [dbo].[AgentCartableMessage]([GuCode],[IsRead],[CreatedDate]);
END;

IF EXISTS(SELECT 1 FROM [dbo].[AgentCartableMessage] WHERE [GMessageID]=@DeliveryID)
BEGIN
    UPDATE [dbo].[AgentCartableMessage]
       SET [Title]=@Title,[Message]=@Message,[Severity]=@Severity,[IsRead]=0,[ReadDate]=NULL,[CreatedDate]=SYSUTCDATETIME()
     WHERE [GMessageID]=@DeliveryID;
END
ELSE
BEGIN
    INSERT INTO [dbo].[AgentCartableMessage]
    ([GMessageID],[GNotificationID],[GuCode],[GCompanyID],[FinancialYear],[Title],[Message],[Severity],[IsRead],[CreatedDate])
    VALUES
    (@DeliveryID,@NotificationID,@GuCode,@GCompanyID,@FinancialYear,@Title,@Message,@Severity,0,SYSUTCDATETIME());
END;", connection))
            {
                command.CommandTimeout = 15;
                command.Parameters.Add("@DeliveryID", SqlDbType.UniqueIdentifier).Value = item.DeliveryId;
                command.Parameters.Add("@NotificationID", SqlDbType.UniqueIdentifier).Value = item.NotificationId;
                command.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = item.GuCode;
                // A null company id is stored as NULL; the column allows it.
                command.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value = (object)item.GCompanyId ?? DBNull.Value;
                command.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = item.FinancialYear;
                // The Title column is NOT NULL, so a null title is written as an empty string;
                // size 500 matches the column.
                command.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = item.Title ?? string.Empty;
                // Size -1 maps the parameter to NVARCHAR(MAX), matching the Message column.
                command.Parameters.Add("@Message", SqlDbType.NVarChar, -1).Value = (object)item.Message ?? DBNull.Value;
                command.Parameters.Add("@Severity", SqlDbType.TinyInt).Value = item.Severity;

                connection.Open();
                // Switches the opened connection to the delivery's database, so both the create
                // and the upsert run there; the name is trimmed first.
                connection.ChangeDatabase(item.DatabaseName.Trim());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Also increases AttemptCount and clears LastError, so the counter covers the successful
        /// attempt too; status 2 takes the row out of GetPending.
        /// </summary>
        public void MarkDelivered(Guid deliveryId)
        {
            using (var connection = _agentDbFactory.Create())
            using (var command = new SqlCommand(@"
UPDATE [Agent].[NotificationDelivery]
   SET [DeliveryStatus]=@DeliveredStatus,
       [AttemptCount]=[AttemptCount]+1,
       [LastAttemptDate]=SYSUTCDATETIME(),
       [DeliveredDate]=SYSUTCDATETIME(),
       [LastError]=NULL
 WHERE [GNotificationDeliveryID]=@DeliveryID;", connection))
            {
                command.CommandTimeout = 10;
                command.Parameters.Add("@DeliveryID", SqlDbType.UniqueIdentifier).Value = deliveryId;
                command.Parameters.Add("@DeliveredStatus", SqlDbType.TinyInt).Value = DeliveredStatus;

                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The error is cut to the 2000 characters the outbox keeps.
        /// </summary>
        public void MarkFailed(Guid deliveryId, string error)
        {
            // Null or empty becomes NULL; for example, a 2500-character error keeps its first 2000
            // characters.
            var text = string.IsNullOrEmpty(error) ? null : error.Length > 2000 ? error.Substring(0, 2000) : error;

            // Raising AttemptCount and stamping LastAttemptDate drive the five-minute wait and the
            // attempt limit in GetPending; after the fifth failure AttemptCount is 5 and the row
            // is no longer picked.
            using (var connection = _agentDbFactory.Create())
            using (var command = new SqlCommand(@"
UPDATE [Agent].[NotificationDelivery]
   SET [DeliveryStatus]=@FailedStatus,
       [AttemptCount]=[AttemptCount]+1,
       [LastAttemptDate]=SYSUTCDATETIME(),
       [LastError]=@LastError
 WHERE [GNotificationDeliveryID]=@DeliveryID;", connection))
            {
                command.CommandTimeout = 10;
                command.Parameters.Add("@DeliveryID", SqlDbType.UniqueIdentifier).Value = deliveryId;
                command.Parameters.Add("@FailedStatus", SqlDbType.TinyInt).Value = FailedStatus;
                command.Parameters.Add("@LastError", SqlDbType.NVarChar, 2000).Value = (object)text ?? DBNull.Value;

                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }
}
