/*
 * Copies company and financial-year database contexts into Agent.CompanyDatabaseContext and
 * reports how many rows were inserted and how many were updated. Synchronize opens one connection
 * and one ReadCommitted transaction. It then calls Upsert for each item in order, sharing the
 * connection, transaction and result object, and commits after the last item. A row matches on
 * company ID, financial year and database name together: a match is refreshed and re-enabled, and
 * anything else is inserted. Rows that no input item matches are left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Data.Config
{
    public sealed class AgentContextRepository : IAgentContextRepository
    {
        private readonly ISqlConnectionFactory _connectionFactory;

        public AgentContextRepository(ISqlConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ??
                throw new ArgumentNullException("connectionFactory");
        }

        /// <summary>
        /// An empty list still opens and commits a transaction and returns zero counts. After
        /// success, InsertedCount plus UpdatedCount equals SourceCount, because each item takes
        /// exactly one branch. If any Upsert throws, Commit is skipped, disposing the transaction
        /// rolls back every earlier item, and no result is returned.
        /// </summary>
        public ContextSyncResult Synchronize(
            IReadOnlyList<CompanyDatabaseContext> contexts)
        {
            if (contexts == null) throw new ArgumentNullException("contexts");

            var result = new ContextSyncResult
            {
                SourceCount = contexts.Count,
                SyncDateUtc = DateTime.UtcNow
            };

            using (var cn = _connectionFactory.Create())
            {
                cn.Open();

                using (var tx = cn.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    foreach (var item in contexts)
                    {
                        Upsert(cn, tx, item, result);
                    }

                    tx.Commit();
                }
            }

            return result;
        }

        private static void Upsert(
            SqlConnection connection,
            SqlTransaction transaction,
            CompanyDatabaseContext item,
            ContextSyncResult result)
        {
            const string sql =
@"
DECLARE @WasInserted BIT = 0;

IF EXISTS
(
    SELECT 1
    FROM [Agent].[CompanyDatabaseContext]
    WHERE [CompanyID] = @CompanyID
      AND [FinancialYear] = @FinancialYear
      AND [DatabaseName] = @DatabaseName
)
BEGIN
    UPDATE [Agent].[CompanyDatabaseContext]
       SET [GCompanyID] = @GCompanyID,
           [CompanyName] = @CompanyName,
           [YearStatus] = @YearStatus,
           [FromDate] = @FromDate,
           [ToDate] = @ToDate,
           [CloseDate] = @CloseDate,
           [IsEnabled] = 1,
           [LastSyncDate] = SYSUTCDATETIME(),
           [ModifiedDate] = SYSUTCDATETIME()
     WHERE [CompanyID] = @CompanyID
       AND [FinancialYear] = @FinancialYear
       AND [DatabaseName] = @DatabaseName;
END
ELSE
BEGIN
    INSERT INTO [Agent].[CompanyDatabaseContext]
    (
        [GContextID], [CompanyID], [GCompanyID], [CompanyName], [FinancialYear],
        [DatabaseName], [YearStatus], [FromDate], [ToDate], [CloseDate],
        [IsEnabled], [LastSyncDate], [CreatedDate]
    )
    VALUES
    (
        NEWID(), @CompanyID, @GCompanyID, @CompanyName, @FinancialYear,
        @DatabaseName, @YearStatus, @FromDate, @ToDate, @CloseDate,
        1, SYSUTCDATETIME(), SYSUTCDATETIME()
    );
    SET @WasInserted = 1;
END;

SELECT @WasInserted;";

            using (var cmd = new SqlCommand(sql, connection, transaction))
            {
                cmd.CommandTimeout = 15;

                cmd.Parameters.Add("@CompanyID", SqlDbType.Int).Value =
                    item.CompanyId;
                cmd.Parameters.Add("@GCompanyID", SqlDbType.UniqueIdentifier).Value =
                    item.GCompanyId;
                // Null text values are sent as NULL; the three dates are passed as text of up to
                // 10 characters, as held on the item.
                cmd.Parameters.Add("@CompanyName", SqlDbType.NVarChar, 100).Value =
                    (object)item.CompanyName ?? DBNull.Value;
                cmd.Parameters.Add("@FinancialYear", SqlDbType.Int).Value =
                    item.FinancialYear;
                cmd.Parameters.Add("@DatabaseName", SqlDbType.NVarChar, 128).Value =
                    item.DatabaseName;
                cmd.Parameters.Add("@YearStatus", SqlDbType.Char, 1).Value =
                    (object)item.YearStatus ?? DBNull.Value;
                cmd.Parameters.Add("@FromDate", SqlDbType.NVarChar, 10).Value =
                    (object)item.FromDate ?? DBNull.Value;
                cmd.Parameters.Add("@ToDate", SqlDbType.NVarChar, 10).Value =
                    (object)item.ToDate ?? DBNull.Value;
                cmd.Parameters.Add("@CloseDate", SqlDbType.NVarChar, 10).Value =
                    (object)item.CloseDate ?? DBNull.Value;

                var inserted = Convert.ToBoolean(cmd.ExecuteScalar());

                if (inserted)
                    result.InsertedCount++;
                else
                    result.UpdatedCount++;
            }
        }
    }
}
