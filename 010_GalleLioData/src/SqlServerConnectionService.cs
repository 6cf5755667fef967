/*
 * Turns a ConnectionProfile into SqlClient connection strings and tests a profile by connecting
 * with it. Both public builders validate the profile first and then share Build, which sets an
 * 8-second connect timeout, an application name, and either a Windows or a SQL login according to
 * the profile's authentication mode. Test opens a connection to the profile's database and reads
 * the server name, current database and product version, plus whether dbo.tblSanad and
 * dbo.tblSanadrad exist. Any exception is reported as a failed DatabaseIdentity rather than
 * thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using GalleLio.Core;

namespace GalleLio.Data
{
    public sealed class SqlServerConnectionService
    {
        public string BuildConnectionString(ConnectionProfile profile)
        {
            if (profile == null) throw new ArgumentNullException("profile");
            profile.Validate();
            return Build(profile, profile.DatabaseName);
        }

        public string BuildServerConnectionString(ConnectionProfile profile, string initialCatalog = "master")
        {
            if (profile == null) throw new ArgumentNullException("profile");
            profile.ValidateServer();
            // A blank initialCatalog falls back to master, and any other value is trimmed.
            return Build(profile, string.IsNullOrWhiteSpace(initialCatalog) ? "master" : initialCatalog.Trim());
        }

        private static string Build(ConnectionProfile profile, string databaseName)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = profile.ServerName.Trim(),
                InitialCatalog = databaseName,
                ConnectTimeout = 8,
                ApplicationName = "GalleLio",
                PersistSecurityInfo = false
            };

            if (profile.AuthenticationMode == SqlAuthenticationMode.Windows)
            {
                // With Windows authentication, the profile's user name and password are left out
                // of the string.
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.IntegratedSecurity = false;
                builder.UserID = (profile.UserName ?? string.Empty).Trim();
                // Unlike the user name, the password is not trimmed, so leading or trailing spaces
                // stay part of it.
                builder.Password = profile.Password ?? string.Empty;
            }

            return builder.ConnectionString;
        }

        public DatabaseIdentity Test(ConnectionProfile profile)
        {
            var result = new DatabaseIdentity();
            // Every exception lands in the catch, including a null profile or failed validation
            // inside BuildConnectionString. Callers read Success and ErrorMessage instead of
            // catching.
            try
            {
                string connectionString = BuildConnectionString(profile);
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    const string sql = @"
SELECT
    CAST(SERVERPROPERTY('ServerName') AS nvarchar(256)) AS ServerName,
    DB_NAME() AS DatabaseName,
    CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)) AS ProductVersion,
    CASE WHEN OBJECT_ID(N'dbo.tblSanad', N'U') IS NOT NULL THEN 1 ELSE 0 END AS HasSanad,
    CASE WHEN OBJECT_ID(N'dbo.tblSanadrad', N'U') IS NOT NULL THEN 1 ELSE 0 END AS HasSanadrad;";

                    using (var command = new SqlCommand(sql, connection))
                    using (var reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (!reader.Read()) throw new InvalidOperationException("SQL Server پاسخی برای شناسایی دیتابیس برنگرداند.");
                        // NULL text values become empty strings, and the two table checks come
                        // back as 1 or 0.
                        result.ServerName = reader["ServerName"] == DBNull.Value ? string.Empty : reader["ServerName"].ToString();
                        result.DatabaseName = reader["DatabaseName"] == DBNull.Value ? string.Empty : reader["DatabaseName"].ToString();
                        result.SqlServerVersion = reader["ProductVersion"] == DBNull.Value ? string.Empty : reader["ProductVersion"].ToString();
                        result.HasSanadTable = Convert.ToInt32(reader["HasSanad"]) == 1;
                        result.HasSanadradTable = Convert.ToInt32(reader["HasSanadrad"]) == 1;
                    }
                }
                // Success is set only after every field has been read.
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.ErrorMessage = ex.Message;
            }
            return result;
        }
    }
}
