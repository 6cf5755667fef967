/*
 * Copies rows of a SQL Server database from a source connection into a destination connection
 * under the destination transaction, pulling in the rows they depend on first. Catalog queries
 * answer whether tables and columns exist, which flags each column has and which foreign keys link
 * tables, on whichever connection is passed. Generic readers and DataRow getters sit on top of
 * these. UpsertRow is the core: it copies parent rows named by destination foreign keys, then rows
 * named by Guid column names, then inserts or updates the row itself; CopyRows and
 * CopyDirectChildren run it over sets of rows. A shared HashSet of row keys, held only while a
 * copy is in progress, stops nested copies from re-entering the same row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace GalleLio.Data
{
    internal static class TreasurySqlGraph
    {
        /// <summary>
        /// Checks whether a user table of this name exists in the dbo schema of the given
        /// connection. The 'U' type filter means views or other objects with the name count as
        /// absent.
        /// </summary>
        internal static bool TableExists(SqlConnection c, SqlTransaction tx, string table)
        {
            using (var cmd = c.CreateCommand())
            {
                // Assigned because a command on a connection that has an open transaction must
                // carry that transaction; callers pass null for the source connection.
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT CASE WHEN OBJECT_ID(@T,'U') IS NULL THEN 0 ELSE 1 END";
                cmd.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                // The CASE makes the scalar always 0 or 1, never NULL, so the conversion cannot
                // see DBNull.
                return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        /// <summary>
        /// COL_LENGTH is NULL when either the table or the column is missing, so a false result
        /// does not say which one is absent.
        /// </summary>
        internal static bool ColumnExists(SqlConnection c, SqlTransaction tx, string table, string column)
        {
            // A blank candidate name is rejected before any round trip; FindFirstExistingColumn
            // relies on this when callers pass empty entries.
            if (string.IsNullOrWhiteSpace(column)) return false;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT CASE WHEN COL_LENGTH(@T,@C) IS NULL THEN 0 ELSE 1 END";
                cmd.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                cmd.Parameters.Add("@C", SqlDbType.NVarChar, 128).Value = column;
                return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        internal sealed class ColumnInfo
        {
            public string Name;
            public string TypeName;
            public bool IsNullable;
            public bool IsIdentity;
            public bool IsComputed;
            public bool HasDefault;
            public bool IsGenerated;
            public bool IsRowGuid;
            public bool IsPrimaryKey;
            /// <summary>
            /// True for both spellings of the row-version type. UpsertRow never writes such
            /// columns, because the server generates their values.
            /// </summary>
            public bool IsTimestamp { get { return string.Equals(TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(TypeName, "rowversion", StringComparison.OrdinalIgnoreCase); } }
        }

        /// <summary>
        /// Returns one ColumnInfo per column of dbo.table in column_id order, or an empty list when
        /// the table does not exist because OBJECT_ID yields NULL. Type names come from
        /// user_type_id, so an alias type reports its own name and not its base type.
        /// </summary>
        internal static List<ColumnInfo> ReadColumns(SqlConnection c, SqlTransaction tx, string table)
        {
            // SqlServerMetadataCompatibility supplies the SQL text for the sixth selected value,
            // written against the alias C; it is read back as an int, so the expression must yield
            // an integer.
            var generatedExpression = SqlServerMetadataCompatibility.GetIsGeneratedSql(c, tx, "C");
            var sql = "\nSELECT C.name,T.name,C.is_nullable,C.is_identity,C.is_computed,\n       CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END,\n       " + generatedExpression + ",\n       C.is_rowguidcol,\n       CASE WHEN PK.column_id IS NULL THEN 0 ELSE 1 END\nFROM sys.columns C\nINNER JOIN sys.types T ON C.user_type_id=T.user_type_id\nLEFT JOIN (\n    SELECT IC.object_id,IC.column_id\n    FROM sys.indexes I INNER JOIN sys.index_columns IC ON I.object_id=IC.object_id AND I.index_id=IC.index_id\n    WHERE I.is_primary_key=1\n) PK ON PK.object_id=C.object_id AND PK.column_id=C.column_id\nWHERE C.object_id=OBJECT_ID(@T)\nORDER BY C.column_id";
            var list = new List<ColumnInfo>();
            using (var cmd = new SqlCommand(sql, c, tx))
            {
                // The name is bound as a parameter, so it is never pasted into the query text.
                cmd.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read()) list.Add(new ColumnInfo { Name = r.GetString(0), TypeName = r.GetString(1), IsNullable = r.GetBoolean(2), IsIdentity = r.GetBoolean(3), IsComputed = r.GetBoolean(4), HasDefault = r.GetInt32(5) != 0, IsGenerated = r.GetInt32(6) != 0, IsRowGuid = r.GetBoolean(7), IsPrimaryKey = r.GetInt32(8) != 0 });
                }
            }
            return list;
        }

        internal sealed class ForeignKeyInfo
        {
            public string ChildTable;
            public string ChildColumn;
            public string ParentTable;
            public string ParentColumn;
        }

        /// <summary>
        /// Lists the foreign keys declared on childTable, one entry per column pair, so a
        /// two-column key yields two entries. Each entry names the referenced table and column,
        /// which PrepareParentDependencies copies first.
        /// </summary>
        internal static List<ForeignKeyInfo> ReadParentForeignKeys(SqlConnection c, SqlTransaction tx, string childTable)
        {
            var list = new List<ForeignKeyInfo>();
            using (var cmd = new SqlCommand(@"
SELECT OBJECT_NAME(FKC.parent_object_id),PC.name,OBJECT_NAME(FKC.referenced_object_id),RC.name
FROM sys.foreign_key_columns FKC
INNER JOIN sys.columns PC ON PC.object_id=FKC.parent_object_id AND PC.column_id=FKC.parent_column_id
INNER JOIN sys.columns RC ON RC.object_id=FKC.referenced_object_id AND RC.column_id=FKC.referenced_column_id
WHERE FKC.parent_object_id=OBJECT_ID(@T)", c, tx))
            {
                cmd.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + childTable;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read()) list.Add(new ForeignKeyInfo { ChildTable = r.GetString(0), ChildColumn = r.GetString(1), ParentTable = r.GetString(2), ParentColumn = r.GetString(3) });
                }
            }
            return list;
        }

        /// <summary>
        /// Same query shape as ReadParentForeignKeys but filtered on the referenced side, so each
        /// entry is a table and column that point at parentTable.
        /// </summary>
        internal static List<ForeignKeyInfo> ReadChildForeignKeys(SqlConnection c, SqlTransaction tx, string parentTable)
        {
            var list = new List<ForeignKeyInfo>();
            using (var cmd = new SqlCommand(@"
SELECT OBJECT_NAME(FKC.parent_object_id),PC.name,OBJECT_NAME(FKC.referenced_object_id),RC.name
FROM sys.foreign_key_columns FKC
INNER JOIN sys.columns PC ON PC.object_id=FKC.parent_object_id AND PC.column_id=FKC.parent_column_id
INNER JOIN sys.columns RC ON RC.object_id=FKC.referenced_object_id AND RC.column_id=FKC.referenced_column_id
WHERE FKC.referenced_object_id=OBJECT_ID(@T)", c, tx))
            {
                cmd.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + parentTable;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read()) list.Add(new ForeignKeyInfo { ChildTable = r.GetString(0), ChildColumn = r.GetString(1), ParentTable = r.GetString(2), ParentColumn = r.GetString(3) });
                }
            }
            return list;
        }

        /// <summary>
        /// Loads every column of matching rows into a DataTable named after the table. A missing
        /// table yields an empty, column-less table, not an exception. whereSql is appended
        /// verbatim after WHERE, so it must be valid SQL whose parameter names match the supplied
        /// parameters.
        /// </summary>
        internal static DataTable ReadRows(SqlConnection c, SqlTransaction tx, string table, string whereSql, IEnumerable<SqlParameter> parameters)
        {
            var dt = new DataTable(table);
            if (!TableExists(c, tx, table)) return dt;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT * FROM dbo.[" + Escape(table) + "]" + (string.IsNullOrWhiteSpace(whereSql) ? string.Empty : " WHERE " + whereSql);
                // Each parameter is copied because ADO.NET lets a SqlParameter belong to only one
                // command's collection at a time; the copy keeps name, SqlDbType, Size and Value
                // only.
                if (parameters != null) foreach (var p in parameters) cmd.Parameters.Add(CloneParameter(p));
                // 120 seconds instead of the 30-second default, since filters on large tables may
                // scan.
                cmd.CommandTimeout = 120;
                using (var da = new SqlDataAdapter(cmd)) da.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Reads the whole table with no filter.
        /// </summary>
        internal static DataTable ReadRows(SqlConnection c, SqlTransaction tx, string table) { return ReadRows(c, tx, table, null, (IEnumerable<SqlParameter>)null); }
        /// <summary>
        /// With no parameters supplied, params passes an empty array, which the loop above simply
        /// skips.
        /// </summary>
        internal static DataTable ReadRows(SqlConnection c, SqlTransaction tx, string table, string whereSql, params SqlParameter[] parameters) { return ReadRows(c, tx, table, whereSql, (IEnumerable<SqlParameter>)parameters); }

        /// <summary>
        /// Returns the first row whose column equals value, or null when the table or column is
        /// missing or nothing matches. With several matches the choice follows the server's row
        /// order, since there is no ORDER BY.
        /// </summary>
        internal static DataRow ReadSingle(SqlConnection c, SqlTransaction tx, string table, string column, object value)
        {
            if (!TableExists(c, tx, table) || !ColumnExists(c, tx, table, column)) return null;
            // The column name is bracketed and escaped because it becomes part of the SQL text,
            // while the value travels as @V.
            var dt = ReadRows(c, tx, table, "[" + Escape(column) + "]=@V", new[] { MakeParameter("@V", value) });
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>
        /// Answers presence with EXISTS, so the server can stop at the first match instead of
        /// transferring rows.
        /// </summary>
        internal static bool Exists(SqlConnection c, SqlTransaction tx, string table, string column, object value)
        {
            if (!TableExists(c, tx, table) || !ColumnExists(c, tx, table, column)) return false;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[" + Escape(table) + "] WHERE [" + Escape(column) + "]=@V) THEN 1 ELSE 0 END";
                cmd.Parameters.Add(MakeParameter("@V", value));
                return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        /// <summary>
        /// Counts matching rows, with 0 for a missing table; the whereSql and parameter rules match
        /// ReadRows.
        /// </summary>
        internal static int Count(SqlConnection c, SqlTransaction tx, string table, string whereSql, IEnumerable<SqlParameter> parameters)
        {
            if (!TableExists(c, tx, table)) return 0;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT COUNT_BIG(*) FROM dbo.[" + Escape(table) + "]" + (string.IsNullOrWhiteSpace(whereSql) ? string.Empty : " WHERE " + whereSql);
                if (parameters != null) foreach (var p in parameters) cmd.Parameters.Add(CloneParameter(p));
                // COUNT_BIG returns bigint; the value is clamped first, so 3,000,000,000 becomes
                // 2,147,483,647 and the checked cast cannot overflow.
                return checked((int)Math.Min(int.MaxValue, Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture)));
            }
        }

        internal static int Count(SqlConnection c, SqlTransaction tx, string table, string whereSql, params SqlParameter[] parameters) { return Count(c, tx, table, whereSql, (IEnumerable<SqlParameter>)parameters); }

        /// <summary>
        /// Tries each name in turn, ignoring case, and returns the first value that parses as a
        /// Guid; otherwise Guid.Empty. Values go through a string, so both uniqueidentifier and
        /// text columns work, and a null or empty names array also gives Guid.Empty.
        /// </summary>
        internal static Guid GetGuid(DataRow row, params string[] names)
        {
            if (row == null) return Guid.Empty;
            foreach (var n in names ?? new string[0])
            {
                var col = FindColumn(row.Table.Columns, n);
                if (col == null) continue;
                var v = row[col];
                Guid id;
                // An unparsable value does not stop the search: the next candidate name is tried.
                if (v != null && v != DBNull.Value && Guid.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), out id)) return id;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Returns the first non-null value among the named columns as text, or an empty string. It
        /// uses CurrentCulture, so numbers and dates are formatted for the running thread, unlike
        /// GetGuid and GetDecimal.
        /// </summary>
        internal static string GetString(DataRow row, params string[] names)
        {
            if (row == null) return string.Empty;
            foreach (var n in names ?? new string[0])
            {
                var col = FindColumn(row.Table.Columns, n);
                if (col == null) continue;
                var v = row[col];
                if (v != null && v != DBNull.Value) return Convert.ToString(v, CultureInfo.CurrentCulture) ?? string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the first named value convertible to decimal, else 0. A conversion failure is
        /// swallowed and the next name tried, so a text column holding "abc" falls through to the
        /// next candidate.
        /// </summary>
        internal static decimal GetDecimal(DataRow row, params string[] names)
        {
            if (row == null) return 0;
            foreach (var n in names ?? new string[0])
            {
                var col = FindColumn(row.Table.Columns, n);
                if (col == null || row[col] == DBNull.Value) continue;
                try { return Convert.ToDecimal(row[col], CultureInfo.InvariantCulture); } catch { }
            }
            return 0;
        }

        /// <summary>
        /// Returns the first candidate that is a column of the table in the given connection, in
        /// the caller's order, or an empty string when none match.
        /// </summary>
        internal static string FindFirstExistingColumn(SqlConnection c, SqlTransaction tx, string table, params string[] candidates)
        {
            foreach (var candidate in candidates ?? new string[0]) if (ColumnExists(c, tx, table, candidate)) return candidate;
            return string.Empty;
        }

        /// <summary>
        /// Picks the column that identifies rows by Guid: a preferred name is used only if it
        /// exists and is uniqueidentifier. After that comes a uniqueidentifier primary key, then a
        /// ROWGUIDCOL, then a uniqueidentifier named G...ID. For example, a non-key, non-rowguid
        /// uniqueidentifier GCashID is found by the third rule. An empty string means the table has
        /// no such column.
        /// </summary>
        internal static string FindGuidIdentityColumn(SqlConnection c, SqlTransaction tx, string table, params string[] preferred)
        {
            // The column list is re-read for each preferred name that exists, so each one costs an
            // extra metadata round trip.
            foreach (var p in preferred ?? new string[0]) if (ColumnExists(c, tx, table, p) && ReadColumns(c, tx, table).Any(x => string.Equals(x.Name, p, StringComparison.OrdinalIgnoreCase) && string.Equals(x.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase))) return p;
            var cols = ReadColumns(c, tx, table);
            var col = cols.FirstOrDefault(x => string.Equals(x.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase) && x.IsPrimaryKey)
                   ?? cols.FirstOrDefault(x => string.Equals(x.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase) && x.IsRowGuid)
                   ?? cols.FirstOrDefault(x => string.Equals(x.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase) && x.Name.StartsWith("G", StringComparison.OrdinalIgnoreCase) && x.Name.EndsWith("ID", StringComparison.OrdinalIgnoreCase));
            return col == null ? string.Empty : col.Name;
        }

        /// <summary>
        /// Copies one source row into destination table, first copying what it depends on. Returns
        /// 0 when nothing is written (null row, row already in progress, or existing row with
        /// allowUpdate false), 1 after an insert and 2 after an update. A missing destination table
        /// throws InvalidOperationException.
        /// </summary>
        internal static int UpsertRow(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, DataRow sourceRow, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> explicitOverrides, HashSet<string> recursionGuard, bool allowUpdate)
        {
            if (sourceRow == null) return 0;
            if (!TableExists(destination, tx, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس مقصد پیدا نشد.");
            // The guard key combines the table name with the row's Guid identity, or with its
            // leading values when the table has none, so the same Guid in two tables gives two
            // keys.
            var guard = table + ":" + GetRowGuard(source, table, sourceRow);
            // A key already in the set means this row is an ancestor in the current chain of
            // nested copies, so returning here breaks foreign-key cycles.
            if (recursionGuard != null && recursionGuard.Contains(guard)) return 0;
            if (recursionGuard != null) recursionGuard.Add(guard);
            try
            {
                // Always works on a private case-insensitive copy, because
                // PrepareParentDependencies adds remapped foreign-key values that must not leak
                // into the caller's dictionary.
                var overrides = explicitOverrides == null ? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, object>(explicitOverrides, StringComparer.OrdinalIgnoreCase);
                // Parents go first so that the insert below does not violate destination foreign
                // keys; the second step covers Guid references that carry no declared foreign key.
                PrepareParentDependencies(source, destination, tx, table, sourceRow, destinationCompanyId, destinationGlobalCompanyId, overrides, recursionGuard);
                EnsureNamedGuidDependencies(source, destination, tx, sourceRow, destinationCompanyId, destinationGlobalCompanyId, recursionGuard);
                // The identity column is chosen from the destination schema, but its value is read
                // from the source row; without such a column, id stays empty and the row is always
                // inserted.
                var idColumn = FindGuidIdentityColumn(destination, tx, table);
                var id = string.IsNullOrWhiteSpace(idColumn) ? Guid.Empty : GetGuid(sourceRow, idColumn);
                var exists = id != Guid.Empty && Exists(destination, tx, table, idColumn, id);
                if (exists && !allowUpdate) return 0;

                var destCols = ReadColumns(destination, tx, table);
                // A destination column is written only if the server does not generate it and a
                // value exists for it: in the source row, in overrides, or as CompanyID or
                // GCompanyID, which ResolveWriteValue supplies.
                var writable = destCols.Where(x => !x.IsIdentity && !x.IsComputed && !x.IsGenerated && !x.IsTimestamp && (FindColumn(sourceRow.Table.Columns, x.Name) != null || overrides.ContainsKey(x.Name) || string.Equals(x.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) || string.Equals(x.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase))).ToList();
                // Throws InvalidOperationException rather than running an INSERT with an empty
                // column list.
                if (writable.Count == 0) throw new InvalidOperationException("ستون قابل نوشتن برای dbo." + table + " پیدا نشد.");
                if (exists)
                {
                    using (var cmd = destination.CreateCommand())
                    {
                        cmd.Transaction = tx;
                        var sets = new List<string>(); int i = 0;
                        // The identity column is left out of SET, since it is the WHERE key and
                        // already equal.
                        foreach (var col in writable.Where(x => !string.Equals(x.Name, idColumn, StringComparison.OrdinalIgnoreCase)))
                        {
                            var p = "@p" + i++;
                            sets.Add("[" + Escape(col.Name) + "]=" + p);
                            cmd.Parameters.Add(MakeParameter(p, ResolveWriteValue(sourceRow, col.Name, overrides, destinationCompanyId, destinationGlobalCompanyId)));
                        }
                        // When every writable column is the key, no UPDATE runs, yet the method
                        // still reports 2.
                        if (sets.Count > 0)
                        {
                            cmd.CommandText = "UPDATE dbo.[" + Escape(table) + "] SET " + string.Join(",", sets) + " WHERE [" + Escape(idColumn) + "]=@Id";
                            cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                            cmd.CommandTimeout = 120;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Reports an update even when the column values were already identical.
                    return 2;
                }
                using (var cmd = destination.CreateCommand())
                {
                    cmd.Transaction = tx;
                    // Parameters are numbered @p0, @p1, … in column order, so values cannot land
                    // in the wrong column.
                    var names = new List<string>(); var values = new List<string>(); int i = 0;
                    foreach (var col in writable)
                    {
                        var p = "@p" + i++;
                        names.Add("[" + Escape(col.Name) + "]"); values.Add(p);
                        cmd.Parameters.Add(MakeParameter(p, ResolveWriteValue(sourceRow, col.Name, overrides, destinationCompanyId, destinationGlobalCompanyId)));
                    }
                    cmd.CommandText = "INSERT INTO dbo.[" + Escape(table) + "] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", values) + ")";
                    cmd.CommandTimeout = 120; cmd.ExecuteNonQuery();
                }
                return 1;
            }
            finally { if (recursionGuard != null) recursionGuard.Remove(guard); }
        }

        /// <summary>
        /// Resolves a column's value in priority order: an explicit override (null becomes DBNull),
        /// then the destination company number for CompanyID, then the global company Guid for
        /// GCompanyID when one was given, then the source row's value. A column found nowhere
        /// yields DBNull.
        /// </summary>
        private static object ResolveWriteValue(DataRow row, string column, IDictionary<string, object> overrides, int companyId, Guid? globalCompanyId)
        {
            object o; if (overrides != null && overrides.TryGetValue(column, out o)) return o ?? DBNull.Value;
            if (string.Equals(column, "CompanyID", StringComparison.OrdinalIgnoreCase)) return companyId;
            if (string.Equals(column, "GCompanyID", StringComparison.OrdinalIgnoreCase) && globalCompanyId.HasValue) return globalCompanyId.Value;
            var col = FindColumn(row.Table.Columns, column);
            return col == null ? DBNull.Value : row[col];
        }

        /// <summary>
        /// For each destination foreign key on the child table, copies the referenced source row
        /// and, where the parent has a Guid identity, rewrites the child's key value to the one
        /// found in the destination. Company, user and audit references, and references to
        /// tblSanad, are never followed.
        /// </summary>
        private static void PrepareParentDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, DataRow child, int companyId, Guid? globalCompanyId, Dictionary<string, object> overrides, HashSet<string> guard)
        {
            foreach (var fk in ReadParentForeignKeys(destination, tx, table))
            {
                if (IsCompanyOrUserReference(fk.ChildColumn, fk.ParentTable) || string.Equals(fk.ParentTable, "tblSanad", StringComparison.OrdinalIgnoreCase)) continue;
                var co = FindColumn(child.Table.Columns, fk.ChildColumn); if (co == null) continue;
                var val = child[co]; if (val == null || val == DBNull.Value) continue;
                // Source tables use a null transaction, because the source connection is not part
                // of tx.
                if (!TableExists(source, null, fk.ParentTable) || !ColumnExists(source, null, fk.ParentTable, fk.ParentColumn)) continue;
                var parentId = FindGuidIdentityColumn(source, null, fk.ParentTable);
                // Without a Guid identity, a parent that already matches by key value is left
                // alone, since there is nothing else to match rows by.
                if (string.IsNullOrWhiteSpace(parentId) && Exists(destination, tx, fk.ParentTable, fk.ParentColumn, val)) continue;
                var parentRow = ReadSingle(source, null, fk.ParentTable, fk.ParentColumn, val); if (parentRow == null) continue;
                // allowUpdate is false, so an existing parent is never overwritten; only missing
                // parents are inserted.
                UpsertRow(source, destination, tx, fk.ParentTable, parentRow, companyId, globalCompanyId, null, guard, false);
                parentId = FindGuidIdentityColumn(source, null, fk.ParentTable);
                Guid newId = string.IsNullOrWhiteSpace(parentId) ? Guid.Empty : GetGuid(parentRow, parentId);
                if (newId != Guid.Empty && ColumnExists(destination, tx, fk.ParentTable, parentId))
                {
                    // Looks up the referenced key column in the destination row that has the same
                    // Guid as the source parent. For example, if the parent's integer key is 7 in
                    // the source but 42 in the destination for that Guid, the child is written
                    // with 42.
                    var mapped = ReadScalarByValue(destination, tx, fk.ParentTable, fk.ParentColumn, parentId, newId);
                    if (mapped != null && mapped != DBNull.Value) overrides[fk.ChildColumn] = mapped;
                }
            }
        }

        /// <summary>
        /// Scans every Guid-typed column of the row with a non-empty value and, from the column
        /// name alone, copies the matching row from a known table when it is absent. The first
        /// matching branch wins, so the order of the checks decides where a name goes.
        /// </summary>
        private static void EnsureNamedGuidDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow row, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                if (col.DataType != typeof(Guid) || row[col] == DBNull.Value) continue;
                Guid id; if (!Guid.TryParse(Convert.ToString(row[col], CultureInfo.InvariantCulture), out id) || id == Guid.Empty) continue;
                string n = col.ColumnName;
                // Company, user and audit columns, and names starting with GSanad, are skipped the
                // same way PrepareParentDependencies skips them.
                if (IsCompanyOrUserReference(n, string.Empty) || n.StartsWith("GSanad", StringComparison.OrdinalIgnoreCase)) continue;
                // Names holding AccID but not AccountID (such as GAccID) go to tblCoding; names
                // holding AccountID fall through to the later EnsureAccount branch.
                if (n.IndexOf("AccID", StringComparison.OrdinalIgnoreCase) >= 0 && n.IndexOf("AccountID", StringComparison.OrdinalIgnoreCase) < 0) EnsureKnownGuid(source, destination, tx, "tblCoding", "GAccID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("Tafzil", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("SubDetail", StringComparison.OrdinalIgnoreCase) >= 0) EnsureSubDetail(source, destination, tx, id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("CashID", StringComparison.OrdinalIgnoreCase) >= 0) EnsureKnownGuid(source, destination, tx, "Cash", "GCashID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("TankhahID", StringComparison.OrdinalIgnoreCase) >= 0) EnsureKnownGuid(source, destination, tx, "Tankhah", "GTankhahID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("KartKhanID", StringComparison.OrdinalIgnoreCase) >= 0) EnsureKnownGuid(source, destination, tx, "DefineKartKhan", "GKartKhanID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("AccountID", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("BankID", StringComparison.OrdinalIgnoreCase) >= 0) EnsureAccount(source, destination, tx, id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("CustomerID", StringComparison.OrdinalIgnoreCase) >= 0) EnsureKnownGuid(source, destination, tx, "tblCustomer", "GCustomerID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("Employ", StringComparison.OrdinalIgnoreCase) >= 0 || string.Equals(n, "GEmpID", StringComparison.OrdinalIgnoreCase) || string.Equals(n, "GEmpId", StringComparison.OrdinalIgnoreCase)) EnsureKnownGuid(source, destination, tx, "tblEmploy", "GempID", id, companyId, globalCompanyId, guard);
                else if (string.Equals(n, "GEmpParamID", StringComparison.OrdinalIgnoreCase)) EnsureKnownGuid(source, destination, tx, "tblEmpParam", "GEmpParamID", id, companyId, globalCompanyId, guard);
                else if (string.Equals(n, "GEmpWorkPlaceID", StringComparison.OrdinalIgnoreCase)) EnsureKnownGuid(source, destination, tx, "tblConstant", "GcID", id, companyId, globalCompanyId, guard);
                else if (string.Equals(n, "GCenterBaseID", StringComparison.OrdinalIgnoreCase) || string.Equals(n, "GcbID", StringComparison.OrdinalIgnoreCase)) EnsureKnownGuid(source, destination, tx, "tblCenterBase", "GcbID", id, companyId, globalCompanyId, guard);
                else if (string.Equals(n, "GCheckDetailID", StringComparison.OrdinalIgnoreCase) || string.Equals(n, "GCheckDetailId", StringComparison.OrdinalIgnoreCase)) EnsureKnownGuid(source, destination, tx, "tblCheckDetail", "GCheckDetailID", id, companyId, globalCompanyId, guard);
                else if (n.IndexOf("CurrencyTypeID", StringComparison.OrdinalIgnoreCase) >= 0) { EnsureKnownGuid(source, destination, tx, "CurrencyType", "GCurrencyTypeID", id, companyId, globalCompanyId, guard); EnsureKnownGuid(source, destination, tx, "tblCurrencyType", "GCurrencyTypeID", id, companyId, globalCompanyId, guard); }
            }
        }

        /// <summary>
        /// Copies a sub-detail entry: first its detail group, then the tblSubDetailGroup row, then
        /// the row of the table chosen by the group's GroupTypeCode. The last step copies only a
        /// row whose GSubDetailID equals id.
        /// </summary>
        private static void EnsureSubDetail(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TableExists(source, null, "tblSubDetailGroup") || !ColumnExists(source, null, "tblSubDetailGroup", "GSubDetailID")) return;
            var sub = ReadSingle(source, null, "tblSubDetailGroup", "GSubDetailID", id); if (sub == null) return;
            var detailId = GetGuid(sub, "GDetailID");
            if (detailId != Guid.Empty) EnsureKnownGuid(source, destination, tx, "tblDetailGroup", "GDetailID", detailId, companyId, globalCompanyId, guard);
            UpsertRow(source, destination, tx, "tblSubDetailGroup", sub, companyId, globalCompanyId, null, guard, false);
            if (detailId == Guid.Empty) return;
            var detail = ReadSingle(source, null, "tblDetailGroup", "GDetailID", detailId); if (detail == null) return;
            // A missing, null or non-integer GroupTypeCode leaves typeCode at 0, which maps to no
            // table.
            int typeCode = 0; var tc = FindColumn(detail.Table.Columns, "GroupTypeCode"); if (tc != null && detail[tc] != DBNull.Value) int.TryParse(Convert.ToString(detail[tc], CultureInfo.InvariantCulture), out typeCode);
            // Codes map as 1 tblCustomer, 2 tblEmploy, 3 tblCenterBase, 6 ProjectInfo, 7 Vizitor;
            // any other code copies only the group rows. For example, code 2 copies the tblEmploy
            // row whose GSubDetailID is id.
            string detailTable = typeCode == 1 ? "tblCustomer" : typeCode == 2 ? "tblEmploy" : typeCode == 3 ? "tblCenterBase" : typeCode == 6 ? "ProjectInfo" : typeCode == 7 ? "Vizitor" : string.Empty;
            if (!string.IsNullOrWhiteSpace(detailTable) && TableExists(source, null, detailTable) && ColumnExists(source, null, detailTable, "GSubDetailID"))
            {
                var child = ReadSingle(source, null, detailTable, "GSubDetailID", id); if (child != null) UpsertRow(source, destination, tx, detailTable, child, companyId, globalCompanyId, null, guard, false);
            }
        }

        /// <summary>
        /// Searches tblAccount and then tblAccountNo, trying three column names in each, and copies
        /// the first row found, then stops. It does not check whether the destination already holds
        /// the row; UpsertRow with allowUpdate false skips existing rows that have a Guid identity.
        /// </summary>
        private static void EnsureAccount(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            foreach (var t in new[] { "tblAccount", "tblAccountNo" })
                foreach (var c in new[] { "GAccountID", "GAccountId", "GBankID" })
                    if (TableExists(source, null, t) && ColumnExists(source, null, t, c)) { var r = ReadSingle(source, null, t, c, id); if (r != null) { UpsertRow(source, destination, tx, t, r, companyId, globalCompanyId, null, guard, false); return; } }
        }

        /// <summary>
        /// Copies the source row whose key column equals id, only when the table and key column
        /// exist on both sides and the destination lacks the id. Nothing is updated.
        /// </summary>
        private static void EnsureKnownGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string key, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TableExists(source, null, table) || !TableExists(destination, tx, table) || !ColumnExists(source, null, table, key) || !ColumnExists(destination, tx, table, key)) return;
            if (Exists(destination, tx, table, key, id)) return;
            var row = ReadSingle(source, null, table, key, id);
            if (row != null) UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false);
        }

        /// <summary>
        /// True for CompanyID and GCompanyID, for parent table names containing TUA_User or
        /// Company, and for the CreatedBy, LastUpdatedBy, DeletedBy and OkBy columns. Callers with
        /// no table pass an empty string, so only the column tests apply.
        /// </summary>
        private static bool IsCompanyOrUserReference(string column, string parentTable)
        {
            var col = column ?? string.Empty; var table = parentTable ?? string.Empty;
            return string.Equals(col, "CompanyID", StringComparison.OrdinalIgnoreCase) || string.Equals(col, "GCompanyID", StringComparison.OrdinalIgnoreCase) || table.IndexOf("TUA_User", StringComparison.OrdinalIgnoreCase) >= 0 || table.IndexOf("Company", StringComparison.OrdinalIgnoreCase) >= 0 || col.Equals("CreatedBy", StringComparison.OrdinalIgnoreCase) || col.Equals("LastUpdatedBy", StringComparison.OrdinalIgnoreCase) || col.Equals("DeletedBy", StringComparison.OrdinalIgnoreCase) || col.Equals("OkBy", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the key UpsertRow stores in the recursion guard. It uses the Guid identity when
        /// there is one, else the first five values joined by '|'. In that case, two rows with
        /// equal leading values share a key.
        /// </summary>
        private static string GetRowGuard(SqlConnection source, string table, DataRow row)
        {
            var idColumn = FindGuidIdentityColumn(source, null, table); var id = string.IsNullOrWhiteSpace(idColumn) ? Guid.Empty : GetGuid(row, idColumn);
            if (id != Guid.Empty) return idColumn + "=" + id.ToString();
            return string.Join("|", row.ItemArray.Take(5).Select(x => x == null || x == DBNull.Value ? "" : Convert.ToString(x, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Returns the first value of selectColumn where whereColumn equals value, null when no row
        /// matches, or DBNull when the found value is NULL.
        /// </summary>
        private static object ReadScalarByValue(SqlConnection c, SqlTransaction tx, string table, string selectColumn, string whereColumn, object value)
        {
            using (var cmd = c.CreateCommand()) { cmd.Transaction = tx; cmd.CommandText = "SELECT TOP 1 [" + Escape(selectColumn) + "] FROM dbo.[" + Escape(table) + "] WHERE [" + Escape(whereColumn) + "]=@V"; cmd.Parameters.Add(MakeParameter("@V", value)); return cmd.ExecuteScalar(); }
        }

        /// <summary>
        /// Upserts every source row that matches whereSql into the destination and returns how many
        /// were inserted; updates and skips are not counted. If either database lacks the table, it
        /// returns 0 without reading.
        /// </summary>
        internal static int CopyRows(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string whereSql, IEnumerable<SqlParameter> parameters, int companyId, Guid? globalCompanyId, IDictionary<string, object> overrides, HashSet<string> guard, bool allowUpdate)
        {
            if (!TableExists(source, null, table) || !TableExists(destination, tx, table)) return 0;
            var dt = ReadRows(source, null, table, whereSql, parameters); int copied = 0;
            foreach (DataRow row in dt.Rows) { var r = UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, overrides, guard, allowUpdate); if (r == 1) copied++; }
            return copied;
        }

        internal static int CopyRows(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string whereSql, SqlParameter parameter, int companyId, Guid? globalCompanyId, IDictionary<string, object> overrides, HashSet<string> guard, bool allowUpdate) { return CopyRows(source, destination, tx, table, whereSql, new[] { parameter }, companyId, globalCompanyId, overrides, guard, allowUpdate); }

        /// <summary>
        /// Copies, for each destination table whose foreign key points at parentTable, the source
        /// rows whose key equals the parent's value. Existing child rows are never updated, and the
        /// copied count covers inserts only.
        /// </summary>
        internal static int CopyDirectChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, string parentTable, DataRow sourceParent, int companyId, Guid? globalCompanyId, HashSet<string> guard, int maxTables)
        {
            if (sourceParent == null || maxTables <= 0) return 0;
            int copied = 0; int done = 0;
            foreach (var fk in ReadChildForeignKeys(destination, tx, parentTable))
            {
                // done is incremented before the skip tests, so skipped foreign keys still use up
                // maxTables; with maxTables 3, only the first three keys are considered.
                if (done++ >= maxTables) break;
                // Child tables starting with JalnovoBkp and tblSanadrad are never copied from
                // here.
                if (fk.ChildTable.StartsWith("JalnovoBkp", StringComparison.OrdinalIgnoreCase) || string.Equals(fk.ChildTable, "tblSanadrad", StringComparison.OrdinalIgnoreCase)) continue;
                var col = FindColumn(sourceParent.Table.Columns, fk.ParentColumn); if (col == null || sourceParent[col] == DBNull.Value) continue;
                copied += CopyRows(source, destination, tx, fk.ChildTable, "[" + Escape(fk.ChildColumn) + "]=@V", new[] { MakeParameter("@V", sourceParent[col]) }, companyId, globalCompanyId, null, guard, false);
            }
            return copied;
        }

        /// <summary>
        /// Doubles every closing bracket so a name stays inside its [ ] quoting; null becomes an
        /// empty name.
        /// </summary>
        internal static string Escape(string value) { return (value ?? string.Empty).Replace("]", "]]"); }
        /// <summary>
        /// Column lookup ignores case, so CompanyID and companyid match, and it returns null when
        /// no column fits.
        /// </summary>
        internal static DataColumn FindColumn(DataColumnCollection columns, string name) { return columns.Cast<DataColumn>().FirstOrDefault(x => string.Equals(x.ColumnName, name, StringComparison.OrdinalIgnoreCase)); }
        /// <summary>
        /// Null becomes DBNull so the parameter sends SQL NULL; the SqlDbType is inferred from the
        /// value's runtime type.
        /// </summary>
        internal static SqlParameter MakeParameter(string name, object value) { var p = new SqlParameter(name, value ?? DBNull.Value); return p; }
        private static SqlParameter CloneParameter(SqlParameter p) { var clone = new SqlParameter(p.ParameterName, p.SqlDbType, p.Size); clone.Value = p.Value ?? DBNull.Value; return clone; }
    }
}
