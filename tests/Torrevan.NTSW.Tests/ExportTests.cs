/*
 * Checks TemplateExporter, which fills the workbook templates in the Templates folder beside the
 * test binaries with export lines. Each test writes to its own temporary folder, which Dispose
 * deletes. Cells opens an exported file as a zip and maps each non-empty cell of the first sheet
 * to its text, so tests assert on exact cell references. Together the tests pin the row layout,
 * the split into files by whole document, culture-independent numbers, refusal to overwrite with
 * cleanup afterwards, and validation before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Torrevan.NTSW;
using Xunit;

namespace Torrevan.NTSW.Tests;

public sealed class ExportTests : IDisposable
{
    static readonly XNamespace Ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    internal static readonly string Templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
    /// <summary>
    /// A unique folder per test class instance; xUnit creates one instance for each test.
    /// </summary>
    readonly string output = Path.Combine(Path.GetTempPath(), "ntsw-" + Guid.NewGuid().ToString("N"));

    public void Dispose() { if (Directory.Exists(output)) Directory.Delete(output, true); }

    /// <summary>
    /// Builds count lines of one document that share id, number and date and differ only in
    /// commodity code: C0, C1 and so on.
    /// </summary>
    static List<ExportLine> Document(string no, int count) =>
        Enumerable.Range(0, count).Select(i => new ExportLine
        {
            DocumentId = DeterministicGuid(no), DocumentNo = no, DocumentDate = "1405/07/20", CommodityCode = "C" + i,
            Quantity = 1.5m, UnitPrice = 1000, OriginPost = "1234567890", BuyerNationalId = "1234567890", BuyerName = "خریدار"
        }).ToList();

    /// <summary>
    /// Pads or cuts the text to 16 characters and uses their char codes as the 16 GUID bytes, so
    /// the same number always gives the same id; for example, "A" becomes A followed by fifteen
    /// dashes.
    /// </summary>
    static Guid DeterministicGuid(string s) => new Guid(s.PadRight(16, '-').Substring(0, 16).Select(c => (byte)c).ToArray());

    /// <summary>Cell reference to text of sheet1 of an exported workbook.</summary>
    internal static Dictionary<string, string> Cells(string path)
    {
        using var zip = ZipFile.OpenRead(path);
        using var s = zip.GetEntry("xl/worksheets/sheet1.xml").Open();
        // Empty cells are skipped, so a missing key means a blank cell.
        return XDocument.Load(s).Descendants(Ns + "c").Where(c => c.Value != "")
            .ToDictionary(c => (string)c.Attribute("r"), c => c.Value);
    }

    [Fact]
    public void WritesRowsFromRowTwoUnderTheHeaderWithAGapBetweenDocuments()
    {
        var previous = Thread.CurrentThread.CurrentCulture;
        // German culture writes 1.5 as 1,5, so the I2 check below shows that quantities are
        // written independently of the current culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        List<string> files;
        try { files = TemplateExporter.Write(Templates, output, ExportKind.Retail, Document("A", 2).Concat(Document("B", 1)), "T"); }
        finally { Thread.CurrentThread.CurrentCulture = previous; }

        // The file name is the prefix, the kind and a three-digit sequence number.
        Assert.Equal(new[] { "T_Retail_001.xlsm" }, files.Select(Path.GetFileName));
        var cells = Cells(files[0]);
        Assert.Equal("تاریخ سند", cells["A1"]);
        Assert.Equal("1405/07/20", cells["A2"]);
        Assert.Equal("A", cells["B2"]);
        Assert.Equal("C0", cells["H2"]);
        Assert.Equal("1.5", cells["I2"]);
        // Document fields appear only on a document's first row; the later lines of that document
        // leave them blank.
        Assert.False(cells.ContainsKey("B3"));
        Assert.Equal("C1", cells["H3"]);
        // Row 4 stays empty as the separator between document A in rows 2 to 3 and document B,
        // which starts at row 5.
        Assert.DoesNotContain(cells.Keys, k => k.Substring(1) == "4");
        Assert.Equal("B", cells["B5"]);
    }

    [Fact]
    public void StartsANewFileRatherThanSplittingADocument()
    {
        // Two files are expected, so A and B together do not fit one file, and B goes whole into
        // the second file.
        var files = TemplateExporter.Write(Templates, output, ExportKind.Production, Document("A", 3000).Concat(Document("B", 2500)), "T");

        Assert.Equal(2, files.Count);
        var first = Cells(files[0]);
        // The header plus 3000 rows ends at row 3001.
        Assert.Equal("C2999", first["D3001"]);
        // Nothing is written below row 3001, so neither a gap row nor any part of B follows A in
        // the first file.
        Assert.DoesNotContain(first.Keys, k => int.Parse(k.Substring(1)) > 3001);
        var second = Cells(files[1]);
        // In the Production layout the date sits in column B and the commodity code in column D.
        Assert.Equal("1405/07/20", second["B2"]);
        Assert.Equal("C2499", second["D2501"]);
    }

    [Fact]
    public void RefusesAnExistingOutputFileAndRemovesTheFilesItCreated()
    {
        Directory.CreateDirectory(output);
        // This name is the one the second file would take.
        var existing = Path.Combine(output, "T_Production_002.xlsm");
        File.WriteAllText(existing, "old");

        // The clash only shows when the second file is due, after the first has already been
        // written.
        Assert.Throws<IOException>(() => TemplateExporter.Write(Templates, output, ExportKind.Production, Document("A", 3000).Concat(Document("B", 2500)), "T"));

        // The existing file keeps its content, and the first file written by this call is removed.
        Assert.Equal("old", File.ReadAllText(existing));
        Assert.False(File.Exists(Path.Combine(output, "T_Production_001.xlsm")));
    }

    [Fact]
    public void AnInvalidOrDuplicatedLineStopsTheExportBeforeAnyFile()
    {
        // A month without a leading zero fails the date check.
        var badDate = Document("A", 1); badDate[0].DocumentDate = "1405/7/20";
        // The same document and commodity code twice counts as a duplicated line.
        var repeated = Document("A", 2); repeated[1].CommodityCode = "C0";

        Assert.Throws<InvalidOperationException>(() => TemplateExporter.Write(Templates, output, ExportKind.Retail, badDate, "T"));
        Assert.Throws<InvalidOperationException>(() => TemplateExporter.Write(Templates, output, ExportKind.Retail, repeated, "T"));
        // Neither refusal leaves a file behind, so lines are checked before writing starts.
        Assert.Empty(Directory.GetFiles(output));
    }
}
