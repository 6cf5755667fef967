/*
 * A notification inbox form that lists stored notifications for one user code, optional company,
 * financial year and database in a Janus GridEX grid, with a read-only details box under it. The
 * constructor checks its arguments, hides the base form's edit buttons, adds four toolbar actions
 * and a checkbox, and defers the first query to the Load event. Each action reads the current
 * record through SelectedItem, calls the shared repository with that row's recipient id and the
 * user code, and then calls LoadNotifications again. LoadNotifications rebinds the grid, reapplies
 * column layout and updates the status counts and the details text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Torrevan.Agent.Data.Notifications;
using Torrevan.Agent.Model.Notifications;
using Torrevan.Agent.Win.Infrastructure;
using Janus.Windows.GridEX;

namespace Torrevan.Agent.Win.Forms
{
public sealed class frmAgentNotificationCenter : frmAgentBase
{
    /// <summary>
    /// Created once in the constructor and used by the load and by all four actions.
    /// </summary>
    private readonly IAgentNotificationRepository _repository;
    private readonly Guid _guCode;
    private readonly Guid? _gCompanyId;
    private readonly int _financialYear;
    private readonly string _databaseName;
    private readonly GridEX grdNotifications;
    private readonly CheckBox chkIncludeRead;
    private readonly TextBox txtDetails;

    public frmAgentNotificationCenter(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName)
    {
        // Validation runs before any control is built, so an invalid call throws and the form is
        // never shown.
        if (guCode == Guid.Empty) throw new ArgumentException("GuCode is required.", nameof(guCode));
        if (financialYear <= 0) throw new ArgumentOutOfRangeException(nameof(financialYear));
        if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.", nameof(databaseName));

        _repository = AgentUiBootstrap.CreateNotificationRepository();
        _guCode = guCode;
        _gCompanyId = gCompanyId;
        _financialYear = financialYear;
        // The trimmed name is the value passed to every repository call.
        _databaseName = databaseName.Trim();

        Text = "هشدارهای هوشمند باتیز";
        Width = 1100;
        Height = 700;

        // Rows are not edited through the base form's edit buttons; only the inserted toolbar
        // actions change notification state.
        btnNew.Visible = false;
        btnEdit.Visible = false;
        btnSave.Visible = false;
        btnDelete.Visible = false;
        sepEdit.Visible = false;

        var btnRead = CreateButton("خوانده شد", (s, e) => MarkSelectedRead(true));
        var btnUnread = CreateButton("خوانده نشده", (s, e) => MarkSelectedRead(false));
        var btnDismiss = CreateButton("نادیده گرفتن", (s, e) => DismissSelected());
        var btnSnooze = CreateButton("یادآوری فردا", (s, e) => SnoozeSelected());
        // Each Insert(0) pushes earlier items right, so inserting in reverse leaves the order
        // read, unread, dismiss, snooze ahead of the base items.
        MainToolStrip.Items.Insert(0, btnSnooze);
        MainToolStrip.Items.Insert(0, btnDismiss);
        MainToolStrip.Items.Insert(0, btnUnread);
        MainToolStrip.Items.Insert(0, btnRead);

        var pnlTop = new Panel { Dock = DockStyle.Top, Height = 34 };
        chkIncludeRead = new CheckBox { Text = "نمایش هشدارهای خوانده‌شده", Dock = DockStyle.Right, Width = 220, Checked = true };
        // Toggling runs a new repository query with Checked as the include-read flag instead of
        // filtering the bound rows.
        chkIncludeRead.CheckedChanged += (s, e) => LoadNotifications();
        pnlTop.Controls.Add(chkIncludeRead);

        grdNotifications = new GridEX
        {
            Dock = DockStyle.Fill,
            AllowEdit = InheritableBoolean.False,
            GroupByBoxVisible = false,
            RowHeaders = InheritableBoolean.False,
            VisualStyle = VisualStyle.Office2007,
            SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection,
            HideSelection = HideSelection.Highlight,
            AlternatingColors = true,
            FilterMode = FilterMode.Automatic
        };
        grdNotifications.SelectionChanged += (s, e) => ShowDetails();
        // Double-click acts on the current row only, even when several rows are selected.
        grdNotifications.DoubleClick += (s, e) => MarkSelectedRead(true);

        txtDetails = new TextBox
        {
            Dock = DockStyle.Bottom,
            Height = 130,
            ReadOnly = true,
            Multiline = true,
            RightToLeft = RightToLeft.Yes,
            ScrollBars = ScrollBars.Vertical,
            BorderStyle = BorderStyle.FixedSingle
        };

        // The grid is added first so docking places it last, and it fills the space left by the
        // bottom details box and the top panel.
        pnlBody.Controls.Add(grdNotifications);
        pnlBody.Controls.Add(txtDetails);
        pnlBody.Controls.Add(pnlTop);

        // The first query runs on Load, so a failure appears as a message box after the form opens
        // rather than as a constructor exception.
        Load += (s, e) => LoadNotifications();
    }

    protected override void OnRefreshClick(object sender, EventArgs e) => LoadNotifications();

    /// <summary>
    /// Returns null when there is no current row or the current row is not a data record; every
    /// caller treats null as nothing to do.
    /// </summary>
    private NotificationInboxItem SelectedItem
    {
        get
        {
            if (grdNotifications.CurrentRow == null || grdNotifications.CurrentRow.RowType != RowType.Record)
                return null;
            return grdNotifications.CurrentRow.DataRow as NotificationInboxItem;
        }
    }

    private void LoadNotifications()
    {
        try
        {
            // At most 1000 rows are requested, and ToList lets binding and counting use a single
            // enumeration.
            List<NotificationInboxItem> rows = _repository.GetInbox(_guCode, _gCompanyId, _financialYear, _databaseName,
                chkIncludeRead.Checked, 1000).ToList();
            grdNotifications.SetDataBinding(new BindingList<NotificationInboxItem>(rows), string.Empty);
            // RetrieveStructure rebuilds the columns from the bound type on each load, so
            // ConfigureGrid must run after it every time.
            grdNotifications.RetrieveStructure();
            ConfigureGrid();
            grdNotifications.Refresh();
            // Unread is counted only among the loaded rows, so it is bounded by the 1000-row cap.
            int unread = rows.Count(x => !x.IsRead);
            SetStatus($"هشدارها: {rows.Count} | خوانده‌نشده: {unread}");
            ShowDetails();
        }
        catch (Exception ex)
        {
            // On failure the grid keeps whatever binding it already had.
            MessageBox.Show(ex.Message, "خطا در هشدارهای هوشمند", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ConfigureGrid()
    {
        // RootTable is null before anything has been bound.
        if (grdNotifications.RootTable == null) return;
        GridEXTable root = grdNotifications.RootTable;
        ShowColumn(root, "ReadTitle", "وضعیت", 90);
        ShowColumn(root, "SeverityTitle", "اهمیت", 75);
        ShowColumn(root, "Title", "عنوان", 310);
        ShowColumn(root, "AgentName", "ایجنت", 190);
        ShowColumn(root, "CreatedDate", "زمان هشدار", 135);
        ShowColumn(root, "Message", "شرح", 400);
        // Identifiers and raw fields are hidden because their readable forms, such as ReadTitle
        // and SeverityTitle, are the visible columns.
        Hide(root, "NotificationRecipientId");
        Hide(root, "NotificationId");
        Hide(root, "FindingId");
        Hide(root, "AgentCode");
        Hide(root, "CategoryCode");
        Hide(root, "Severity");
        Hide(root, "IsRead");
        Hide(root, "ReadDate");
        Hide(root, "IsDismissed");
        Hide(root, "SnoozeUntil");
        Hide(root, "DatabaseName");
        Hide(root, "FinancialYear");
    }

    private static void ShowColumn(GridEXTable root, string key, string caption, int width)
    {
        GridEXColumn column = root.Columns[key];
        // A key the bound type lacks is skipped instead of throwing.
        if (column == null) return;
        column.Visible = true;
        column.Caption = caption;
        column.Width = width;
    }

    private static void Hide(GridEXTable root, string key)
    {
        GridEXColumn column = root.Columns[key];
        if (column != null) column.Visible = false;
    }

    private void ShowDetails()
    {
        NotificationInboxItem item = SelectedItem;
        if (item == null)
        {
            txtDetails.Clear();
            return;
        }

        // The agent line falls back from name to code, then to a dash.
        txtDetails.Text =
            $"{item.Title ?? string.Empty}\r\n\r\n{item.Message ?? string.Empty}\r\n\r\nایجنت: {item.AgentName ?? item.AgentCode ?? "-"}";
    }

    private void MarkSelectedRead(bool isRead)
    {
        NotificationInboxItem item = SelectedItem;
        if (item == null) return;
        // After the repository call the full inbox is reloaded so the grid, status counts and
        // details reflect the stored state.
        _repository.MarkRead(item.NotificationRecipientId, _guCode, isRead);
        LoadNotifications();
    }

    private void DismissSelected()
    {
        NotificationInboxItem item = SelectedItem;
        if (item == null) return;
        // Dismiss is the only action that asks for confirmation.
        if (MessageBox.Show("این هشدار برای شما نادیده گرفته شود؟", "باتیز",
            MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            return;
        _repository.Dismiss(item.NotificationRecipientId, _guCode);
        LoadNotifications();
    }

    private void SnoozeSelected()
    {
        NotificationInboxItem item = SelectedItem;
        if (item == null) return;
        // The snooze time is 24 hours from now in UTC, so 09:00 UTC today becomes 09:00 UTC
        // tomorrow.
        _repository.Snooze(item.NotificationRecipientId, _guCode, DateTime.UtcNow.AddDays(1));
        LoadNotifications();
    }
}
}
