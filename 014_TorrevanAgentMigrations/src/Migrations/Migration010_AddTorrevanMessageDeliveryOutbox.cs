/*
 * Creates the Agent.NotificationDelivery table as migration version 10. The table holds one row
 * per notification and recipient, with delivery status, attempt count, timestamps and last error,
 * and it gets two indexes. The table and each index are created only when the catalog shows them
 * absent.
 */
namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration010_AddTorrevanMessageDeliveryOutbox
        : MigrationBase
    {
        public override int Version
        {
            get { return 10; }
        }

        public override string Name
        {
            get { return "Add Torrevan cartable notification delivery outbox"; }
        }

        public override string Sql
        {
            get
            {
                // Each statement first checks OBJECT_ID or sys.indexes, so a rerun on a database
                // that already has the table or an index skips that part instead of failing. New
                // rows get a generated ID, DeliveryStatus 1, AttemptCount 0 and a UTC CreatedDate
                // unless the insert supplies them. The unique index allows one row per
                // GNotificationID and GuCode pair, so a second insert for the same pair fails. The
                // pending index is keyed by status and dates and includes the other read columns,
                // so a query filtering on those can be answered from the index alone.
                return @"
IF OBJECT_ID(N'[Agent].[NotificationDelivery]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[NotificationDelivery]
    (
        [GNotificationDeliveryID] UNIQUEIDENTIFIER NOT NULL
            CONSTRAINT [DF_NotificationDelivery_ID] DEFAULT (NEWID()),
        [GNotificationID] UNIQUEIDENTIFIER NOT NULL,
        [GuCode] UNIQUEIDENTIFIER NOT NULL,
        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [FinancialYear] INT NOT NULL,
        [DatabaseName] NVARCHAR(128) NOT NULL,
        [DeliveryStatus] TINYINT NOT NULL
            CONSTRAINT [DF_NotificationDelivery_Status] DEFAULT (1),
        [AttemptCount] INT NOT NULL
            CONSTRAINT [DF_NotificationDelivery_AttemptCount] DEFAULT (0),
        [CreatedDate] DATETIME2(0) NOT NULL
            CONSTRAINT [DF_NotificationDelivery_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [LastAttemptDate] DATETIME2(0) NULL,
        [DeliveredDate] DATETIME2(0) NULL,
        [LastError] NVARCHAR(2000) NULL,
        CONSTRAINT [PK_NotificationDelivery]
            PRIMARY KEY CLUSTERED ([GNotificationDeliveryID])
    );
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[NotificationDelivery]')
      AND [name]=N'UX_NotificationDelivery_Recipient'
)
BEGIN
    CREATE UNIQUE NONCLUSTERED INDEX [UX_NotificationDelivery_Recipient]
        ON [Agent].[NotificationDelivery]([GNotificationID],[GuCode]);
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[NotificationDelivery]')
      AND [name]=N'IX_NotificationDelivery_Pending'
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_NotificationDelivery_Pending]
        ON [Agent].[NotificationDelivery]([DeliveryStatus],[LastAttemptDate],[CreatedDate])
        INCLUDE ([GNotificationID],[GuCode],[GCompanyID],[FinancialYear],[DatabaseName],[AttemptCount]);
END;
";
            }
        }
    }
}
