/*
 * Supplies a SQL script that adds read, dismiss and snooze state columns to [Agent].[AgentFinding]
 * and then an inbox index that uses them. COL_LENGTH and sys.indexes checks skip any column or
 * index that is already present, so a rerun changes nothing.
 */
using System;

namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration006_AddFindingInteractionState : MigrationBase
    {
        public override int Version => 6;
        public override string Name => "Add finding interaction state and run-now support";

        /// <summary>
        /// Existing rows receive 0 in the new NOT NULL bit columns, so current findings start
        /// unread and undismissed. ReadDate, DismissDate and SnoozeUntil are nullable and stay NULL
        /// until they are set. The index must run after the column steps because it names
        /// IsDismissed, SnoozeUntil and IsRead. It orders LastSeenDate newest first within each key
        /// prefix.
        /// </summary>
        public override string Sql => @"
IF COL_LENGTH(N'Agent.AgentFinding', N'IsRead') IS NULL
BEGIN
    ALTER TABLE [Agent].[AgentFinding]
        ADD [IsRead] BIT NOT NULL CONSTRAINT [DF_AgentFinding_IsRead] DEFAULT (0) WITH VALUES;
END;

IF COL_LENGTH(N'Agent.AgentFinding', N'ReadDate') IS NULL
BEGIN
    ALTER TABLE [Agent].[AgentFinding] ADD [ReadDate] DATETIME2(0) NULL;
END;

IF COL_LENGTH(N'Agent.AgentFinding', N'IsDismissed') IS NULL
BEGIN
    ALTER TABLE [Agent].[AgentFinding]
        ADD [IsDismissed] BIT NOT NULL CONSTRAINT [DF_AgentFinding_IsDismissed] DEFAULT (0) WITH VALUES;
END;

IF COL_LENGTH(N'Agent.AgentFinding', N'DismissDate') IS NULL
BEGIN
    ALTER TABLE [Agent].[AgentFinding] ADD [DismissDate] DATETIME2(0) NULL;
END;

IF COL_LENGTH(N'Agent.AgentFinding', N'SnoozeUntil') IS NULL
BEGIN
    ALTER TABLE [Agent].[AgentFinding] ADD [SnoozeUntil] DATETIME2(0) NULL;
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [object_id] = OBJECT_ID(N'[Agent].[AgentFinding]')
      AND [name] = N'IX_AgentFinding_Inbox'
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_AgentFinding_Inbox]
        ON [Agent].[AgentFinding]([GAgentInstanceID],[FindingStatus],[IsDismissed],[SnoozeUntil],[LastSeenDate] DESC)
        INCLUDE ([Severity],[IsRead],[Title],[EntityType],[EntityID]);
END;
";
    }
}
