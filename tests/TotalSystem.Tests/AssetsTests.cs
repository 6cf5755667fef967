/*
 * Tests the assets menu form and the repair case list form through reflection. MenuWithRights
 * replaces the form's private dv with an in-memory rights view, so hasAccess reads only those
 * rows. Set and Get reach private instance fields. The menu test runs once per menu status and
 * restores the global status afterwards. The repair test seeds the private _all list and reads the
 * bound BindingSource as the search text changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DORSANEX.AssetsModel;
using DORSANEX.AssetsWin;
using Janus.Windows.GridEX;
using QuaraVo;
using Xunit;

namespace TotalSystem.Tests;

public sealed class AssetsTests
{
    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here with a
    /// NullReferenceException.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    static object Get(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

    /// <summary>FormAssets with the rights view its constructor reads from TUA_GroupMenuAccess.</summary>
    static FormAssets MenuWithRights(bool build, params string[] codes)
    {
        var form = new FormAssets("none");
        // InitializeComponent is called only when build is true, because the rights checks alone
        // need no controls.
        if (build) TotalSystemTests.Call(typeof(FormAssets), form, "InitializeComponent");
        var rights = new DataTable("Table");
        rights.Columns.Add("mCode"); rights.Columns.Add("aType"); rights.Columns.Add("gCode");
        // Each listed code gets access string 11111111 and group 0001.
        foreach (var code in codes) rights.Rows.Add(code, "11111111", "0001");
        Set(form, "dv", rights.DefaultView);
        return form;
    }

    [Fact]
    public void AssetsRightNeedsARowAndThenTheLockWhichRefuses()
    {
        using var form = MenuWithRights(false, "0926");

        // A code with no row returns false and resets BtnUserAccess to eight zeros.
        Assert.False((bool)TotalSystemTests.Call(typeof(FormAssets), form, "hasAccess", "0925"));
        Assert.Equal("00000000", Get(form, "BtnUserAccess"));

        // A code with a row still returns false, yet BtnUserAccess now holds that row's access
        // string, which proves the row was read.
        Assert.False((bool)TotalSystemTests.Call(typeof(FormAssets), form, "hasAccess", "0926"));
        Assert.Equal("11111111", Get(form, "BtnUserAccess"));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void AssetsMenuDisablesOrHidesEveryDeniedButtonByMenuStatus(int status)
    {
        // The global is saved so that later tests see the original status even if an assertion
        // fails.
        var previous = CGolobalValue.UserMenuStatus;
        CGolobalValue.UserMenuStatus = status;
        try
        {
            using var form = MenuWithRights(true, "0925", "0940");
            form.Show();
            var buttons = form.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<ToolStrip>())
                .SelectMany(s => s.Items.OfType<ToolStripButton>()).ToList();
            Assert.Equal(16, buttons.Count);
            // The 16 buttons are tagged 0925 through 0940; for example, 925 becomes "0925".
            Assert.Equal(Enumerable.Range(925, 16).Select(c => "0" + c), buttons.Select(b => (string)b.Tag).OrderBy(t => t));
            // hasAccess refuses even codes that have a rights row, so all 16 buttons count as
            // denied. Status 1 disables them, status 2 hides them, and status 0 leaves them
            // usable.
            Assert.All(buttons, b => Assert.Equal(status != 1, b.Enabled));
            Assert.All(buttons, b => Assert.Equal(status != 2, b.Available));
            // The top-level toolbar outside the group boxes stays usable under every status.
            Assert.All(form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>(), b => Assert.True(b.Enabled && b.Available));
        }
        finally { CGolobalValue.UserMenuStatus = previous; }
    }

    [Fact]
    public void RepairCaseSearchMatchesNumberTitleAndSerialAndTheGridShowsItsColumns()
    {
        using var form = new FormMaintenanceRepairCaseMain();
        // Seeding _all skips loading. The three cases cover a Latin title, a Persian title and an
        // empty serial.
        Set(form, "_all", new List<MaintenanceRepairCaseListModel>
        {
            new() { RepairOrderNo = "1402-0017", SubjectTitle = "Pump overhaul", SerialNo = "SN-501" },
            new() { RepairOrderNo = "1402-0018", SubjectTitle = "تعویض بلبرینگ", SerialNo = "SN-777" },
            new() { RepairOrderNo = "1402-0019", SubjectTitle = "Gearbox", SerialNo = "" },
        });
        var search = (TextBox)form.Controls.Find("txtSearch", true).Single();
        var count = (Label)form.Controls.Find("lblCount", true).Single();
        var grid = (GridEX)form.Controls.Find("grd", true).Single();
        string[] Shown() => ((BindingSource)Get(form, "bs")).Cast<MaintenanceRepairCaseListModel>().Select(m => m.RepairOrderNo).ToArray();

        // Setting Text reruns the filter; here the match is on the case number.
        search.Text = "0018";
        Assert.Equal(new[] { "1402-0018" }, Shown());
        Assert.Equal("تعداد: 1", count.Text);
        // Matching ignores case: "PUMP" finds "Pump overhaul" and "sn-5" finds "SN-501".
        search.Text = "PUMP";
        Assert.Equal(new[] { "1402-0017" }, Shown());
        search.Text = "sn-5";
        Assert.Equal(new[] { "1402-0017" }, Shown());
        search.Text = "nothing";
        Assert.Empty(Shown());
        // A search of only spaces counts as no filter and shows all three cases, and the count
        // label follows.
        search.Text = "  ";
        Assert.Equal(3, Shown().Length);
        Assert.Equal("تعداد: 3", count.Text);

        // Checks the column setup: the caption, the title width, and that the serial and id
        // columns are hidden.
        Assert.Equal("شماره پرونده", grid.RootTable.Columns["RepairOrderNo"].Caption);
        Assert.Equal(310, grid.RootTable.Columns["SubjectTitle"].Width);
        Assert.False(grid.RootTable.Columns["SerialNo"].Visible);
        Assert.False(grid.RootTable.Columns["GMaintenanceRepairOrderID"].Visible);
        Assert.True(grid.RootTable.Columns["LastActivityDate"].Visible);
    }
}
