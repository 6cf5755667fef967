/*
 * Two static helpers for SQL Server work on a caller's open connection and optional transaction.
 * GetNextInt64 reads every value of one dbo column under UPDLOCK and HOLDLOCK, narrowed by an
 * optional WHERE fragment and its parameters. It returns the largest value that converts to a
 * 64-bit integer plus one, or 1 when no value converts. TryConvertToInt64 and EscapeIdentifier
 * exist to serve that read. The metadata helpers give a NULL parameter the varbinary type for
 * binary-like columns, and build a SQL expression for whether a column is generated after checking
 * the server's catalog on the same connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace GalleLio.Data
{
    internal static class SqlServer2008Compatibility
    {
        /// <summary>
        /// The connection must already be open, and the transaction may be null; it is attached to
        /// the command as given. whereExpression is appended verbatim after WHERE, and any values
        /// it names come from parameters, whose null entries are skipped.
        /// </summary>
        public static long GetNextInt64(
            SqlConnection connection,
            SqlTransaction transaction,
            string tableName,
            string columnName,
            string whereExpression,
            params SqlParameter[] parameters)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("SQL connection must be open before reading the next number.");
            if (string.IsNullOrWhiteSpace(tableName)) throw new ArgumentException("Table name is required.", "tableName");
            if (string.IsNullOrWhiteSpace(columnName)) throw new ArgumentException("Column name is required.", "columnName");

            using (SqlCommand command = connection.CreateCommand())
            {
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless the command carries that transaction, so this assignment is required
                // whenever one is passed.
                command.Transaction = transaction;
                // UPDLOCK with HOLDLOCK keeps update and range locks on the scanned rows until the
                // transaction ends. A second caller doing the same read in its own transaction
                // therefore waits instead of seeing the same maximum. Both names are bracketed and
                // escaped, and the table is always looked up in dbo.
                command.CommandText =
                    "SELECT [" + EscapeIdentifier(columnName) + "] FROM dbo.[" + EscapeIdentifier(tableName) + "] WITH (UPDLOCK,HOLDLOCK)" +
                    (string.IsNullOrWhiteSpace(whereExpression) ? string.Empty : " WHERE " + whereExpression);

                if (parameters != null)
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        if (parameter != null) command.Parameters.Add(parameter);
                    }
                }

                // hasValue separates the case where no row converted from a real maximum of 0. The
                // maximum is taken in code over all returned rows, and rows whose value does not
                // convert are skipped.
                bool hasValue = false;
                long maximumValue = 0L;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        long rawValue;
                        if (!TryConvertToInt64(reader.GetValue(0), out rawValue)) continue;

                        // The first value that converts is taken even when it is negative. For
                        // example, values -5 and -2 give a maximum of -2 and a result of -1.
                        if (!hasValue || rawValue > maximumValue)
                        {
                            maximumValue = rawValue;
                            hasValue = true;
                        }
                    }
                }

                // No rows, or only NULL or unconvertible values, give 1.
                if (!hasValue) return 1L;
                // The check comes before the addition because long.MaxValue + 1 would wrap to
                // long.MinValue in an unchecked context.
                if (maximumValue == long.MaxValue)
                    throw new OverflowException("مقدار ستون " + columnName + " به حداکثر bigint رسیده است و شماره بعدی قابل تولید نیست.");

                return maximumValue + 1L;
            }
        }

        /// <summary>
        /// Returns false instead of throwing for null, DBNull, out-of-range or unparsable values,
        /// and result is left at 0 in those cases. The three catch blocks turn conversion
        /// exceptions into false as well.
        /// </summary>
        private static bool TryConvertToInt64(object value, out long result)
        {
            result = 0L;
            if (value == null || value == DBNull.Value) return false;

            try
            {
                // Integral types no wider than long convert exactly.
                if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is long)
                {
                    result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    return true;
                }

                if (value is uint)
                {
                    result = (uint)value;
                    return true;
                }

                if (value is ulong)
                {
                    // A ulong above long.MaxValue is rejected rather than wrapped.
                    ulong unsigned = (ulong)value;
                    if (unsigned > long.MaxValue) return false;
                    result = (long)unsigned;
                    return true;
                }

                if (value is decimal)
                {
                    // Fractions are cut toward zero before the range check: 12.9m gives 12 and
                    // -12.9m gives -12.
                    decimal rounded = decimal.Truncate((decimal)value);
                    if (rounded < long.MinValue || rounded > long.MaxValue) return false;
                    result = decimal.ToInt64(rounded);
                    return true;
                }

                if (value is double)
                {
                    // NaN and infinity are rejected, and 3.7 truncates to 3. Exactly 2^63 passes
                    // the comparison because long.MaxValue rounds up to 2^63 as a double.
                    // Convert.ToInt64 then throws OverflowException, which the catch turns into
                    // false.
                    double converted = Math.Truncate((double)value);
                    if (double.IsNaN(converted) || double.IsInfinity(converted) || converted < long.MinValue || converted > long.MaxValue) return false;
                    result = Convert.ToInt64(converted, CultureInfo.InvariantCulture);
                    return true;
                }

                if (value is float)
                {
                    // A float is widened to double and then follows the same truncate-and-range
                    // path.
                    double converted = Math.Truncate((double)(float)value);
                    if (double.IsNaN(converted) || double.IsInfinity(converted) || converted < long.MinValue || converted > long.MaxValue) return false;
                    result = Convert.ToInt64(converted, CultureInfo.InvariantCulture);
                    return true;
                }

                // Any other type, such as a text column, is formatted invariantly and parsed with
                // an optional sign and surrounding whitespace only. So " 42 " parses, while "12.0"
                // and "1,000" fail.
                string textValue = Convert.ToString(value, CultureInfo.InvariantCulture);
                return long.TryParse((textValue ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// Doubles each closing bracket so the name stays inside its brackets. For example, a]b
        /// becomes [a]]b] in the query.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return (value ?? string.Empty).Replace("]", "]]");
        }
    }

    internal static class SqlServerMetadataCompatibility
    {
        /// <summary>
        /// A NULL added with AddWithValue goes as nvarchar, which SQL Server does not convert to a
        /// binary, varbinary or image column, so for such a column the parameter is typed varbinary.
        /// </summary>
        public static void TypeNullForColumn(SqlParameter parameter, string columnTypeName)
        {
            // Only a DBNull value is retyped, and the column type name is compared without regard
            // to case. Non-null values and other column types keep whatever type the parameter
            // already had.
            if (parameter.Value == DBNull.Value && (string.Equals(columnTypeName, "binary", StringComparison.OrdinalIgnoreCase) || string.Equals(columnTypeName, "varbinary", StringComparison.OrdinalIgnoreCase) || string.Equals(columnTypeName, "image", StringComparison.OrdinalIgnoreCase)))
                parameter.SqlDbType = SqlDbType.VarBinary;
        }

        // generated_always_type exists only on SQL Server 2016 and later.
        public static string GetIsGeneratedSql(SqlConnection connection, SqlTransaction transaction, string columnAlias)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (connection.State != ConnectionState.Open)
                throw new InvalidOperationException("SQL connection must be open before reading server metadata.");

            // columnAlias is the alias that the caller's query gives to sys.columns. A blank alias
            // falls back to C, and any other alias is trimmed and inserted into the SQL text as
            // is.
            string alias = string.IsNullOrWhiteSpace(columnAlias) ? "C" : columnAlias.Trim();
            // The server is checked on every call. When the column is missing, the expression is
            // the constant 0, so the caller's query still compiles.
            return SupportsGeneratedAlwaysType(connection, transaction)
                ? "CASE WHEN " + alias + ".generated_always_type = 0 THEN 0 ELSE 1 END"
                : "CAST(0 AS int)";
        }

        private static bool SupportsGeneratedAlwaysType(SqlConnection connection, SqlTransaction transaction)
        {
            // sys.all_columns also lists the columns of system catalog views, so this looks for
            // generated_always_type among the columns of sys.columns itself.
            const string sql = @"
SELECT CASE WHEN EXISTS
(
    SELECT 1
    FROM sys.all_columns AC
    WHERE AC.object_id = OBJECT_ID(N'sys.columns')
      AND AC.name = N'generated_always_type'
) THEN 1 ELSE 0 END;";

            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }
    }
}
