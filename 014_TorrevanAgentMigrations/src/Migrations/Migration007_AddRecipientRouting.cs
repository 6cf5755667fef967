/*
 * Supplies a SQL script that creates [Agent].[RecipientRule], which links a user GuCode to an
 * agent code or a category code with an allow flag and a priority. It adds two indexes on that
 * table, one led by the match columns and one led by GuCode. It also adds indexes to Notification
 * and NotificationRecipient, which this script does not create, so those tables must exist or
 * CREATE INDEX fails. Each step first checks whether its object exists.
 */
using System;

namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration007_AddRecipientRouting : MigrationBase
    {
        public override int Version => 7;
        public override string Name => "Add per-user recipient routing and notification pipeline";

        /// <summary>
        /// CK_RecipientRule_Target rejects a row in which AgentCode and CategoryCode are both NULL.
        /// GCompanyID and FinancialYear may be NULL. Priority defaults to 50 and is stored
        /// descending in the resolve index. UX_Notification_Finding is filtered to non-NULL
        /// GFindingID, so any number of notifications can lack a finding while each finding can
        /// have at most one notification. Creating this index fails if duplicate GFindingID values
        /// already exist.
        /// </summary>
        public override string Sql => @"
IF OBJECT_ID(N'[Agent].[RecipientRule]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[RecipientRule]
    (
        [GRecipientRuleID] UNIQUEIDENTIFIER NOT NULL
            CONSTRAINT [DF_RecipientRule_ID] DEFAULT (NEWID()),

        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [FinancialYear] INT NULL,

        [AgentCode] VARCHAR(100) NULL,
        [CategoryCode] VARCHAR(50) NULL,

        [GuCode] UNIQUEIDENTIFIER NOT NULL,

        [IsAllowed] BIT NOT NULL
            CONSTRAINT [DF_RecipientRule_IsAllowed] DEFAULT (1),

        [Priority] SMALLINT NOT NULL
            CONSTRAINT [DF_RecipientRule_Priority] DEFAULT (50),

        [IsEnabled] BIT NOT NULL
            CONSTRAINT [DF_RecipientRule_IsEnabled] DEFAULT (1),

        [Notes] NVARCHAR(500) NULL,
        [CreatedBy] UNIQUEIDENTIFIER NULL,
        [CreatedDate] DATETIME2(0) NOT NULL
            CONSTRAINT [DF_RecipientRule_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [ModifiedDate] DATETIME2(0) NULL,

        CONSTRAINT [PK_RecipientRule]
            PRIMARY KEY CLUSTERED ([GRecipientRuleID]),

        CONSTRAINT [CK_RecipientRule_Target]
            CHECK ([AgentCode] IS NOT NULL OR [CategoryCode] IS NOT NULL)
    );
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[RecipientRule]')
      AND [name]=N'IX_RecipientRule_Resolve'
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_RecipientRule_Resolve]
        ON [Agent].[RecipientRule]
        ([IsEnabled],[AgentCode],[CategoryCode],[GCompanyID],[FinancialYear],[Priority] DESC)
        INCLUDE ([GuCode],[IsAllowed]);
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[RecipientRule]')
      AND [name]=N'IX_RecipientRule_User'
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_RecipientRule_User]
        ON [Agent].[RecipientRule]([GuCode],[IsEnabled])
        INCLUDE ([AgentCode],[CategoryCode],[GCompanyID],[FinancialYear],[IsAllowed],[Priority]);
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[Notification]')
      AND [name]=N'UX_Notification_Finding'
)
BEGIN
    CREATE UNIQUE NONCLUSTERED INDEX [UX_Notification_Finding]
        ON [Agent].[Notification]([GFindingID])
        WHERE [GFindingID] IS NOT NULL;
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id]=OBJECT_ID(N'[Agent].[NotificationRecipient]')
      AND [name]=N'IX_NotificationRecipient_UserInbox'
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_NotificationRecipient_UserInbox]
        ON [Agent].[NotificationRecipient]
        ([GuCode],[IsDismissed],[IsRead],[SnoozeUntil])
        INCLUDE ([GNotificationID],[ReadDate],[DismissDate]);
END;
";
    }
}
