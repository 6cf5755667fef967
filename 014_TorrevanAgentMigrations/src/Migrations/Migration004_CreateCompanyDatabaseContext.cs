/*
 * Supplies a SQL script that creates the [Agent].[CompanyDatabaseContext] table and an index on
 * it. Each step first checks that its object is missing, so running the script again leaves an
 * existing table and index untouched.
 */
using System;

namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration004_CreateCompanyDatabaseContext : MigrationBase
    {
        public override int Version => 4;
        public override string Name => "Create company database context registry";

        /// <summary>
        /// GContextID has no default, so every insert must supply it. The unique constraint allows
        /// one row per CompanyID, FinancialYear and DatabaseName. FromDate, ToDate and CloseDate
        /// are held as ten-character text rather than date types. The index leads with IsEnabled
        /// and then FinancialYear, and it includes the company and database columns.
        /// </summary>
        public override string Sql => @"
IF OBJECT_ID(N'[Agent].[CompanyDatabaseContext]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[CompanyDatabaseContext]
    (
        [GContextID] UNIQUEIDENTIFIER NOT NULL,
        [CompanyID] INT NOT NULL,
        [GCompanyID] UNIQUEIDENTIFIER NOT NULL,
        [CompanyName] NVARCHAR(100) NULL,
        [FinancialYear] INT NOT NULL,
        [DatabaseName] SYSNAME NOT NULL,
        [YearStatus] CHAR(1) NULL,
        [FromDate] NVARCHAR(10) NULL,
        [ToDate] NVARCHAR(10) NULL,
        [CloseDate] NVARCHAR(10) NULL,
        [IsEnabled] BIT NOT NULL CONSTRAINT [DF_CompanyDatabaseContext_IsEnabled] DEFAULT (1),
        [LastSyncDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_CompanyDatabaseContext_LastSyncDate] DEFAULT (SYSUTCDATETIME()),
        [CreatedDate] DATETIME2(0) NOT NULL CONSTRAINT [DF_CompanyDatabaseContext_CreatedDate] DEFAULT (SYSUTCDATETIME()),
        [ModifiedDate] DATETIME2(0) NULL,
        CONSTRAINT [PK_CompanyDatabaseContext] PRIMARY KEY CLUSTERED ([GContextID]),
        CONSTRAINT [UQ_CompanyDatabaseContext] UNIQUE ([CompanyID], [FinancialYear], [DatabaseName])
    );
END;

IF NOT EXISTS
(
    SELECT 1 FROM sys.indexes
    WHERE [name] = N'IX_CompanyDatabaseContext_Enabled'
      AND [object_id] = OBJECT_ID(N'[Agent].[CompanyDatabaseContext]')
)
BEGIN
    CREATE NONCLUSTERED INDEX [IX_CompanyDatabaseContext_Enabled]
        ON [Agent].[CompanyDatabaseContext] ([IsEnabled], [FinancialYear])
        INCLUDE ([CompanyID], [GCompanyID], [CompanyName], [DatabaseName], [YearStatus]);
END;";
    }
}
