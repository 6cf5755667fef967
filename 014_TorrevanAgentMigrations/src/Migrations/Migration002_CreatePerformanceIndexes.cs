/*
 * Defines schema version 2 as a migration whose SQL adds seven nonclustered indexes to tables in
 * the Agent schema. Each index is created only if no index of that name exists on its table, so
 * running the script again skips indexes already there instead of failing.
 */
using System;

namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration002_CreatePerformanceIndexes : MigrationBase
    {
        public override int Version => 2;
        public override string Name => "Create Agent performance indexes";

        /// <summary>
        /// Each guard matches only the table's object id and the index name, so an existing index
        /// with the same name but different columns is left unchanged. Key columns serve filtering
        /// and sorting; DESC on date keys stores the newest rows first. INCLUDE columns are kept
        /// only at the index leaf, so a query that reads just those columns can be answered from
        /// the index alone, without lookups into the base table.
        /// </summary>
        public override string Sql => @"
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[AgentInstance]') AND name = N'IX_AgentInstance_EnabledNextRun')
    CREATE NONCLUSTERED INDEX [IX_AgentInstance_EnabledNextRun]
    ON [Agent].[AgentInstance] ([IsEnabled], [RemoteEnabled], [NextRunDate])
    INCLUDE ([GAgentID], [DatabaseName], [FinancialYear], [Priority]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[AgentExecution]') AND name = N'IX_AgentExecution_Instance_StartDate')
    CREATE NONCLUSTERED INDEX [IX_AgentExecution_Instance_StartDate]
    ON [Agent].[AgentExecution] ([GAgentInstanceID], [StartDate] DESC)
    INCLUDE ([ExecutionStatus], [DurationMs], [FindingsCount]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[AgentExecution]') AND name = N'IX_AgentExecution_Status_QueueDate')
    CREATE NONCLUSTERED INDEX [IX_AgentExecution_Status_QueueDate]
    ON [Agent].[AgentExecution] ([ExecutionStatus], [QueueDate]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[AgentFinding]') AND name = N'IX_AgentFinding_Status_LastSeen')
    CREATE NONCLUSTERED INDEX [IX_AgentFinding_Status_LastSeen]
    ON [Agent].[AgentFinding] ([FindingStatus], [LastSeenDate] DESC)
    INCLUDE ([GAgentID], [GAgentInstanceID], [Severity], [Title], [EntityType], [EntityID]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[NotificationRecipient]') AND name = N'IX_NotificationRecipient_UserUnread')
    CREATE NONCLUSTERED INDEX [IX_NotificationRecipient_UserUnread]
    ON [Agent].[NotificationRecipient] ([GuCode], [IsRead], [IsDismissed])
    INCLUDE ([GNotificationID], [SnoozeUntil]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[RemotePolicy]') AND name = N'IX_RemotePolicy_Version')
    CREATE NONCLUSTERED INDEX [IX_RemotePolicy_Version]
    ON [Agent].[RemotePolicy] ([PolicyVersion] DESC)
    INCLUDE ([GAgentID], [GCompanyID], [IsEnabled], [IsForceDisabled], [ExpireDate]);

IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE object_id = OBJECT_ID(N'[Agent].[AuditLog]') AND name = N'IX_AuditLog_EventDate')
    CREATE NONCLUSTERED INDEX [IX_AuditLog_EventDate]
    ON [Agent].[AuditLog] ([EventDate] DESC)
    INCLUDE ([EventType], [GAgentID], [GAgentInstanceID], [Source], [UserID]);";
    }
}
