/*
 * Tests the main ribbon window under two editions against a local TDS server. MainWindowSession is
 * a class fixture: it starts the server once for the class and fills the static CGolobalValue
 * session fields that FormMain reads, and Dispose stops the server. The tests check the title, the
 * status labels and the agent ribbon groups for each edition. They also check that a button placed
 * in a group opens its list window as an MDI child.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuaraVo;
using SqlServer;
using Telerik.WinControls;
using Telerik.WinControls.UI;
using Xunit;

namespace TotalSystem.Tests;

/// <summary>The SQL Server stand-in on a free port, with the session TotalSystem's start sets up pointed at it.</summary>
public sealed class MainWindowSession : IDisposable
{
    /// <summary>
    /// Port 0 asks for any free port; the connection string below reads back the chosen one.
    /// </summary>
    readonly TdsServer server = new TdsServer(0);

    public MainWindowSession()
    {
        server.Start();
        // A 5-second connect timeout stops a failed connection from stalling the tests.
        CGolobalValue.sqlconectionString = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=DORSANEX;User ID=sa;Password=;Connect Timeout=5";
        CGolobalValue.ConfigDataBase = "DORSANEXConfig";
        CGolobalValue.User_Code = "admin";
        CGolobalValue.CompName = "شرکت نمونه";
        CGolobalValue.CustomerName = "مشتری نمونه";
        CGolobalValue.year = 1403;
        CGolobalValue.UserMenuStatus = 0;
        // The expected version comes from the same assembly that contains FormMain.
        CGolobalValue.SystemVersion = typeof(FormMain).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
        Secretariat.CGlobalValue.User.GUserID = new Guid("00000000-0000-0000-0000-000000000001");
    }

    public void Dispose() => server.Stop();
}

public sealed class FormMainTests : IClassFixture<MainWindowSession>
{
    /// <summary>
    /// Reads a private field of FormMain by name and casts it; a wrong name or type throws.
    /// </summary>
    static T Get<T>(FormMain form, string field) =>
        (T)typeof(FormMain).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    static string[] Tabs(FormMain form) =>
        Get<RadRibbonBar>(form, "radRibbonBar1").CommandTabs.Select(t => t.Name).ToArray();

    [Fact]
    public void TorrevanEditionTitlesTheWindowShowsTheSessionAndAddsTheAgentGroups()
    {
        using var form = new FormMain("torrevan");

        // The title begins with the year and company name set in the session above.
        Assert.StartsWith("1403 - شرکت نمونه - باتیز", form.Text);
        Assert.Equal(" نام شرکت :شرکت نمونه", Get<ToolStripStatusLabel>(form, "lblCompany").Text);
        Assert.Equal(" سال مالی :1403", Get<ToolStripItem>(form, "lblSalMali").Text);
        Assert.Equal("ورژن برنامه: 1.0.0", Get<ToolStripStatusLabel>(form, "lblVersionInfo").Text);
        var groups = Get<RibbonTab>(form, "ribbonTab6").Items.ToDictionary(g => g.Name);
        Assert.Equal(ElementVisibility.Visible, groups["grpbtnTorrevanAiAssistant"].Visibility);
        Assert.Equal(ElementVisibility.Visible, groups["grpbtnTorrevanNotifications"].Visibility);
        // The stand-in's user table is empty, so the user is no administrator.
        Assert.Equal(ElementVisibility.Collapsed, groups["grpbtnTorrevanAgentCenter"].Visibility);
    }

    [Fact]
    public void SahraEditionTakesTabsAndGroupsAwayAndAddsNoAgentGroup()
    {
        using var form = new FormMain("sahra");

        Assert.Equal("سیستم حسابداری رایگان ارگس", form.Text);
        string[] tabs = Tabs(form);
        // Nine tabs must be gone entirely, while ribbonTab10 stays with one of its groups removed.
        foreach (var removed in new[] { "ribbonTab1", "ribbonTab2", "ribbonTab3", "ribbonTab4", "ribbonTab11", "ribbonTab12", "ribbonTab13", "ribbonTab14", "ribbonTab15" })
            Assert.DoesNotContain(removed, tabs);
        Assert.Contains("ribbonTab10", tabs);
        Assert.DoesNotContain(Get<RadRibbonBarGroup>(form, "radRibbonBarGroup2"), Get<RibbonTab>(form, "ribbonTab10").Items);
        Assert.DoesNotContain(Get<RadRibbonBarGroup>(form, "radRibbonBarGroup28"), Get<RibbonTab>(form, "ribbonTab16").Items);
        // This edition adds no group whose name carries the agent group prefix.
        Assert.DoesNotContain(Get<RibbonTab>(form, "ribbonTab6").Items, g => g.Name.StartsWith("grpbtnTorrevan"));
    }

    [Fact]
    public void RibbonButtonShownInItsGroupOpensItsWindowAsMdiChild()
    {
        using var form = new FormMain("torrevan");
        form.Show();
        // DoEvents lets the form finish its layout before controls are searched.
        Application.DoEvents();

        Control[] found = form.Controls.Find("btnABCProjectGroup", true);
        var button = Assert.IsType<Button>(Assert.Single(found));
        // The button sits two levels below its group, and the group two levels below a TabPage.
        // Selecting that page lays the button out so it can be clicked.
        var group = button.Parent.Parent;
        var page = (TabPage)group.Parent.Parent;
        ((TabControl)page.Parent).SelectedTab = page;
        Application.DoEvents();
        // Maps the button's bounds to the screen and then into the group's client area, so the
        // button must lie fully inside its group.
        Assert.True(group.ClientRectangle.Contains(group.RectangleToClient(button.RectangleToScreen(button.ClientRectangle))));
        button.PerformClick();

        // Exactly one MDI child is expected, of the project group list type.
        var child = Assert.Single(form.MdiChildren);
        Assert.IsType<DORSANEX.AbcWin.FormABCProjectGroupList>(child);
        Assert.True(child.Visible);
    }
}
