/*
 * Creates the core tables of the Agent schema as version 1: agent categories, definitions and
 * per-database instances, remote policies, executions and per-instance state, findings,
 * notifications with their recipients, actions with approvals, user preferences, an audit log and
 * service heartbeats. The runner creates the [Agent] schema before any migration runs, and it runs
 * this SQL as one batch inside its migration transaction. Each CREATE TABLE sits behind an
 * OBJECT_ID check, so a table that already exists is kept as it is and not altered. Tables are
 * created in dependency order, so every foreign key points at a table created earlier in the
 * batch.
 */
namespace Torrevan.Agent.Migrations.Migrations
{
    /// <summary>
    /// The runner stores a SHA-256 hash of Sql for version 1, so once a database has recorded this
    /// version, any change to the Sql text makes later runs fail with a checksum mismatch. Schema
    /// changes should therefore go into a new, higher-numbered migration.
    /// </summary>
    public sealed class Migration001_CreateCoreSchema : MigrationBase
    {
        /// <summary>
        /// This is the lowest version in the catalog, so the runner applies it before every other
        /// migration.
        /// </summary>
        public override int Version => 1;
        /// <summary>
        /// Stored in the VersionName column, which is NVARCHAR(200), so a longer name would not
        /// fit.
        /// </summary>
        public override string Name => "Create core Agent schema";

