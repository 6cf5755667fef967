/*
 * Reads every company financial year that has a database name from dbo.Years joined to
 * dbo.Company. It returns them as CompanyDatabaseContext items, the type
 * AgentContextRepository.Synchronize upserts. GetDatabaseContexts runs a single query and returns
 * rows ordered by company ID, then year.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Data.Config
{
    /// <summary>
    /// هیچ fallback به connection string خام، Environment.CurrentDirectory، AppDomain.BaseDirectory
    /// یا فایل محلی نداریم تا خطای محیط توسعه به Production نشت نکند.
    /// </summary>
    public sealed class JalnovoConfigRepository : IJalnovoConfigRepository
    {
        private readonly ISqlConnectionFactory _connectionFactory;

        public JalnovoConfigRepository(ISqlConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory ??
                throw new ArgumentNullException("connectionFactory");
        }

        public IReadOnlyList<CompanyDatabaseContext> GetDatabaseContexts()
        {
            var rows = new List<CompanyDatabaseContext>();

            const string sql =
@"
SELECT
    C.CompanyID,
    C.GCompanyID,
    C.CompName,
    CAST(Y.yYear AS INT) AS FinancialYear,
    Y.DBName,
    Y.Status,
    Y.FromDate,
    Y.ToDate,
    Y.CloseDate
FROM dbo.Years AS Y WITH (NOLOCK)
INNER JOIN dbo.Company AS C WITH (NOLOCK)
    ON C.CompanyID = Y.CompanyID
WHERE ISNULL(LTRIM(RTRIM(Y.DBName)), '') <> ''
ORDER BY C.CompanyID, CAST(Y.yYear AS INT);";

            using (var cn = _connectionFactory.Create())
            using (var cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 30;
                cn.Open();

                // SequentialAccess requires columns to be read in ascending ordinal order, which
                // the initializer below does from 0 to 8. Reordering these reads would make the
                // reader fail.
                using (var rd = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (rd.Read())
                    {
                        // The query drops year rows whose DBName is NULL or blank, so GetString(4)
                        // has a value to trim. yYear is cast to INT in SQL so GetInt32 can read
                        // it. A NULL company name becomes an empty string, while a NULL status and
                        // NULL dates stay null.
                        rows.Add(new CompanyDatabaseContext
                        {
                            CompanyId = rd.GetInt32(0),
                            GCompanyId = rd.GetGuid(1),
                            CompanyName = rd.IsDBNull(2) ? string.Empty : rd.GetString(2),
                            FinancialYear = rd.GetInt32(3),
                            DatabaseName = rd.GetString(4).Trim(),
                            YearStatus = rd.IsDBNull(5) ? null : rd.GetString(5).Trim(),
                            FromDate = rd.IsDBNull(6) ? null : rd.GetString(6),
                            ToDate = rd.IsDBNull(7) ? null : rd.GetString(7),
                            CloseDate = rd.IsDBNull(8) ? null : rd.GetString(8)
                        });
                    }
                }
            }

            return rows;
        }
    }
}
