/*
 * Holds the import metadata types and the static helpers that load them from SQL Server. Settings
 * reads connection strings from the application config and transforms each one before use.
 * Metadata.Sync copies the three importexcel metadata tables from the central database into the
 * target database inside one transaction. Tables, Fields and Document then read the active rows
 * back from the target into ImportTable, ImportField and DocumentDefinition objects. SystemFields
 * recognises audit columns by name and produces their values, the current user Guid or the current
 * time, for columns the caller has not already supplied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using System.IO.Compression;
using ExcelDataReader;

namespace ObriRo {
    /// <summary>
    /// One column definition as loaded by Metadata.Fields; MaxLength, Precision, Scale,
    /// DefaultValue, SampleValue and Pattern stay null when the stored column is NULL.
    /// </summary>
    public sealed class ImportField { public int Id; public int TableId; public int Order; public string Name, Caption, Type, DefaultValue, SampleValue, Pattern; public int? MaxLength; public byte? Precision, Scale; public bool Required, Unique, Active; public byte TargetRole; }
    /// <summary>
    /// Mode holds ImportMode read as a byte; ToString joins caption and qualified name, so Caption
    /// "Customers", Schema "dbo", Name "Cust" gives "Customers (dbo.Cust)".
    /// </summary>
    public sealed class ImportTable { public int Id, Order, Mode; public string Schema, Name, Caption; public bool Active; public override string ToString() { return Caption + " (" + Schema + "." + Name + ")"; } }
    /// <summary>
    /// Master-detail settings for one import table as read by Metadata.Document; DetailNewGuidField
    /// is the only member that can come back null.
    /// </summary>
    public sealed class DocumentDefinition { public int TableId; public string DetailSchema, DetailTable, GroupField, MasterKeyField, DetailForeignKeyField, DetailNewGuidField; public bool AllowDirectImport; }
    public sealed class Mapping { public int SourceIndex; public ImportField Field; }
    /// <summary>
    /// Errors starts as an empty list, while ErrorRows and Preview stay at zero and null until a
    /// caller sets them.
    /// </summary>
    public sealed class ValidationResult { public List<string> Errors = new List<string>(); public int ErrorRows; public DataTable Preview; }
    public static class Settings {
        /// <summary>
        /// Each character at 1-based position i becomes (code - 12) / i with integer division, so
        /// code 36 at position 2 gives (36 - 12) / 2 = 12; an empty input returns an empty string.
        /// </summary>
        static string Decript(string Pass) { string s = ""; int index = 1; foreach (char c in Pass) { s += (((char)((c - 12) / index))).ToString(); index += 1; } return s; }
        /// <summary>
        /// Throws when the named entry is missing or blank; otherwise the stored text always passes
        /// through Decript before it is returned.
        /// </summary>
        static string GetConnection(string name) { ConnectionStringSettings ConnSetting = ConfigurationManager.ConnectionStrings[name]; if (ConnSetting == null || string.IsNullOrWhiteSpace(ConnSetting.ConnectionString)) throw new ConfigurationErrorsException("ConnectionString تعریف نشده: " + name); return Decript(ConnSetting.ConnectionString); }
        /// <summary>
        /// Nothing is cached: each read of Central or Target looks up the config again and reruns
        /// Decript.
        /// </summary>
        public static string Central { get { return GetConnection("CentralMetadata"); } }
        public static string Target { get { return GetConnection("SqlCon"); } }
        /// <summary>
        /// Falls back to 100000 when the key is missing or not an integer; any parsed value,
        /// including zero or a negative number, is returned as is.
        /// </summary>
        public static int MaxRows { get { return int.TryParse(ConfigurationManager.AppSettings["MaxImportRows"], out int v) ? v : 100000; } }
        /// <summary>
        /// Rejects null, blank and over-128-character names, then brackets the name with every ']'
        /// doubled: "a]b" becomes "a]] b", then "a]]b", and finally "[a]]b]".
        /// </summary>
        public static string Quote(string x) { if (string.IsNullOrWhiteSpace(x) || x.Length > 128) throw new ArgumentException("نام SQL نامعتبر است"); return "[" + x.Replace("]", "]] ").Replace("]] ", "]]") + "]"; }
    }
    public static class Metadata {
        public static void Sync() {
            // All three tables are loaded and the central connection is closed before the target
            // transaction starts, so only the target connection is held during the writes.
            DataTable db = new DataTable(), fd = new DataTable(), dd = new DataTable();
            using (var c = new SqlConnection(Settings.Central)) {
                c.Open();
                using (var adapter = new SqlDataAdapter("SELECT * FROM importexcel.ExcelImportTables", c)) adapter.Fill(db);
                using (var adapter = new SqlDataAdapter("SELECT * FROM importexcel.ExcelImportFields", c)) adapter.Fill(fd);
                using (var adapter = new SqlDataAdapter("SELECT * FROM importexcel.ExcelImportDocuments", c)) adapter.Fill(dd);
            }
            using (var t = new SqlConnection(Settings.Target)) {
                t.Open();
                // Serializable isolation holds the rows that were read and written until commit;
                // any exception inside rolls back every step, including the deactivation.
                using (var tx = t.BeginTransaction(IsolationLevel.Serializable)) {
                    try {
                        // Every table and field is switched off first, so rows that no longer
                        // exist centrally stay IsActive=0, while rows present centrally take the
                        // central IsActive value in the upserts below.
                        Sql(t, tx, "UPDATE importexcel.ExcelImportFields SET IsActive=0; UPDATE importexcel.ExcelImportTables SET IsActive=0");
                        // Upsert per row: the UPDATE matches on ImportTableID, and only when it
                        // touches no row does the INSERT add it with the same explicit ID.
                        foreach (DataRow r in db.Rows) { using (var q = new SqlCommand("UPDATE importexcel.ExcelImportTables SET SchemaName=@schema,TableName=@name,TableCaption=@caption,Description=@desc,IsActive=@active,ImportOrder=@ord,ImportMode=@mode,LastModified=@stamp WHERE ImportTableID=@id;\r\nIF @@ROWCOUNT=0 INSERT INTO importexcel.ExcelImportTables(ImportTableID,SchemaName,TableName,TableCaption,Description,IsActive,ImportOrder,ImportMode,LastModified) VALUES(@id,@schema,@name,@caption,@desc,@active,@ord,@mode,@stamp)", t, tx)) { P(q, "@id", r["ImportTableID"]); P(q, "@schema", r["SchemaName"]); P(q, "@name", r["TableName"]); P(q, "@caption", r["TableCaption"]); P(q, "@desc", r["Description"]); P(q, "@active", r["IsActive"]); P(q, "@ord", r["ImportOrder"]); P(q, "@mode", r["ImportMode"]); P(q, "@stamp", r["LastModified"]); q.ExecuteNonQuery(); } }
                        foreach (DataRow r in fd.Rows) { using (var q = new SqlCommand("UPDATE importexcel.ExcelImportFields SET ImportTableID=@tableid,FieldName=@name,FieldCaption=@caption,DataType=@type,MaxLength=@len,NumericPrecision=@prec,NumericScale=@scale,IsRequired=@required,IsUnique=@unique,IsActive=@active,DefaultValue=@default,SampleValue=@sample,DisplayOrder=@ord,ValidationPattern=@pattern,TargetRole=@role,LastModified=@stamp WHERE ImportFieldID=@id;\r\nIF @@ROWCOUNT=0 INSERT INTO importexcel.ExcelImportFields(ImportFieldID,ImportTableID,FieldName,FieldCaption,DataType,MaxLength,NumericPrecision,NumericScale,IsRequired,IsUnique,IsActive,DefaultValue,SampleValue,DisplayOrder,ValidationPattern,TargetRole,LastModified) VALUES(@id,@tableid,@name,@caption,@type,@len,@prec,@scale,@required,@unique,@active,@default,@sample,@ord,@pattern,@role,@stamp)", t, tx)) { P(q, "@id", r["ImportFieldID"]); P(q, "@tableid", r["ImportTableID"]); P(q, "@name", r["FieldName"]); P(q, "@caption", r["FieldCaption"]); P(q, "@type", r["DataType"]); P(q, "@len", r["MaxLength"]); P(q, "@prec", r["NumericPrecision"]); P(q, "@scale", r["NumericScale"]); P(q, "@required", r["IsRequired"]); P(q, "@unique", r["IsUnique"]); P(q, "@active", r["IsActive"]); P(q, "@default", r["DefaultValue"]); P(q, "@sample", r["SampleValue"]); P(q, "@ord", r["DisplayOrder"]); P(q, "@pattern", r["ValidationPattern"]); P(q, "@role", r["TargetRole"]); P(q, "@stamp", r["LastModified"]); q.ExecuteNonQuery(); } }
                        // Documents are deactivated only after tables and fields are done, and
                        // then re-enabled or inserted from the central rows by ImportTableID.
                        Sql(t, tx, "UPDATE importexcel.ExcelImportDocuments SET IsEnabled=0");
                        foreach (DataRow r in dd.Rows) { using (var q = new SqlCommand("UPDATE importexcel.ExcelImportDocuments SET DetailSchema=@schema,DetailTable=@detail,GroupField=@group,MasterKeyField=@masterkey,DetailForeignKeyField=@detailkey,DetailNewGuidField=@newguid,IsEnabled=@enabled,AllowDirectImport=@allow WHERE ImportTableID=@id;\r\nIF @@ROWCOUNT=0 INSERT importexcel.ExcelImportDocuments(ImportTableID,DetailSchema,DetailTable,GroupField,MasterKeyField,DetailForeignKeyField,DetailNewGuidField,IsEnabled,AllowDirectImport) VALUES(@id,@schema,@detail,@group,@masterkey,@detailkey,@newguid,@enabled,@allow)", t, tx)) { P(q, "@id", r["ImportTableID"]); P(q, "@schema", r["DetailSchema"]); P(q, "@detail", r["DetailTable"]); P(q, "@group", r["GroupField"]); P(q, "@masterkey", r["MasterKeyField"]); P(q, "@detailkey", r["DetailForeignKeyField"]); P(q, "@newguid", r["DetailNewGuidField"]); P(q, "@enabled", r["IsEnabled"]); P(q, "@allow", r["AllowDirectImport"]); q.ExecuteNonQuery(); } }
                        tx.Commit();
                    } catch { tx.Rollback(); throw; }
                }
            }
        }
        /// <summary>
        /// A null value becomes DBNull; DBNull values coming from the filled DataTables pass
        /// through unchanged, and AddWithValue infers the SQL type from the runtime value.
        /// </summary>
        static void P(SqlCommand c, string n, object v) { c.Parameters.AddWithValue(n, v ?? DBNull.Value); }
        static void Sql(SqlConnection c, SqlTransaction tx, string sql) { using (var q = new SqlCommand(sql, c, tx)) q.ExecuteNonQuery(); }
        /// <summary>
        /// Returns only active tables, ordered by ImportOrder, then caption. GetString throws on a
        /// NULL schema, name or caption, and GetByte expects ImportMode to be stored as tinyint.
        /// </summary>
        public static List<ImportTable> Tables() { List<ImportTable> list = new List<ImportTable>(); using (var c = new SqlConnection(Settings.Target))using (var q = new SqlCommand("SELECT ImportTableID,SchemaName,TableName,TableCaption,IsActive,ImportOrder,ImportMode FROM importexcel.ExcelImportTables WHERE IsActive=1 ORDER BY ImportOrder,TableCaption", c)) { c.Open(); using (var r = q.ExecuteReader()) while (r.Read()) list.Add(new ImportTable { Id = r.GetInt32(0), Schema = r.GetString(1), Name = r.GetString(2), Caption = r.GetString(3), Active = r.GetBoolean(4), Order = r.GetInt32(5), Mode = r.GetByte(6) }); } return list; }
        /// <summary>
        /// Returns active fields of one table ordered by DisplayOrder, with ImportFieldID breaking
        /// ties; only the columns checked with IsDBNull may be NULL, and any other NULL makes the
        /// typed getter throw.
        /// </summary>
        public static List<ImportField> Fields(int id) { List<ImportField> list = new List<ImportField>(); using (var c = new SqlConnection(Settings.Target))using (var q = new SqlCommand("SELECT ImportFieldID,ImportTableID,FieldName,FieldCaption,DataType,MaxLength,NumericPrecision,NumericScale,IsRequired,IsUnique,IsActive,DefaultValue,SampleValue,DisplayOrder,ValidationPattern,TargetRole FROM importexcel.ExcelImportFields WHERE ImportTableID=@id AND IsActive=1 ORDER BY DisplayOrder,ImportFieldID", c)) { q.Parameters.Add("@id", SqlDbType.Int).Value = id; c.Open(); using (var r = q.ExecuteReader()) while (r.Read()) list.Add(new ImportField { Id = r.GetInt32(0), TableId = r.GetInt32(1), Name = r.GetString(2), Caption = r.GetString(3), Type = r.GetString(4), MaxLength = r.IsDBNull(5) ? (int?)null : r.GetInt32(5), Precision = r.IsDBNull(6) ? (byte?)null : r.GetByte(6), Scale = r.IsDBNull(7) ? (byte?)null : r.GetByte(7), Required = r.GetBoolean(8), Unique = r.GetBoolean(9), Active = r.GetBoolean(10), DefaultValue = r.IsDBNull(11) ? null : r.GetString(11), SampleValue = r.IsDBNull(12) ? null : r.GetString(12), Order = r.GetInt32(13), Pattern = r.IsDBNull(14) ? null : r.GetString(14), TargetRole = r.GetByte(15) }); } return list; }
        /// <summary>
        /// Returns the first enabled document row for the table, or null when there is none; every
        /// string column except DetailNewGuidField must be non-NULL, or GetString throws.
        /// </summary>
        public static DocumentDefinition Document(int id) { using (var c = new SqlConnection(Settings.Target))using (var q = new SqlCommand("SELECT ImportTableID,DetailSchema,DetailTable,GroupField,MasterKeyField,DetailForeignKeyField,DetailNewGuidField,AllowDirectImport FROM importexcel.ExcelImportDocuments WHERE ImportTableID=@id AND IsEnabled=1", c)) { q.Parameters.Add("@id", SqlDbType.Int).Value = id; c.Open(); using (var r = q.ExecuteReader()) if (r.Read()) return new DocumentDefinition { TableId = r.GetInt32(0), DetailSchema = r.GetString(1), DetailTable = r.GetString(2), GroupField = r.GetString(3), MasterKeyField = r.GetString(4), DetailForeignKeyField = r.GetString(5), DetailNewGuidField = r.IsDBNull(6) ? null : r.GetString(6), AllowDirectImport = r.GetBoolean(7) }; } return null; }
    }
    public static class SystemFields {
        /// <summary>
        /// Must be assigned before CurrentUser runs, which includes any Value or ForTable call that
        /// meets a user column.
        /// </summary>
        public static Func<Guid> CurrentUserGuidProvider;
        /// <summary>
        /// Matches a name by prefix or by exact, case-insensitive entry in the list, so
        /// "CreatedByName" matches by prefix, "InsertDate" matches by list, and "ModifiedOn"
        /// matches neither.
        /// </summary>
        public static bool IsAudit(string name) { return name.StartsWith("CreateBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("CreatedBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("UpdateBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("ModifiedBy", StringComparison.OrdinalIgnoreCase) || new[] { "CreateBy", "CreatedBy", "CreateUserID", "CreatedUserID", "GCreateBy", "GCreatedBy", "InsertBy", "InsertedBy", "UpdateBy", "UpdatedBy", "ModifyBy", "ModifiedBy", "CreateDate", "CreatedDate", "InsertDate", "InsertedDate", "UpdateDate", "UpdatedDate", "ModifyDate", "ModifiedDate", "CreateTime", "CreatedTime", "UpdateTime", "UpdatedTime" }.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase)); }
        /// <summary>
        /// Does not check IsAudit: any name ending in "By" or "UserID" returns true, so
        /// "InsertedBy", "CreateUserID" and also "SortBy" all count as user columns.
        /// </summary>
        public static bool IsUser(string name) { return name.StartsWith("CreateBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("CreatedBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("UpdateBy", StringComparison.OrdinalIgnoreCase) || name.StartsWith("ModifiedBy", StringComparison.OrdinalIgnoreCase) || name.EndsWith("By", StringComparison.OrdinalIgnoreCase) || name.EndsWith("UserID", StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// "CreatedDate" gives true, while "CreatedBy" and "CreateUserID" give false because IsUser
        /// claims them.
        /// </summary>
        public static bool IsAuditDate(string name) { return IsAudit(name) && !IsUser(name); }
        /// <summary>
        /// Throws when no provider is set or when the provider returns Guid.Empty, so a returned
        /// value is never the empty Guid.
        /// </summary>
        public static Guid CurrentUser() { if (CurrentUserGuidProvider == null) throw new InvalidOperationException("شناسه کاربر جاری talvonia تعریف نشده است. SystemFields.CurrentUserGuidProvider را به AHelper.GuCode متصل کنید."); var id = CurrentUserGuidProvider(); if (id == Guid.Empty) throw new InvalidOperationException("AHelper.GuCode مقدار معتبر برنگرداند"); return id; }
        /// <summary>
        /// User columns always get the current user Guid whatever their type. Date types get the
        /// local DateTime.Now, time gets its TimeOfDay, and character types get a Persian calendar
        /// date as zero-padded "yyyy/MM/dd", where month 5 becomes "05". Any other type throws.
        /// </summary>
        public static object Value(string name, string dbtype) { if (IsUser(name)) return CurrentUser(); DateTime now = DateTime.Now; if (dbtype.Equals("datetime", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("datetime2", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("date", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("smalldatetime", StringComparison.OrdinalIgnoreCase)) return now; if (dbtype.Equals("time", StringComparison.OrdinalIgnoreCase)) return now.TimeOfDay; if (dbtype.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("varchar", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("char", StringComparison.OrdinalIgnoreCase) || dbtype.Equals("nchar", StringComparison.OrdinalIgnoreCase)) { var pc = new System.Globalization.PersianCalendar(); return pc.GetYear(now).ToString("0000") + "/" + pc.GetMonth(now).ToString("00") + "/" + pc.GetDayOfMonth(now).ToString("00"); } throw new InvalidOperationException("نوع فیلد سیستمی نیازمند بررسی است: " + name + " (" + dbtype + ")"); }
        /// <summary>
        /// Takes column name to SQL type pairs and skips names already supplied, comparing without
        /// case. Each remaining audit column gets a value from Value, so an audit date column of an
        /// unhandled type makes the whole call throw.
        /// </summary>
        public static Dictionary<string, object> ForTable(Dictionary<string, string> columns, IEnumerable<string> already) { HashSet<string> seen = new HashSet<string>(already, StringComparer.OrdinalIgnoreCase); var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase); foreach (var c in columns) if (IsAudit(c.Key) && !seen.Contains(c.Key)) result[c.Key] = Value(c.Key, c.Value); return result; }
    }
}
