/*
 * Models for picking a SQL Server source and describing what was found there. ConnectionProfile
 * holds server and credential settings and can validate them. It can also copy them onto another
 * database name and tell whether two profiles target the same database. Validate runs
 * ValidateServer before checking the database name, so server errors are reported first. Companies
 * carry their financial years, and a discovery result carries its companies. DatabaseIdentity
 * records the result of probing one database.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class ConnectionProfile
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public SqlAuthenticationMode AuthenticationMode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Windows authentication is the default, so UserName is only required after
        /// AuthenticationMode is switched to SqlServer.
        /// </summary>
        public ConnectionProfile()
        {
            AuthenticationMode = SqlAuthenticationMode.Windows;
        }

        /// <summary>
        /// Checks only server-level settings, so it can run before a database is chosen. It throws
        /// InvalidOperationException for a blank server name, or for a blank user name under
        /// SqlServer authentication. Password is never checked.
        /// </summary>
        public void ValidateServer()
        {
            if (string.IsNullOrWhiteSpace(ServerName))
                throw new InvalidOperationException("نام یا آدرس SQL Server وارد نشده است.");

            if (AuthenticationMode == SqlAuthenticationMode.SqlServer && string.IsNullOrWhiteSpace(UserName))
                throw new InvalidOperationException("برای SQL Server Authentication نام کاربری الزامی است.");
        }

        public void Validate()
        {
            ValidateServer();

            if (string.IsNullOrWhiteSpace(DatabaseName))
                throw new InvalidOperationException("سال مالی انتخاب نشده است و دیتابیس عملیاتی مشخص نیست.");
        }

        /// <summary>
        /// Returns a new profile with the same server, mode and credentials but the given database
        /// name. The receiver is left unchanged, and the new name is not validated here.
        /// </summary>
        public ConnectionProfile ForDatabase(string databaseName)
        {
            return new ConnectionProfile
            {
                ServerName = ServerName,
                DatabaseName = databaseName,
                AuthenticationMode = AuthenticationMode,
                UserName = UserName,
                Password = Password
            };
        }

        /// <summary>
        /// Compares the server and database names ignoring case and surrounding spaces, and treats
        /// null as empty. For example, "." with "Sales " matches "LOCALHOST" with "sales".
        /// Authentication mode and credentials are not compared.
        /// </summary>
        public bool PointsToSameDatabase(ConnectionProfile other)
        {
            if (other == null) return false;
            return string.Equals(NormalizeServer(ServerName), NormalizeServer(other.ServerName), StringComparison.OrdinalIgnoreCase)
                && string.Equals(DatabaseName == null ? string.Empty : DatabaseName.Trim(), other.DatabaseName == null ? string.Empty : other.DatabaseName.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps "." and "(local)" to "localhost" so these local aliases compare equal. Any other
        /// name, such as an IP address, is kept as typed apart from trimming.
        /// </summary>
        private static string NormalizeServer(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;
            var x = value.Trim();
            if (x == "." || x.Equals("(local)", StringComparison.OrdinalIgnoreCase)) return "localhost";
            return x;
        }
    }

    public sealed class TorrevanCompanyOption
    {
        public int CompanyId { get; set; }
        public Guid? GlobalCompanyId { get; set; }
        public string CompanyName { get; set; }
        public string CompanyStaff { get; set; }
        public string CatalogDatabaseName { get; set; }
        public List<TorrevanFinancialYearOption> Years { get; private set; }

        public TorrevanCompanyOption()
        {
            Years = new List<TorrevanFinancialYearOption>();
        }

        /// <summary>
        /// Uses the trimmed company name when it is present. If the name is blank, it falls back to
        /// a fixed label followed by CompanyId, so the list text is never empty.
        /// </summary>
        public string DisplayText
        {
            get
            {
                return !string.IsNullOrWhiteSpace(CompanyName)
                    ? CompanyName.Trim()
                    : "\u0634\u0631\u06a9\u062a " + CompanyId.ToString();
            }
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }

    public sealed class TorrevanFinancialYearOption
    {
        public int CompanyId { get; set; }
        public int FinancialYear { get; set; }
        public string DatabaseName { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string CatalogDatabaseName { get; set; }

        public string DisplayText
        {
            get
            {
                // A FinancialYear of zero or less shows a generic label instead of the number. The
                // trimmed date range is appended in parentheses only when both FromDate and ToDate
                // are non-blank; otherwise just the prefix is returned.
                var prefix = FinancialYear > 0 ? FinancialYear.ToString() : "سال مالی";
                if (!string.IsNullOrWhiteSpace(FromDate) && !string.IsNullOrWhiteSpace(ToDate))
                    return prefix + "  (" + FromDate.Trim() + " تا " + ToDate.Trim() + ")";
                return prefix;
            }
        }

        public override string ToString()
        {
            return DisplayText;
        }
    }

    public sealed class TorrevanCatalogDiscoveryResult
    {
        public string ServerName { get; set; }
        public string SqlServerVersion { get; set; }
        public string CatalogDatabaseName { get; set; }
        public List<TorrevanCompanyOption> Companies { get; private set; }

        public TorrevanCatalogDiscoveryResult()
        {
            Companies = new List<TorrevanCompanyOption>();
        }
    }

    public sealed class DatabaseIdentity
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string SqlServerVersion { get; set; }
        public bool HasSanadTable { get; set; }
        public bool HasSanadradTable { get; set; }
        /// <summary>
        /// True only when both table flags are set; one table alone is not enough.
        /// </summary>
        public bool LooksLikeTorrevanDatabase { get { return HasSanadTable && HasSanadradTable; } }
    }
}
