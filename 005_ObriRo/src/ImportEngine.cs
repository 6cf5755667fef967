using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ObriRo {
    public static class ImportEngine {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Compares header texts without case, white space or zero-width non-joiners, reading Arabic yeh and kaf as Persian.
        /// </summary>
        public static string Normalize(string s) { var sb = new StringBuilder(); foreach (char c in s ?? "") if (!char.IsWhiteSpace(c) && c != '\u200c') sb.Append(c == 'ي' ? 'ی' : c == 'ك' ? 'ک' : char.ToLowerInvariant(c)); return sb.ToString(); }
        /// <summary>
        /// A blank cell takes the field's default value and is DBNull without one. Numbers and dates are read in the
        /// invariant culture; a value its SQL type cannot hold throws FormatException or OverflowException.
        /// </summary>
        public static object ConvertValue(string raw, ImportField f) {
            string s = (raw ?? "").Trim(); if (s.Length == 0) s = (f.DefaultValue ?? "").Trim(); if (s.Length == 0) return DBNull.Value;
            switch ((f.Type ?? "").Trim().ToLowerInvariant()) {
                case "bit": if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true; if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false; throw new FormatException();
                case "tinyint": return byte.Parse(s, NumberStyles.Integer, Inv);
                case "smallint": return short.Parse(s, NumberStyles.Integer, Inv);
                case "int": return int.Parse(s, NumberStyles.Integer, Inv);
                case "bigint": return long.Parse(s, NumberStyles.Integer, Inv);
                case "decimal": case "numeric": case "money": case "smallmoney": return decimal.Parse(s, NumberStyles.Float, Inv);
                case "float": return double.Parse(s, NumberStyles.Float, Inv);
                case "real": return float.Parse(s, NumberStyles.Float, Inv);
                case "date": case "datetime": case "datetime2": case "smalldatetime": return DateTime.Parse(s, Inv, DateTimeStyles.AllowWhiteSpaces);
                case "time": return TimeSpan.Parse(s, Inv);
                case "uniqueidentifier": return Guid.Parse(s);
                default: return s;
            }
        }
        static string Raw(DataRow row, Mapping m) { return row.IsNull(m.SourceIndex) ? "" : Convert.ToString(row[m.SourceIndex], Inv); }
        static int Scale(decimal d) { return (decimal.GetBits(d / 1.000000000000000000000000000000000m)[3] >> 16) & 0xFF; }
        /// <summary>
        /// Checks every mapped cell against its field: required, type, max length, precision and scale, pattern, and
        /// uniqueness within the file. Messages name the sheet row (data row i is sheet row i+2); ErrorRows counts rows
        /// with at least one error and the Preview copy of the sheet carries them in its "شرح خطا" column.
        /// </summary>
        public static ValidationResult Validate(DataTable excel, List<Mapping> mappings) {
            var r = new ValidationResult { Preview = excel.Copy() }; var error = r.Preview.Columns.Add("شرح خطا", typeof(string));
            var seen = mappings.Where(m => m.Field.Unique).ToDictionary(m => m, m => new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            for (int i = 0; i < excel.Rows.Count; i++) {
                var messages = new List<string>();
                foreach (var m in mappings) {
                    var f = m.Field; string s = Raw(excel.Rows[i], m).Trim(), name = string.IsNullOrWhiteSpace(f.Caption) ? f.Name : f.Caption; object v;
                    if (s.Length == 0) { if (f.Required && string.IsNullOrWhiteSpace(f.DefaultValue)) messages.Add("مقدار فیلد " + name + " اجباری است"); continue; }
                    try { v = ConvertValue(s, f); } catch (Exception ex) when (ex is FormatException || ex is OverflowException) { messages.Add("مقدار «" + s + "» برای فیلد " + name + " از نوع " + f.Type + " معتبر نیست"); continue; }
                    if (v is string text && f.MaxLength > 0 && text.Length > f.MaxLength) messages.Add("طول مقدار فیلد " + name + " بیش از " + f.MaxLength + " نویسه است");
                    if (v is decimal d && f.Precision.HasValue) { int scale = f.Scale ?? 0; decimal whole = Math.Truncate(Math.Abs(d)); if ((whole == 0 ? 0 : whole.ToString(Inv).Length) > f.Precision.Value - scale || Scale(d) > scale) messages.Add("عدد فیلد " + name + " در دقت (" + f.Precision + "," + scale + ") نمی‌گنجد"); }
                    if (!string.IsNullOrEmpty(f.Pattern) && !Regex.IsMatch(s, f.Pattern)) messages.Add("مقدار فیلد " + name + " با الگوی تعریف‌شده مطابقت ندارد");
                    if (f.Unique && !seen[m].Add(Convert.ToString(v, Inv))) messages.Add("مقدار «" + s + "» در فیلد یکتای " + name + " تکراری است");
                }
                if (messages.Count == 0) continue;
                r.ErrorRows++; foreach (var msg in messages) r.Errors.Add("ردیف " + (i + 2) + ": " + msg); r.Preview.Rows[i][error] = string.Join("؛ ", messages);
            }
            return r;
        }
        /// <summary>
        /// Inserts every row in one serializable transaction and returns the row count. Unmapped fields that have a
        /// default value get it, audit columns are filled by SystemFields, and a unique value already in the table fails
        /// the whole import.
        /// </summary>
        public static int Save(ImportTable table, DataTable excel, List<Mapping> mappings) {
            var v = Validate(excel, mappings); if (v.ErrorRows > 0) throw new InvalidOperationException("خطاهای فایل: " + string.Join("؛ ", v.Errors.Take(8)));
            var defaults = Metadata.Fields(table.Id).Where(f => !string.IsNullOrWhiteSpace(f.DefaultValue) && !SystemFields.IsAudit(f.Name) && !mappings.Any(m => m.Field.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase))).ToDictionary(f => f.Name, f => ConvertValue("", f), StringComparer.OrdinalIgnoreCase);
            using (var cn = new SqlConnection(Settings.Target)) {
                cn.Open();
                using (var tx = cn.BeginTransaction(IsolationLevel.Serializable)) {
                    try {
                        var given = mappings.Select(m => m.Field.Name).Concat(defaults.Keys).ToList();
                        var auto = SystemFields.ForTable(MasterDetailImportEngine.Physical(cn, tx, table.Schema, table.Name), given);
                        MasterDetailImportEngine.Preflight(cn, tx, table.Schema, table.Name, given.Concat(auto.Keys));
                        foreach (DataRow row in excel.Rows) {
                            var values = mappings.ToDictionary(m => m.Field.Name, m => ConvertValue(Raw(row, m), m.Field), StringComparer.OrdinalIgnoreCase);
                            foreach (var m in mappings.Where(x => x.Field.Unique && values[x.Field.Name] != DBNull.Value)) using (var dup = new SqlCommand("SELECT COUNT(1) FROM " + Settings.Quote(table.Schema) + "." + Settings.Quote(table.Name) + " WITH (UPDLOCK,HOLDLOCK) WHERE " + Settings.Quote(m.Field.Name) + "=@v", cn, tx)) { dup.Parameters.AddWithValue("@v", values[m.Field.Name]); if (Convert.ToInt32(dup.ExecuteScalar()) > 0) throw new InvalidOperationException("مقدار تکراری در فیلد یکتای " + m.Field.Caption + ": " + values[m.Field.Name]); }
                            foreach (var kv in defaults) values[kv.Key] = kv.Value; foreach (var kv in auto) values[kv.Key] = kv.Value;
                            MasterDetailImportEngine.Insert(cn, tx, table.Schema, table.Name, values);
                        }
                        tx.Commit(); return excel.Rows.Count;
                    } catch { tx.Rollback(); throw; }
                }
            }
        }
    }
}
