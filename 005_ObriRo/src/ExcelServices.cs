/*
 * Turns the first sheet of a spreadsheet into a DataTable whose columns are all strings, and
 * writes a two-row .xlsx template by zipping hand-built SpreadsheetML parts. Read names columns
 * from the first row, makes blank or repeated names unique, and passes every cell through Text so
 * that numbers and dates come out culture-independent. Template builds one label per field with
 * Header. Row turns the labels and the sample values into inline-string cells addressed by Column,
 * and Part writes each package entry with an XML declaration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using ExcelDataReader;

namespace ObriRo {
    public static class ExcelServices {
        /// <summary>
        /// Reads the first sheet of an .xlsx or .xls file. The first row gives the column names and every cell
        /// becomes invariant-culture text; fully blank rows are skipped. More than Settings.MaxRows rows throws.
        /// </summary>
        public static DataTable Read(string path) {
            var table = new DataTable(); int max = Settings.MaxRows;
            // FileShare.ReadWrite lets the file be read while another program still holds it open
            // for writing.
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream)) {
                // A sheet with no rows gives a table with no columns and no rows.
                if (!reader.Read()) return table;
                // A blank header becomes "Column" plus its 1-based position, and a repeated header
                // gets " (2)", " (3)" and so on. For example, the headers Code, Code and an empty
                // cell become Code, Code (2) and Column3.
                for (int i = 0; i < reader.FieldCount; i++) { string name = Text(reader.GetValue(i)).Trim(), unique = name.Length == 0 ? "Column" + (i + 1) : name; for (int n = 2; table.Columns.Contains(unique); n++) unique = name + " (" + n + ")"; table.Columns.Add(unique, typeof(string)); }
                while (reader.Read()) {
                    // Cells past the header width are dropped, and a short row leaves its trailing
                    // columns null.
                    var values = new object[table.Columns.Count]; bool blank = true;
                    for (int i = 0; i < values.Length && i < reader.FieldCount; i++) { string s = Text(reader.GetValue(i)); values[i] = s; if (s.Trim().Length > 0) blank = false; }
                    // Blank rows are skipped before the limit check, so they never count toward
                    // Settings.MaxRows.
                    if (blank) continue;
                    // With a limit of 500, the 500th data row is still added and the 501st
                    // non-blank row throws. No partial table is returned.
                    if (table.Rows.Count >= max) throw new InvalidOperationException("تعداد ردیف‌های فایل بیش از حد مجاز است: " + max);
                    table.Rows.Add(values);
                }
            }
            return table;
        }
        /// <summary>
        /// A double below 7.9e27 in magnitude goes through decimal so that it prints without an
        /// exponent: 1E+20 becomes 100000000000000000000 and 3.0 becomes 3. Larger values use the
        /// round-trip format. A date at midnight prints as the date alone.
        /// </summary>
        static string Text(object v) { if (v == null || v is DBNull) return ""; if (v is double d) return Math.Abs(d) < 7.9e27 ? ((decimal)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture); if (v is DateTime t) return t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); if (v is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture); return v.ToString(); }
        /// <summary>
        /// Writes a one-sheet .xlsx: a header row the wizard's auto-mapping recognises and a row of sample values.
        /// A caption shared by several fields is prefixed with its role, as the mapping step expects.
        /// </summary>
        public static void Template(string path, List<ImportField> fields) {
            // Both sequences are lazy and are enumerated inside Row. A sample falls back to
            // DefaultValue and then to an empty string.
            var headers = fields.Select(f => Header(f, fields)); var samples = fields.Select(f => f.SampleValue ?? f.DefaultValue ?? "");
            // File.Create replaces any existing file. The archive is disposed before the file, so
            // its central directory is written out before the file closes.
            using (var file = File.Create(path)) using (var zip = new ZipArchive(file, ZipArchiveMode.Create)) {
                // Declares content types for the .rels and .xml parts and overrides the workbook
                // and sheet parts, so readers recognise them as SpreadsheetML.
                Part(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                Part(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Part(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Import\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                // Resolves the workbook's rId1 to the single worksheet part.
                Part(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                // The sheet is shown right-to-left; row 1 carries the headers and row 2 the
                // samples.
                Part(zip, "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetViews><sheetView rightToLeft=\"1\" workbookViewId=\"0\"/></sheetViews><sheetData>" + Row(1, headers) + Row(2, samples) + "</sheetData></worksheet>");
            }
        }
        /// <summary>
        /// A field without a caption is labelled by its Name, any other by its trimmed Caption.
        /// When another field shares that text, ignoring case, the label gets a role prefix: Latin
        /// for names, Persian for captions. For example, two fields both captioned Code, one master
        /// and one detail, get the master and the detail prefix respectively.
        /// </summary>
        static string Header(ImportField f, List<ImportField> all) { bool detail = f.TargetRole == ColumnTargetRole.Detail; if (string.IsNullOrWhiteSpace(f.Caption)) return all.Count(x => x.Name.Equals(f.Name, StringComparison.OrdinalIgnoreCase)) == 1 ? f.Name : (detail ? "Detail." : "Master.") + f.Name; return all.Count(x => f.Caption.Equals(x.Caption, StringComparison.OrdinalIgnoreCase)) == 1 ? f.Caption.Trim() : (detail ? "جزئیات." : "سربرگ.") + f.Caption.Trim(); }
        /// <summary>
        /// Each cell is an inline string addressed like A1 or B2. SecurityElement.Escape encodes
        /// XML special characters, and xml:space keeps leading and trailing spaces.
        /// </summary>
        static string Row(int number, IEnumerable<string> cells) { var sb = new StringBuilder("<row r=\"" + number + "\">"); int i = 0; foreach (var c in cells) sb.Append("<c r=\"" + Column(i++) + number + "\" t=\"inlineStr\"><is><t xml:space=\"preserve\">" + SecurityElement.Escape(c) + "</t></is></c>"); return sb.Append("</row>").ToString(); }
        /// <summary>
        /// Maps a zero-based index to column letters in bijective base 26: 0 gives A and 25 gives
        /// Z. For 26, the index is bumped to 27; (27-1)%26=0 gives the last letter A, and
        /// (27-1)/26=1 gives another A, so the result is AA.
        /// </summary>
        static string Column(int i) { string s = ""; for (i++; i > 0; i = (i - 1) / 26) s = (char)('A' + (i - 1) % 26) + s; return s; }
        /// <summary>
        /// UTF8Encoding(false) writes no byte-order mark. Disposing the writer closes the entry
        /// stream, which a create-mode archive requires before the next CreateEntry.
        /// </summary>
        static void Part(ZipArchive zip, string name, string xml) { using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml); }
    }
}
