/*
 * Drives the export window from end to end. The demo button fills the grid, the demo lines pass
 * validation for every export kind, and each kind writes one template file whose cells hold the
 * expected identifiers. A second test starts a local TDS server on a free port, hands its
 * connection string to the window, and checks that loading returns no lines for any kind. The
 * private members CheckLines and Options are reached through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Torrevan.NTSW;
using Xunit;

namespace Torrevan.NTSW.Tests;

public sealed class MainFormTests
{
    [Fact]
    public void DemoLinesShowPassValidationAndExportToEveryKind()
    {
        var output = Path.Combine(Path.GetTempPath(), "ntsw-" + Guid.NewGuid().ToString("N"));
        using var form = new MainForm();
        form.Show();
        var grid = (GridEX)form.Controls.Find("grid", true).Single();
        ((ToolStrip)form.Controls.Find("toolStripActions", true).Single()).Items["btnDemo"].PerformClick();
        try
        {
            var lines = grid.GetRows().Select(r => (ExportLine)r.DataRow).ToList();
            Assert.Equal(new[] { "DEMO-001", "DEMO-001", "DEMO-002" }, lines.Select(l => l.DocumentNo));
            Assert.False(grid.RootTable.Columns["RoleCode"].Visible);
            // CheckLines is private; called with false, it must report the demo lines as valid.
            Assert.True((bool)typeof(MainForm).GetMethod("CheckLines", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { false }));
            foreach (ExportKind kind in Enum.GetValues(typeof(ExportKind)))
            {
                Assert.Empty(lines.SelectMany(l => FormatUtil.Validate(l, kind)));
                var cells = ExportTests.Cells(Assert.Single(TemplateExporter.Write(ExportTests.Templates, output, kind, lines, "DEMO")));
                // Production writes to column D, Retail to column H and any other kind to column
                // O. Rows 2, 3 and 5 carry the three lines, and row 4 is left empty, as the next
                // assert checks.
                var code = kind == ExportKind.Production ? "D" : kind == ExportKind.Retail ? "H" : "O";
                Assert.Equal(new[] { "1234567890120", "1234567890121", "1234567890122" }, new[] { cells[code + "2"], cells[code + "3"], cells[code + "5"] });
                Assert.False(cells.ContainsKey(code + "4"));
            }

            ((ComboBox)form.Controls.Find("kind", true).Single()).SelectedIndex = 2;
            // Choosing the third kind empties the grid and hides the unit price column.
            Assert.Empty(grid.GetRows());
            Assert.False(grid.RootTable.Columns["UnitPrice"].Visible);
        }
        finally { if (Directory.Exists(output)) Directory.Delete(output, true); }
    }

    [Fact]
    public void LoadOverTheHostsConnectionReadsNoLinesFromEmptyTables()
    {
        // Port 0 lets the server choose a free port, which is read back through Port for the
        // connection string.
        var server = new SqlServer.TdsServer(0);
        server.Start();
        try
        {
            using var form = new MainForm("Data Source=127.0.0.1," + server.Port + ";Initial Catalog=Sales1403;User ID=sa;Password=",
                new Guid("00000000-0000-0000-0000-000000000001"), 1403);
            // Options builds the ConnectionOptions that the window derives from the connection
            // string it was given.
            var options = (ConnectionOptions)typeof(MainForm).GetMethod("Options", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            foreach (ExportKind kind in Enum.GetValues(typeof(ExportKind)))
                Assert.Empty(SqlSource.Load(options, kind));
        }
        finally { server.Stop(); }
    }
}
