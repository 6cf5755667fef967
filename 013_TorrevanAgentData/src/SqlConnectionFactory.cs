/*
 * Keeps one connection string and hands out new SqlConnection objects that have not been opened.
 * Callers own and dispose each one. ForDatabase derives a factory for another catalog from the
 * same settings, and FromConfig builds a factory from a named entry in the application
 * configuration.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace Torrevan.Agent.Data
{
    public sealed class SqlConnectionFactory : ISqlConnectionFactory
    {
        private readonly string _connectionString;

        public SqlConnectionFactory(string connectionString)
        {
            // A null, empty or whitespace connection string is rejected here, so Create never
            // builds a connection from blank settings.
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentException("Connection string is required.", nameof(connectionString));
            this._connectionString = connectionString;
        }

        /// <summary>
        /// Each call returns a new, unopened connection, and the caller opens and disposes it.
        /// </summary>
        public SqlConnection Create() => new SqlConnection(this._connectionString);

        /// <summary>
        /// Uses the same connection string as Create.
        /// </summary>
        public SqlConnection CreateAgentDatabaseConnection() => this.Create();

        /// <summary>
        /// Returns a new factory and leaves this one unchanged. Only InitialCatalog is replaced,
        /// plus ApplicationName when one is given, and every other setting from the source string
        /// is kept.
        /// </summary>
        public SqlConnectionFactory ForDatabase(string databaseName, string applicationName = null)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
                throw new ArgumentException("Database name is required.", nameof(databaseName));

            var builder = new SqlConnectionStringBuilder(this._connectionString)
            {
                InitialCatalog = databaseName
            };

            if (!string.IsNullOrWhiteSpace(applicationName))
                builder.ApplicationName = applicationName;

            return new SqlConnectionFactory(builder.ConnectionString);
        }

        /// <summary>
        /// A missing entry or a blank connection string throws ConfigurationErrorsException that
        /// names the entry.
        /// </summary>
        public static SqlConnectionFactory FromConfig(string name)
        {
            var settings = ConfigurationManager.ConnectionStrings[name];
            if (settings == null || string.IsNullOrWhiteSpace(settings.ConnectionString))
                throw new ConfigurationErrorsException("Connection string '" + name + "' was not found.");
            return new SqlConnectionFactory(settings.ConnectionString);
        }
    }
}
