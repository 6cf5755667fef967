/*
 * Adds a MinimumSeverity column to Agent.RecipientRule with default 1 and a check constraint
 * limiting it to 1 through 3. Each step is skipped if it is already present.
 */
namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration011_AddUserAgentDeliverySettings
        : MigrationBase
    {
        public override int Version
        {
            get { return 11; }
        }

        public override string Name
        {
            get { return "Add per-user Agent delivery settings"; }
        }

        public override string Sql
        {
            get
            {
                // COL_LENGTH returns NULL only when the column is missing, and that gates the
                // ALTER. Because the column is NOT NULL with a default, existing rows receive 1
                // when it is added. WITH NOCHECK leaves existing rows unvalidated when the
                // constraint is created, so only later inserts and updates are checked against it.
                return @"
IF COL_LENGTH(N'Agent.RecipientRule', N'MinimumSeverity') IS NULL
BEGIN
    ALTER TABLE [Agent].[RecipientRule]
    ADD [MinimumSeverity] TINYINT NOT NULL
        CONSTRAINT [DF_RecipientRule_MinimumSeverity] DEFAULT (1);
END;

-- IMPORTANT:
-- SQL Server compiles a batch before executing it. A CHECK constraint that directly
-- references a column added earlier in the same batch may therefore fail with
-- 'Invalid column name MinimumSeverity'. Compile the constraint only after the
-- ALTER TABLE statement has executed.
IF NOT EXISTS
(
    SELECT 1
    FROM sys.check_constraints
    WHERE [parent_object_id] = OBJECT_ID(N'[Agent].[RecipientRule]')
      AND [name] = N'CK_RecipientRule_MinimumSeverity'
)
BEGIN
    EXEC(N'
        ALTER TABLE [Agent].[RecipientRule] WITH NOCHECK
        ADD CONSTRAINT [CK_RecipientRule_MinimumSeverity]
            CHECK ([MinimumSeverity] BETWEEN 1 AND 3);
    ');
END;
";
            }
        }
    }
}