        /// <summary>
        /// Uniqueness rules: AgentCode is unique, each AgentInstance is unique per GAgentID,
        /// DatabaseName and FinancialYear, findings are deduplicated per GAgentInstanceID and
        /// Fingerprint, and each GuCode may appear once per notification and once per agent
        /// preference. AgentLevel and TriggerType are limited to 1 through 4. GExecutionID and
        /// ServiceInstanceID have no default and must be supplied by the inserting code. Date
        /// defaults use SYSUTCDATETIME, and DATETIME2(0) keeps whole seconds only. GFindingID is
        /// nullable on Notification and on AgentAction, so rows can exist without a finding.
        /// </summary>
        public override string Sql => @"
IF OBJECT_ID(N'[Agent].[AgentCategory]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentCategory]
    (
        [CategoryCode] VARCHAR(50) NOT NULL,
        [CategoryName] NVARCHAR(100) NOT NULL,
        [DisplayOrder] INT NOT NULL CONSTRAINT [DF_AgentCategory_DisplayOrder] DEFAULT (0),
        [IsActive] BIT NOT NULL CONSTRAINT [DF_AgentCategory_IsActive] DEFAULT (1),
        CONSTRAINT [PK_AgentCategory] PRIMARY KEY CLUSTERED ([CategoryCode])
    );
END;

IF OBJECT_ID(N'[Agent].[AgentDefinition]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentDefinition]
    (
        [GAgentID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_AgentDefinition_GAgentID] DEFAULT (NEWID()),
        [AgentCode] VARCHAR(150) NOT NULL,
        [AgentName] NVARCHAR(200) NOT NULL,
        [AgentDescription] NVARCHAR(2000) NULL,
        [CategoryCode] VARCHAR(50) NOT NULL,
        [AgentLevel] TINYINT NOT NULL,
        [TriggerType] TINYINT NOT NULL,
        [DefaultSchedule] VARCHAR(100) NULL,
        [IsSystemAgent] BIT NOT NULL CONSTRAINT [DF_AgentDefinition_IsSystemAgent] DEFAULT (0),
        [IsAIRequired] BIT NOT NULL CONSTRAINT [DF_AgentDefinition_IsAIRequired] DEFAULT (0),
        [CanExecuteAction] BIT NOT NULL CONSTRAINT [DF_AgentDefinition_CanExecuteAction] DEFAULT (0),
        [NeedApproval] BIT NOT NULL CONSTRAINT [DF_AgentDefinition_NeedApproval] DEFAULT (1),
        [MinTorrevanVersion] VARCHAR(30) NULL,
        [AgentVersion] VARCHAR(30) NOT NULL CONSTRAINT [DF_AgentDefinition_AgentVersion] DEFAULT ('1.0.0'),
        [DefaultPriority] SMALLINT NOT NULL CONSTRAINT [DF_AgentDefinition_DefaultPriority] DEFAULT (50),
        [DefaultTimeoutSeconds] INT NOT NULL CONSTRAINT [DF_AgentDefinition_DefaultTimeoutSeconds] DEFAULT (60),
        [IsActive] BIT NOT NULL CONSTRAINT [DF_AgentDefinition_IsActive] DEFAULT (1),
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AgentDefinition_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [ModifiedDate] DATETIME2(0) NULL,
        CONSTRAINT [PK_AgentDefinition] PRIMARY KEY CLUSTERED ([GAgentID]),
        CONSTRAINT [UQ_AgentDefinition_AgentCode] UNIQUE ([AgentCode]),
        CONSTRAINT [FK_AgentDefinition_Category] FOREIGN KEY ([CategoryCode]) REFERENCES [Agent].[AgentCategory]([CategoryCode]),
        CONSTRAINT [CK_AgentDefinition_Level] CHECK ([AgentLevel] BETWEEN 1 AND 4),
        CONSTRAINT [CK_AgentDefinition_TriggerType] CHECK ([TriggerType] BETWEEN 1 AND 4)
    );
END;

IF OBJECT_ID(N'[Agent].[AgentInstance]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentInstance]
    (
        [GAgentInstanceID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_AgentInstance_ID] DEFAULT (NEWID()),
        [GAgentID] UNIQUEIDENTIFIER NOT NULL,
        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [CompanyID] INT NULL,
        [FinancialYear] INT NOT NULL,
        [DatabaseName] SYSNAME NOT NULL,
        [IsEnabled] BIT NOT NULL CONSTRAINT [DF_AgentInstance_IsEnabled] DEFAULT (1),
        [LocalEnabled] BIT NOT NULL CONSTRAINT [DF_AgentInstance_LocalEnabled] DEFAULT (1),
        [RemoteEnabled] BIT NOT NULL CONSTRAINT [DF_AgentInstance_RemoteEnabled] DEFAULT (1),
        [Priority] SMALLINT NULL,
        [ConfigJson] NVARCHAR(MAX) NULL,
        [LastRunDate] DATETIME2(0) NULL,
        [NextRunDate] DATETIME2(0) NULL,
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AgentInstance_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [ModifiedDate] DATETIME2(0) NULL,
        CONSTRAINT [PK_AgentInstance] PRIMARY KEY CLUSTERED ([GAgentInstanceID]),
        CONSTRAINT [FK_AgentInstance_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID]),
        CONSTRAINT [UQ_AgentInstance_Context] UNIQUE ([GAgentID], [DatabaseName], [FinancialYear])
    );
END;

IF OBJECT_ID(N'[Agent].[RemotePolicy]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[RemotePolicy]
    (
        [GRemotePolicyID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_RemotePolicy_ID] DEFAULT (NEWID()),
        [MasterCompanyID] UNIQUEIDENTIFIER NULL,
        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [GAgentID] UNIQUEIDENTIFIER NULL,
        [PolicyType] TINYINT NOT NULL,
        [IsEnabled] BIT NOT NULL,
        [IsForceDisabled] BIT NOT NULL CONSTRAINT [DF_RemotePolicy_ForceDisabled] DEFAULT (0),
        [EffectiveFrom] DATETIME2(0) NULL,
        [EffectiveTo] DATETIME2(0) NULL,
        [PolicyVersion] BIGINT NOT NULL,
        [ReceivedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_RemotePolicy_ReceivedDate] DEFAULT (SYSUTCDATETIME()),
        [ExpireDate] DATETIME2(0) NULL,
        [Signature] NVARCHAR(1000) NULL,
        CONSTRAINT [PK_RemotePolicy] PRIMARY KEY CLUSTERED ([GRemotePolicyID]),
        CONSTRAINT [FK_RemotePolicy_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID])
    );
END;

IF OBJECT_ID(N'[Agent].[AgentExecution]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentExecution]
    (
        [GExecutionID] UNIQUEIDENTIFIER NOT NULL,
        [GAgentID] UNIQUEIDENTIFIER NOT NULL,
        [GAgentInstanceID] UNIQUEIDENTIFIER NOT NULL,
        [GCompanyID] UNIQUEIDENTIFIER NULL,
        [FinancialYear] INT NOT NULL,
        [DatabaseName] SYSNAME NOT NULL,
        [TriggerType] TINYINT NOT NULL,
        [QueueDate] DATETIME2(0) NOT NULL,
        [StartDate] DATETIME2(0) NULL,
        [EndDate] DATETIME2(0) NULL,
        [ExecutionStatus] TINYINT NOT NULL,
        [DurationMs] BIGINT NULL,
        [RowsRead] INT NULL,
        [FindingsCount] INT NULL,
        [DatabaseTimeMs] BIGINT NULL,
        [ErrorCode] VARCHAR(100) NULL,
        [ErrorMessage] NVARCHAR(MAX) NULL,
        [ServiceInstanceID] UNIQUEIDENTIFIER NULL,
        CONSTRAINT [PK_AgentExecution] PRIMARY KEY CLUSTERED ([GExecutionID]),
        CONSTRAINT [FK_AgentExecution_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID]),
        CONSTRAINT [FK_AgentExecution_AgentInstance] FOREIGN KEY ([GAgentInstanceID]) REFERENCES [Agent].[AgentInstance]([GAgentInstanceID])
    );
END;

IF OBJECT_ID(N'[Agent].[AgentState]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentState]
    (
        [GAgentInstanceID] UNIQUEIDENTIFIER NOT NULL,
        [StateKey] VARCHAR(150) NOT NULL,
        [StateValue] NVARCHAR(MAX) NULL,
        [ModifiedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AgentState_ModifiedDate] DEFAULT (SYSUTCDATETIME()),
        CONSTRAINT [PK_AgentState] PRIMARY KEY CLUSTERED ([GAgentInstanceID], [StateKey]),
        CONSTRAINT [FK_AgentState_AgentInstance] FOREIGN KEY ([GAgentInstanceID]) REFERENCES [Agent].[AgentInstance]([GAgentInstanceID])
    );
END;

IF OBJECT_ID(N'[Agent].[AgentFinding]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentFinding]
    (
        [GFindingID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_AgentFinding_ID] DEFAULT (NEWID()),
        [GExecutionID] UNIQUEIDENTIFIER NOT NULL,
        [GAgentID] UNIQUEIDENTIFIER NOT NULL,
        [GAgentInstanceID] UNIQUEIDENTIFIER NOT NULL,
        [FindingType] VARCHAR(100) NOT NULL,
        [Severity] TINYINT NOT NULL,
        [EntityType] VARCHAR(100) NULL,
        [EntityID] NVARCHAR(200) NULL,
        [Title] NVARCHAR(500) NOT NULL,
        [Description] NVARCHAR(MAX) NULL,
        [DataJson] NVARCHAR(MAX) NULL,
        [Fingerprint] VARCHAR(128) NOT NULL,
        [FindingStatus] TINYINT NOT NULL CONSTRAINT [DF_AgentFinding_Status] DEFAULT (1),
        [FirstSeenDate] DATETIME2(0) NOT NULL,
        [LastSeenDate] DATETIME2(0) NOT NULL,
        [OccurrenceCount] INT NOT NULL CONSTRAINT [DF_AgentFinding_OccurrenceCount] DEFAULT (1),
        [ResolvedDate] DATETIME2(0) NULL,
        CONSTRAINT [PK_AgentFinding] PRIMARY KEY CLUSTERED ([GFindingID]),
        CONSTRAINT [FK_AgentFinding_Execution] FOREIGN KEY ([GExecutionID]) REFERENCES [Agent].[AgentExecution]([GExecutionID]),
        CONSTRAINT [FK_AgentFinding_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID]),
        CONSTRAINT [FK_AgentFinding_AgentInstance] FOREIGN KEY ([GAgentInstanceID]) REFERENCES [Agent].[AgentInstance]([GAgentInstanceID]),
        CONSTRAINT [UQ_AgentFinding_Fingerprint] UNIQUE ([GAgentInstanceID], [Fingerprint])
    );
END;

IF OBJECT_ID(N'[Agent].[Notification]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[Notification]
    (
        [GNotificationID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_Notification_ID] DEFAULT (NEWID()),
        [GFindingID] UNIQUEIDENTIFIER NULL,
        [Title] NVARCHAR(500) NOT NULL,
        [Message] NVARCHAR(MAX) NULL,
        [Severity] TINYINT NOT NULL,
        [Channel] TINYINT NOT NULL,
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_Notification_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [SentDate] DATETIME2(0) NULL,
        [NotificationStatus] TINYINT NOT NULL CONSTRAINT [DF_Notification_Status] DEFAULT (1),
        CONSTRAINT [PK_Notification] PRIMARY KEY CLUSTERED ([GNotificationID]),
        CONSTRAINT [FK_Notification_Finding] FOREIGN KEY ([GFindingID]) REFERENCES [Agent].[AgentFinding]([GFindingID])
    );
END;

IF OBJECT_ID(N'[Agent].[NotificationRecipient]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[NotificationRecipient]
    (
        [GNotificationRecipientID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_NotificationRecipient_ID] DEFAULT (NEWID()),
        [GNotificationID] UNIQUEIDENTIFIER NOT NULL,
        [GuCode] UNIQUEIDENTIFIER NOT NULL,
        [IsRead] BIT NOT NULL CONSTRAINT [DF_NotificationRecipient_IsRead] DEFAULT (0),
        [ReadDate] DATETIME2(0) NULL,
        [IsDismissed] BIT NOT NULL CONSTRAINT [DF_NotificationRecipient_IsDismissed] DEFAULT (0),
        [DismissDate] DATETIME2(0) NULL,
        [SnoozeUntil] DATETIME2(0) NULL,
        CONSTRAINT [PK_NotificationRecipient] PRIMARY KEY CLUSTERED ([GNotificationRecipientID]),
        CONSTRAINT [FK_NotificationRecipient_Notification] FOREIGN KEY ([GNotificationID]) REFERENCES [Agent].[Notification]([GNotificationID]),
        CONSTRAINT [UQ_NotificationRecipient] UNIQUE ([GNotificationID], [GuCode])
    );
END;

IF OBJECT_ID(N'[Agent].[AgentAction]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AgentAction]
    (
        [GActionID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_AgentAction_ID] DEFAULT (NEWID()),
        [GFindingID] UNIQUEIDENTIFIER NULL,
        [GAgentID] UNIQUEIDENTIFIER NOT NULL,
        [ActionType] VARCHAR(100) NOT NULL,
        [PayloadJson] NVARCHAR(MAX) NULL,
        [RiskLevel] TINYINT NOT NULL,
        [NeedApproval] BIT NOT NULL,
        [ActionStatus] TINYINT NOT NULL,
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AgentAction_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [ExecuteDate] DATETIME2(0) NULL,
        [ExecutedBy] UNIQUEIDENTIFIER NULL,
        CONSTRAINT [PK_AgentAction] PRIMARY KEY CLUSTERED ([GActionID]),
        CONSTRAINT [FK_AgentAction_Finding] FOREIGN KEY ([GFindingID]) REFERENCES [Agent].[AgentFinding]([GFindingID]),
        CONSTRAINT [FK_AgentAction_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID])
    );
END;

IF OBJECT_ID(N'[Agent].[ActionApproval]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[ActionApproval]
    (
        [GApprovalID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_ActionApproval_ID] DEFAULT (NEWID()),
        [GActionID] UNIQUEIDENTIFIER NOT NULL,
        [RequestedBy] UNIQUEIDENTIFIER NULL,
        [RequestedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_ActionApproval_RequestedDate] DEFAULT (SYSUTCDATETIME()),
        [ApprovedBy] UNIQUEIDENTIFIER NULL,
        [ApprovedDate] DATETIME2(0) NULL,
        [ApprovalStatus] TINYINT NOT NULL,
        [Comment] NVARCHAR(1000) NULL,
        CONSTRAINT [PK_ActionApproval] PRIMARY KEY CLUSTERED ([GApprovalID]),
        CONSTRAINT [FK_ActionApproval_Action] FOREIGN KEY ([GActionID]) REFERENCES [Agent].[AgentAction]([GActionID])
    );
END;

IF OBJECT_ID(N'[Agent].[UserPreference]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[UserPreference]
    (
        [GUserPreferenceID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_UserPreference_ID] DEFAULT (NEWID()),
        [GuCode] UNIQUEIDENTIFIER NOT NULL,
        [GAgentID] UNIQUEIDENTIFIER NOT NULL,
        [IsEnabled] BIT NOT NULL CONSTRAINT [DF_UserPreference_IsEnabled] DEFAULT (1),
        [MinSeverity] TINYINT NOT NULL CONSTRAINT [DF_UserPreference_MinSeverity] DEFAULT (1),
        [ConfigJson] NVARCHAR(MAX) NULL,
        [ModifiedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_UserPreference_ModifiedDate] DEFAULT (SYSUTCDATETIME()),
        CONSTRAINT [PK_UserPreference] PRIMARY KEY CLUSTERED ([GUserPreferenceID]),
        CONSTRAINT [FK_UserPreference_AgentDefinition] FOREIGN KEY ([GAgentID]) REFERENCES [Agent].[AgentDefinition]([GAgentID]),
        CONSTRAINT [UQ_UserPreference] UNIQUE ([GuCode], [GAgentID])
    );
END;

IF OBJECT_ID(N'[Agent].[AuditLog]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[AuditLog]
    (
        [GAuditID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_AuditLog_ID] DEFAULT (NEWID()),
        [EventType] VARCHAR(100) NOT NULL,
        [GAgentID] UNIQUEIDENTIFIER NULL,
        [GAgentInstanceID] UNIQUEIDENTIFIER NULL,
        [Source] VARCHAR(50) NOT NULL,
        [UserID] UNIQUEIDENTIFIER NULL,
        [OldValue] NVARCHAR(MAX) NULL,
        [NewValue] NVARCHAR(MAX) NULL,
        [EventDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_AuditLog_EventDate] DEFAULT (SYSUTCDATETIME()),
        [IP] VARCHAR(64) NULL,
        [MachineName] NVARCHAR(128) NULL,
        CONSTRAINT [PK_AuditLog] PRIMARY KEY CLUSTERED ([GAuditID])
    );
END;

IF OBJECT_ID(N'[Agent].[ServiceHeartbeat]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[ServiceHeartbeat]
    (
        [ServiceInstanceID] UNIQUEIDENTIFIER NOT NULL,
        [MachineName] NVARCHAR(128) NOT NULL,
        [AgentServiceVersion] VARCHAR(30) NOT NULL,
        [TorrevanVersion] VARCHAR(30) NULL,
        [LastHeartbeat] DATETIME2(0) NOT NULL,
        [ServiceStartDate] DATETIME2(0) NOT NULL,
        [Status] TINYINT NOT NULL,
        [CpuPercent] DECIMAL(5,2) NULL,
        [MemoryMB] DECIMAL(18,2) NULL,
        [QueueLength] INT NULL,
        CONSTRAINT [PK_ServiceHeartbeat] PRIMARY KEY CLUSTERED ([ServiceInstanceID])
    );
END;";
    }
}
