/*
 * Builds an unopened SqlConnection from a connection string, and rejects a null, empty or
 * whitespace-only string with ArgumentException.
 */
using System;
using System.Data.SqlClient;

namespace GalleLio.Data
{
    public sealed class SqlConnectionFactory
    {
        public SqlConnection Create(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString))
                throw new ArgumentException("Connection string is required.", "connectionString");

            return new SqlConnection(connectionString);
        }
    }
}
