/*
 * Finds, on one SQL Server, the user database whose Company and Years tables list companies and
 * their financial-year databases, and returns those companies with their years. Discover first
 * reads the server name, the version and the online user databases that the login can open, all
 * through master. It then opens each of those databases in turn to read Company joined to Years,
 * keeping only the year rows whose database is itself in that accessible list. Databases that lack
 * either table, have no usable rows or raise SqlException are dropped. The remaining candidates
 * are ranked, and the best one is grouped by company into the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using GalleLio.Core;

namespace GalleLio.Data
{
    public sealed class TorrevanCatalogService
    {
        private readonly SqlServerConnectionService connectionService;

        public TorrevanCatalogService()
        {
            connectionService = new SqlServerConnectionService();
        }

        // شناسایی سرور همیشه با initial catalog = master انجام می‌شود تا نتیجه به دیتابیس انتخابی قبلی وابسته نشود.
        public TorrevanCatalogDiscoveryResult Discover(ConnectionProfile serverProfile, string preferredOperationalDatabaseName = null)
        {
            if (serverProfile == null) throw new ArgumentNullException("serverProfile");
            serverProfile.ValidateServer();

            // A single connection to master. It throws when the login can open no user database.
            ServerSnapshot server = ReadServerSnapshot(serverProfile);
            List<CatalogCandidate> candidates = new List<CatalogCandidate>();

            // Every accessible database is tried as a catalog, each on its own connection. The
            // full list is passed along so that year rows can be limited to databases the login
            // can open.
            foreach (string candidateDatabaseName in server.AccessibleDatabases)
            {
                CatalogCandidate candidate = TryReadCatalog(serverProfile, candidateDatabaseName, server.AccessibleDatabases);
                if (candidate != null && candidate.Rows.Count > 0)
                    candidates.Add(candidate);
            }

            if (candidates.Count == 0)
                throw new InvalidOperationException("روی این SQL Server هیچ دیتابیس قابل دسترسی که ساختار Company / Years باتیز داشته باشد پیدا نشد. دسترسی کاربر SQL و وجود دیتابیس تنظیمات باتیز را بررسی کنید.");

            // Always succeeds here because the list has at least one candidate.
            CatalogCandidate selected = SelectBestCandidate(candidates, preferredOperationalDatabaseName);
            var result = new TorrevanCatalogDiscoveryResult
            {
                ServerName = server.ServerName,
                SqlServerVersion = server.SqlServerVersion,
                CatalogDatabaseName = selected.DatabaseName
            };

            // Companies are added in ascending CompanyId. A group's rows keep the query's order of
            // yYear descending, so the first row, which supplies the name, staff and global id, is
            // the one with the highest year.
            foreach (IGrouping<int, CatalogRow> companyGroup in selected.Rows.GroupBy(x => x.CompanyId).OrderBy(x => x.Key))
            {
                CatalogRow companyHeader = companyGroup.First();
                TorrevanCompanyOption company = new TorrevanCompanyOption
                {
                    CompanyId = companyHeader.CompanyId,
                    GlobalCompanyId = companyHeader.GlobalCompanyId,
                    CompanyName = companyHeader.CompanyName,
                    CompanyStaff = companyHeader.CompanyStaff,
                    CatalogDatabaseName = selected.DatabaseName
                };

                // Rows are grouped by trimmed database name, ignoring case, and only the highest
                // year for each database is kept. For example, years 7 and 8 that both point to
                // database A leave one entry, for year 8. The kept entries are listed newest year
                // first.
                foreach (CatalogRow row in companyGroup
                    .GroupBy(x => (x.DatabaseName ?? string.Empty).Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(x => x.OrderByDescending(y => y.FinancialYear).First())
                    .OrderByDescending(x => x.FinancialYear))
                {
                    company.Years.Add(new TorrevanFinancialYearOption
                    {
                        CompanyId = row.CompanyId,
                        FinancialYear = row.FinancialYear,
                        DatabaseName = row.DatabaseName,
                        FromDate = row.FromDate,
                        ToDate = row.ToDate,
                        CatalogDatabaseName = selected.DatabaseName
                    });
                }

                if (company.Years.Count > 0) result.Companies.Add(company);
            }

            if (result.Companies.Count == 0)
                throw new InvalidOperationException("شرکت یا سال مالی قابل استفاده\u200Cای در دیتابیس تنظیمات باتیز پیدا نشد.");

            return result;
        }

        private ServerSnapshot ReadServerSnapshot(ConnectionProfile serverProfile)
        {
            var result = new ServerSnapshot();
            string masterConnectionString = connectionService.BuildServerConnectionString(serverProfile, "master");
            using (SqlConnection connection = new SqlConnection(masterConnectionString))
            {
                connection.Open();

                const string serverSql = @"
SELECT
    CAST(SERVERPROPERTY('ServerName') AS nvarchar(256)) AS ServerName,
    CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS ProductVersion;";

                using (SqlCommand command = new SqlCommand(serverSql, connection))
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (!reader.Read()) throw new InvalidOperationException("SQL Server پاسخی برای شناسایی سرور برنگرداند.");
                    // A NULL server name falls back to the name in the profile.
                    result.ServerName = reader["ServerName"] == DBNull.Value ? serverProfile.ServerName : reader["ServerName"].ToString();
                    result.SqlServerVersion = reader["ProductVersion"] == DBNull.Value ? string.Empty : reader["ProductVersion"].ToString();
                }

                // state = 0 keeps online databases, database_id > 4 drops master, tempdb, model
                // and msdb, and HAS_DBACCESS keeps only those the login can open. The names come
                // back sorted.
                const string databasesSql = @"
SELECT name
FROM sys.databases
WHERE state = 0
  AND database_id > 4
  AND HAS_DBACCESS(name) = 1
ORDER BY name;";

                using (SqlCommand command = new SqlCommand(databasesSql, connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string name = reader["name"] == DBNull.Value ? string.Empty : reader["name"].ToString().Trim();
                        if (!string.IsNullOrWhiteSpace(name)) result.AccessibleDatabases.Add(name);
                    }
                }
            }

            if (result.AccessibleDatabases.Count == 0)
                throw new InvalidOperationException("هیچ دیتابیس کاربری قابل دسترسی روی SQL Server پیدا نشد.");

            return result;
        }

        /// <summary>
        /// Returns null for any database that is not a usable catalog. Only SqlException is
        /// swallowed, so any other exception, for example from building the profile or connection
        /// string, propagates out of Discover.
        /// </summary>
        private CatalogCandidate TryReadCatalog(ConnectionProfile serverProfile, string catalogDatabaseName, IList<string> accessibleDatabases)
        {
            try
            {
                ConnectionProfile dbProfile = serverProfile.ForDatabase(catalogDatabaseName);
                string dbConnectionString = connectionService.BuildConnectionString(dbProfile);

                using (SqlConnection connection = new SqlConnection(dbConnectionString))
                {
                    connection.Open();

                    bool hasCompany;
                    bool hasYears;
                    const string objectSql = @"
SELECT
    CASE WHEN OBJECT_ID(N'dbo.Company', N'U') IS NOT NULL THEN 1 ELSE 0 END AS HasCompany,
    CASE WHEN OBJECT_ID(N'dbo.Years', N'U') IS NOT NULL THEN 1 ELSE 0 END AS HasYears;";

                    using (SqlCommand command = new SqlCommand(objectSql, connection))
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (!reader.Read()) return null;
                        hasCompany = Convert.ToInt32(reader["HasCompany"]) == 1;
                        hasYears = Convert.ToInt32(reader["HasYears"]) == 1;
                    }

                    // Both tables must exist in dbo; otherwise the database is not a catalog.
                    if (!hasCompany || !hasYears) return null;

                    bool hasGlobalCompanyId;
                    // COL_LENGTH returns NULL when the column is absent. A schema without
                    // GCompanyID is then read with a NULL uniqueidentifier in its place, so the
                    // reader below sees the same column names either way.
                    const string companyColumnSql = "SELECT CASE WHEN COL_LENGTH(N'dbo.Company', N'GCompanyID') IS NULL THEN 0 ELSE 1 END";
                    using (SqlCommand command = new SqlCommand(companyColumnSql, connection))
                    {
                        hasGlobalCompanyId = Convert.ToInt32(command.ExecuteScalar()) == 1;
                    }

                    string rowsSql = hasGlobalCompanyId
                        ? @"
SELECT
    C.CompanyID,
    C.GCompanyID,
    C.CompName,
    C.CompStaf,
    Y.yYear,
    Y.DBName,
    Y.FromDate,
    Y.ToDate
FROM dbo.Company AS C
INNER JOIN dbo.Years AS Y ON Y.CompanyID = C.CompanyID
ORDER BY C.CompanyID, Y.yYear DESC;"
                        : @"
SELECT
    C.CompanyID,
    CAST(NULL AS uniqueidentifier) AS GCompanyID,
    C.CompName,
    C.CompStaf,
    Y.yYear,
    Y.DBName,
    Y.FromDate,
    Y.ToDate
FROM dbo.Company AS C
INNER JOIN dbo.Years AS Y ON Y.CompanyID = C.CompanyID
ORDER BY C.CompanyID, Y.yYear DESC;";

                    // A case-insensitive set, so a DBName that differs from sys.databases only in
                    // case still matches.
                    HashSet<string> accessibleSet = new HashSet<string>(accessibleDatabases, StringComparer.OrdinalIgnoreCase);
                    CatalogCandidate candidate = new CatalogCandidate { DatabaseName = catalogDatabaseName };

                    using (SqlCommand command = new SqlCommand(rowsSql, connection))
                    {
                        // The join runs on its own 30-second limit, separate from the 8-second
                        // connect timeout.
                        command.CommandTimeout = 30;
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string operationalDatabaseName = reader["DBName"] == DBNull.Value ? string.Empty : reader["DBName"].ToString().Trim();
                                // Year rows whose DBName is blank, or names a database the login
                                // cannot open, are skipped. The name is trimmed before the lookup.
                                if (string.IsNullOrWhiteSpace(operationalDatabaseName) || !accessibleSet.Contains(operationalDatabaseName))
                                    continue;

                                int companyId;
                                // CompanyID and yYear are parsed from their text form. A row whose
                                // value does not parse as an int is skipped instead of failing the
                                // whole catalog.
                                if (!int.TryParse(reader["CompanyID"].ToString(), out companyId)) continue;

                                int financialYear;
                                if (!int.TryParse(reader["yYear"].ToString(), out financialYear)) continue;

                                Guid parsedGuid;
                                Guid? globalCompanyId = null;
                                // A NULL or unparsable GCompanyID leaves the global id null.
                                if (reader["GCompanyID"] != DBNull.Value && Guid.TryParse(reader["GCompanyID"].ToString(), out parsedGuid))
                                    globalCompanyId = parsedGuid;

                                candidate.Rows.Add(new CatalogRow
                                {
                                    CompanyId = companyId,
                                    GlobalCompanyId = globalCompanyId,
                                    CompanyName = reader["CompName"] == DBNull.Value ? string.Empty : reader["CompName"].ToString(),
                                    CompanyStaff = reader["CompStaf"] == DBNull.Value ? string.Empty : reader["CompStaf"].ToString(),
                                    FinancialYear = financialYear,
                                    DatabaseName = operationalDatabaseName,
                                    FromDate = reader["FromDate"] == DBNull.Value ? string.Empty : reader["FromDate"].ToString(),
                                    ToDate = reader["ToDate"] == DBNull.Value ? string.Empty : reader["ToDate"].ToString()
                                });
                            }
                        }
                    }

                    // A database whose rows were all filtered out counts as no catalog.
                    return candidate.Rows.Count == 0 ? null : candidate;
                }
            }
            catch (SqlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Candidates are ranked by the most distinct companies, then the most distinct year
        /// databases, then the most rows. Ties go to the database name first in case-insensitive
        /// order. For example, a candidate with 3 companies beats one with 2, whatever their row
        /// counts.
        /// </summary>
        private static CatalogCandidate SelectBestCandidate(IList<CatalogCandidate> candidates, string preferredOperationalDatabaseName)
        {
            return candidates
                .OrderByDescending(x => x.Rows.Select(r => r.CompanyId).Distinct().Count())
                .ThenByDescending(x => x.Rows.Select(r => r.DatabaseName).Distinct(StringComparer.OrdinalIgnoreCase).Count())
                .ThenByDescending(x => x.Rows.Count)
                .ThenBy(x => x.DatabaseName, StringComparer.OrdinalIgnoreCase)
                .First();
        }

        /// <summary>
        /// Server details and user database names read through master. The list is created in the
        /// constructor, so it is never null.
        /// </summary>
        private sealed class ServerSnapshot
        {
            public string ServerName { get; set; }
            public string SqlServerVersion { get; set; }
            public List<string> AccessibleDatabases { get; private set; }
            public ServerSnapshot() { AccessibleDatabases = new List<string>(); }
        }

        /// <summary>
        /// One database tried as a catalog, together with the rows that passed filtering.
        /// </summary>
        private sealed class CatalogCandidate
        {
            public string DatabaseName { get; set; }
            public List<CatalogRow> Rows { get; private set; }
            public CatalogCandidate() { Rows = new List<CatalogRow>(); }
        }

        /// <summary>
        /// One Company-by-Years row after filtering. The dates stay as text.
        /// </summary>
        private sealed class CatalogRow
        {
            public int CompanyId { get; set; }
            public Guid? GlobalCompanyId { get; set; }
            public string CompanyName { get; set; }
            public string CompanyStaff { get; set; }
            public int FinancialYear { get; set; }
            public string DatabaseName { get; set; }
            public string FromDate { get; set; }
            public string ToDate { get; set; }
        }
    }
}
