/*
 * Brings the Agent database schema up to date by running SQL migrations in ascending version order
 * and recording each one in [Agent].[SchemaVersion] with a SHA-256 checksum of its SQL.
 * MigrationRunner.Migrate first rejects duplicate versions. It then creates the schema and
 * tracking table outside any transaction. Inside one serializable transaction it takes an
 * application lock, reads the recorded versions, skips those whose checksum matches, stops on a
 * mismatch and runs the rest. MigrationBase gives concrete migrations a quote-escaping helper for
 * building SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Torrevan.Agent.Data;
using Torrevan.Agent.Migrations.Migrations;

namespace Torrevan.Agent.Migrations
{
    public abstract class MigrationBase : IMigration
    {
        public abstract int Version { get; }
        public abstract string Name { get; }
        public abstract string Sql { get; }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL '...' literal, and turns
        /// null into an empty string; for example it's becomes it''s.
        /// </summary>
        protected static string EscapeSqlString(string value)
        {
            return (value ?? String.Empty).Replace("'", "''");
        }
    }

    public sealed class MigrationRunner
    {
        private readonly ISqlConnectionFactory _connectionFactory;
        private readonly IReadOnlyList<IMigration> _migrations;

        public MigrationRunner(ISqlConnectionFactory connectionFactory, IReadOnlyList<IMigration> migrations)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _migrations = migrations ?? throw new ArgumentNullException(nameof(migrations));
        }

        /// <summary>
        /// Every migration in one run shares a single transaction, so an exception anywhere leaves
        /// the using block without Commit and rolls back all of them together with their
        /// SchemaVersion rows.
        /// </summary>
        public void Migrate()
        {
            // Runs before any connection is opened, so a catalog with a repeated version number
            // fails without touching the database.
            ValidateCatalog();

            using (var connection = _connectionFactory.CreateAgentDatabaseConnection())
            {
                connection.Open();
                // Runs on the bare connection before the lock, so the table that
                // LoadAppliedMigrations reads exists even on a new database; its IF guards make
                // repeat runs do nothing.
                EnsureMigrationInfrastructure(connection);

                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    // The lock is owned by the transaction, so concurrent runners queue here and
                    // the lock is released by the commit or rollback.
                    AcquireMigrationLock(connection, transaction);
                    Dictionary<int, string> applied = LoadAppliedMigrations(connection, transaction);

                    // Sorting here means the catalog's array order does not decide execution
                    // order.
                    foreach (IMigration migration in _migrations.OrderBy(x => x.Version))
                    {
                        string checksum = ComputeChecksum(migration.Sql);
                        if (applied.TryGetValue(migration.Version, out string existingChecksum))
                        {
                            // The comparison ignores case, so stored hex in either case matches;
                            // any edit to an applied migration's SQL text, even whitespace,
                            // changes the hash and stops the whole run.
                            if (!String.Equals(existingChecksum, checksum, StringComparison.OrdinalIgnoreCase))
                                throw new InvalidOperationException("Migration checksum mismatch. Version=" + migration.Version + ", Name=" + migration.Name);
                            continue;
                        }

                        ExecuteMigration(connection, transaction, migration, checksum);
                    }

                    transaction.Commit();
                }
            }
        }

        private void ValidateCatalog()
        {
            IGrouping<int, IMigration> duplicate = _migrations.GroupBy(x => x.Version).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
                throw new InvalidOperationException("Duplicate migration version: " + duplicate.Key);
        }

        private static void EnsureMigrationInfrastructure(SqlConnection connection)
        {
            // Each statement is guarded by an existence check, so the batch is idempotent and
            // tables that already exist are left unchanged.
            const string sql = @"
IF SCHEMA_ID(N'Agent') IS NULL
    EXEC(N'CREATE SCHEMA [Agent] AUTHORIZATION [dbo]');

IF OBJECT_ID(N'[Agent].[SchemaVersion]', N'U') IS NULL
BEGIN
    CREATE TABLE [Agent].[SchemaVersion]
    (
        [VersionNo]     INT              NOT NULL,
        [VersionName]   NVARCHAR(200)    NOT NULL,
        [AppliedDate]   DATETIME2(0)     NOT NULL CONSTRAINT [DF_AgentSchemaVersion_AppliedDate] DEFAULT (SYSUTCDATETIME()),
        [AppliedBy]     NVARCHAR(128)    NOT NULL,
        [Success]       BIT              NOT NULL,
        [Checksum]      VARCHAR(64)      NOT NULL,
        CONSTRAINT [PK_AgentSchemaVersion] PRIMARY KEY CLUSTERED ([VersionNo])
    );
END;";

            using (var command = new SqlCommand(sql, connection))
            {
                command.CommandTimeout = 60;
                command.ExecuteNonQuery();
            }
        }

        private static void AcquireMigrationLock(SqlConnection connection, SqlTransaction transaction)
        {
            // sp_getapplock returns a negative code when the lock cannot be granted, and THROW
            // turns that code into a SqlException on the client.
            const string sql = @"
DECLARE @Result INT;
EXEC @Result = sys.sp_getapplock
    @Resource = N'TorrevanAgentDB.SchemaMigration',
    @LockMode = N'Exclusive',
    @LockOwner = N'Transaction',
    @LockTimeout = 60000;
IF @Result < 0
    THROW 51000, 'Could not acquire Torrevan Agent migration lock.', 1;";

            using (var command = new SqlCommand(sql, connection, transaction))
            {
                // The 70-second command timeout is longer than the 60000 ms (60 s) lock wait, so a
                // busy lock ends in the THROW message rather than a client timeout.
                command.CommandTimeout = 70;
                command.ExecuteNonQuery();
            }
        }

        private static Dictionary<int, string> LoadAppliedMigrations(SqlConnection connection, SqlTransaction transaction)
        {
            var result = new Dictionary<int, string>();
            // Only rows with Success = 1 count as applied; ExecuteMigration writes only such rows,
            // and the primary key on VersionNo keeps Add from meeting a duplicate key.
            using (var command = new SqlCommand("SELECT [VersionNo], [Checksum] FROM [Agent].[SchemaVersion] WHERE [Success] = 1;", connection, transaction))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    result.Add(reader.GetInt32(0), reader.GetString(1));
            }
            return result;
        }

        /// <summary>
        /// The migration SQL and its SchemaVersion row run in the same transaction, so a version is
        /// recorded only if its SQL ran, and both are undone together on rollback.
        /// </summary>
        private static void ExecuteMigration(SqlConnection connection, SqlTransaction transaction, IMigration migration, string checksum)
        {
            using (var command = new SqlCommand(migration.Sql, connection, transaction))
            {
                // Each migration may run for up to 300 seconds.
                command.CommandTimeout = 300;
                command.ExecuteNonQuery();
            }

            const string insert = @"
INSERT INTO [Agent].[SchemaVersion]
(
    [VersionNo], [VersionName], [AppliedDate], [AppliedBy], [Success], [Checksum]
)
VALUES
(
    @VersionNo, @VersionName, SYSUTCDATETIME(), ORIGINAL_LOGIN(), 1, @Checksum
);";

            using (var command = new SqlCommand(insert, connection, transaction))
            {
                command.Parameters.Add("@VersionNo", SqlDbType.Int).Value = migration.Version;
                command.Parameters.Add("@VersionName", SqlDbType.NVarChar, 200).Value = migration.Name;
                command.Parameters.Add("@Checksum", SqlDbType.VarChar, 64).Value = checksum;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A null script hashes as an empty string; the 32-byte SHA-256 digest becomes 64 lowercase
        /// hex characters, which exactly fills the VARCHAR(64) Checksum column.
        /// </summary>
        private static string ComputeChecksum(string sql)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(sql ?? String.Empty);
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(bytes);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte value in hash)
                    sb.Append(value.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
