/*
 * Round-trips spreadsheets through ExcelServices.Read: one written by ExcelServices.Template from
 * import fields, one xlsx package assembled part by part in a zip archive, and one binary xls
 * written record by record. Each test writes to a unique temp file and deletes it in finally. Read
 * gives back every cell as a string and takes its column names from the first row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ObriRo;
using Xunit;

public class ExcelServicesTests
{
    /// <summary>
    /// A new GUID in "N" form, 32 hex digits with no dashes, keeps tests from sharing a file.
    /// </summary>
    static string TempFile(string ext) { return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext); }

    static string[] Headers(DataTable t) { return t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(); }

    [Fact]
    public void Template_is_read_back_with_its_headers_and_sample_row()
    {
        // The first caption is unique and stays as it is. The other two fields share a caption, so
        // each gets a master or detail prefix by its TargetRole. The second sample holds an
        // ampersand and angle brackets, which must survive writing to and reading from XML. The
        // third field has no sample, so its DefaultValue fills the sample row.
        var fields = new List<ImportField>
        {
            new ImportField { Id = 1, Name = "DocNo", Caption = "شماره سند", SampleValue = "1001", TargetRole = ColumnTargetRole.Master },
            new ImportField { Id = 2, Name = "Amount", Caption = "مبلغ", SampleValue = "12.5 & <x>", TargetRole = ColumnTargetRole.Master },
            new ImportField { Id = 3, Name = "LineAmount", Caption = "مبلغ", DefaultValue = "0", TargetRole = ColumnTargetRole.Detail },
        };
        string path = TempFile(".xlsx");
        try
        {
            ExcelServices.Template(path, fields);
            var table = ExcelServices.Read(path);
            Assert.Equal(new[] { "شماره سند", "سربرگ.مبلغ", "جزئیات.مبلغ" }, Headers(table));
            Assert.Equal(new object[] { "1001", "12.5 & <x>", "0" }, table.Rows.Cast<DataRow>().Single().ItemArray);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Reads_an_xlsx_with_shared_strings_numbers_and_blank_rows()
    {
        string path = TempFile(".xlsx");
        try
        {
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                Part(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                Part(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Part(zip, "xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"S\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Part(zip, "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings\" Target=\"sharedStrings.xml\"/></Relationships>");
                // Cells marked t="s" hold a zero-based index into this list, so A1 and C1 both
                // resolve to the first entry.
                Part(zip, "xl/sharedStrings.xml", "<sst xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><si><t>کالا</t></si><si><t>تعداد</t></si><si><t>پیچ</t></si></sst>");
                // Row 3 is absent and row 4 has only B4, so Read must place cells by their
                // references; the gap row is not kept as a blank row.
                Part(zip, "xl/worksheets/sheet1.xml", "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" +
                    "<row r=\"1\"><c r=\"A1\" t=\"s\"><v>0</v></c><c r=\"B1\" t=\"s\"><v>1</v></c><c r=\"C1\" t=\"s\"><v>0</v></c></row>" +
                    "<row r=\"2\"><c r=\"A2\" t=\"s\"><v>2</v></c><c r=\"B2\"><v>12.5</v></c><c r=\"C2\"><v>3</v></c></row>" +
                    "<row r=\"4\"><c r=\"B4\"><v>7</v></c></row></sheetData></worksheet>");
            }
            var table = ExcelServices.Read(path);
            // A repeated header gets " (2)" appended so the column names stay distinct.
            Assert.Equal(new[] { "کالا", "تعداد", "کالا (2)" }, Headers(table));
            Assert.Equal(2, table.Rows.Count);
            // Numeric cells come back as strings, 12.5 as "12.5".
            Assert.Equal(new object[] { "پیچ", "12.5", "3" }, table.Rows[0].ItemArray);
            Assert.Equal("7", table.Rows[1][1]);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Reads_an_xls_workbook()
    {
        string path = TempFile(".xls");
        try
        {
            // Writes a small binary workbook: framing records around two rows of cells built by
            // Label and Number.
            using (var w = new BinaryWriter(File.Create(path)))
            {
                Record(w, 0x0009, 0, 0, 0x10, 0);
                Record(w, 0x0000, 0, 0, 2, 0, 0, 0, 2, 0);
                Label(w, 0, 0, "Code"); Label(w, 0, 1, "Qty");
                Label(w, 1, 0, "A-7"); Number(w, 1, 1, 42.25);
                Record(w, 0x000A);
            }
            var table = ExcelServices.Read(path);
            Assert.Equal(new[] { "Code", "Qty" }, Headers(table));
            Assert.Equal(new object[] { "A-7", "42.25" }, table.Rows.Cast<DataRow>().Single().ItemArray);
        }
        finally { File.Delete(path); }
    }

    static void Part(ZipArchive zip, string name, string xml)
    {
        using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(xml);
    }

    /// <summary>
    /// Each record is its id, then the payload length as a 16-bit value, then the payload;
    /// BinaryWriter writes both numbers little-endian.
    /// </summary>
    static void Record(BinaryWriter w, ushort id, params byte[] data) { w.Write(id); w.Write((ushort)data.Length); w.Write(data); }

    /// <summary>
    /// Seven bytes: row and column each cast to a single byte, so only 0 to 255 survive, padded
    /// with zeros.
    /// </summary>
    static byte[] Cell(int row, int col) { return new byte[] { (byte)row, 0, (byte)col, 0, 0, 0, 0 }; }

    static void Label(BinaryWriter w, int row, int col, string text)
    {
        // The text follows the cell bytes, prefixed by its length in one byte and written as
        // ASCII.
        Record(w, 0x0004, Cell(row, col).Concat(new[] { (byte)text.Length }).Concat(Encoding.ASCII.GetBytes(text)).ToArray());
    }

    /// <summary>
    /// The value follows the cell bytes as the 8 bytes of a double.
    /// </summary>
    static void Number(BinaryWriter w, int row, int col, double value) { Record(w, 0x0003, Cell(row, col).Concat(BitConverter.GetBytes(value)).ToArray()); }
}
