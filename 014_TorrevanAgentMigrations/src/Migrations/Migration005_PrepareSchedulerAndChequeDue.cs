/*
 * Supplies a SQL script that resets the default schedule, timeout and description of the
 * TREASURY.CHEQUE.DUE agent definition. It then adds two indexes, on AgentInstance and on
 * AgentExecution, and creates each one only when it is missing.
 */
using System;

namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration005_PrepareSchedulerAndChequeDue : MigrationBase
    {
        public override int Version => 5;
        public override string Name => "Prepare scheduler and cheque due agent";
        /// <summary>
        /// The UPDATE has no guard. It changes only the row whose AgentCode matches, so it does
        /// nothing if that row is absent. Running it again writes the same values and refreshes
        /// ModifiedDate. Both index steps need their tables to exist already, because CREATE INDEX
        /// fails on a NULL OBJECT_ID.
        /// </summary>
        public override string Sql => @"
UPDATE [Agent].[AgentDefinition]
   SET [DefaultSchedule]='00:30:00',
       [DefaultTimeoutSeconds]=30,
       [AgentDescription]=N'چک‌های دریافتی نزد صندوق را در بازه سررسید تعیین‌شده کنترل می‌کند و چک‌های نزدیک سررسید یا سررسید گذشته را به‌صورت Finding ثبت می‌کند.',
       [ModifiedDate]=SYSUTCDATETIME()
 WHERE [AgentCode]='TREASURY.CHEQUE.DUE';

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes WHERE [name]=N'IX_AgentInstance_Scheduler'
      AND [object_id]=OBJECT_ID(N'[Agent].[AgentInstance]')
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_AgentInstance_Scheduler]
    ON [Agent].[AgentInstance] ([IsEnabled],[LocalEnabled],[RemoteEnabled],[NextRunDate],[Priority])
    INCLUDE ([GAgentID],[GCompanyID],[CompanyID],[FinancialYear],[DatabaseName],[ConfigJson]);
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes WHERE [name]=N'IX_AgentExecution_RunningInstance'
      AND [object_id]=OBJECT_ID(N'[Agent].[AgentExecution]')
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_AgentExecution_RunningInstance]
    ON [Agent].[AgentExecution] ([GAgentInstanceID],[ExecutionStatus],[StartDate]);
END;";
    }
}
