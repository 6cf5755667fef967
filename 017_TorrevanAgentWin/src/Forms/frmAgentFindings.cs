/*
 * Shows at most 1000 agent alerts of one context in a read-only GridEX grid, with a details box
 * below it and a check box above it that widens the query. Every row action, and a double-click on
 * the grid, goes through Apply. Apply runs one repository call on the current record row and then
 * reloads through LoadFindings, so the grid, the status counts and the details follow the stored
 * state after each successful call. LoadFindings rebinds the grid and rebuilds its columns, and
 * ConfigureGrid then hides all but a chosen set. ShowDetails reads whichever row is current after
 * each reload or selection change.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Model.Admin;
using Janus.Windows.GridEX;

namespace Torrevan.Agent.Win.Forms
{
    /// <summary>
    /// Alerts found by the agents of one company/fiscal-year context, with read, resolve, dismiss
    /// and snooze actions on the current row. Resolved, dismissed and snoozed alerts show only when
    /// asked for.
    /// </summary>
    public sealed class frmAgentFindings : frmAgentBase
    {
        /// <summary>
        /// Row limit passed to GetFindings. The counts in the status bar cover only the rows
        /// returned, so with more alerts than this they count at most 1000 of them.
        /// </summary>
        private const int MaxRows = 1000;
        private readonly IAgentAdminRepository _repository;
        private readonly Guid _contextId;
        private readonly GridEX grdFindings;
        private readonly CheckBox chkIncludeResolved;
        private readonly TextBox txtDetails;

        public frmAgentFindings(IAgentAdminRepository repository, Guid contextId)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _contextId = contextId;
            Text = "هشدارهای دستیارهای talvonia";
            btnNew.Visible = false;
            btnEdit.Visible = false;
            btnSave.Visible = false;
            btnDelete.Visible = false;
            sepEdit.Visible = false;

            // Each handler captures _contextId and passes the FindingId of the row that is current
            // at click time. Snooze sets the wake time to the current UTC time plus one day, so it
            // falls a full day after the click, not at the start of the next calendar day.
            var btnRead = CreateButton("خوانده شد", (s, e) => Apply(x => _repository.SetFindingRead(_contextId, x.FindingId, true)));
            var btnUnread = CreateButton("خوانده نشده", (s, e) => Apply(x => _repository.SetFindingRead(_contextId, x.FindingId, false)));
            var btnResolve = CreateButton("رسیدگی شد", (s, e) => Apply(x => _repository.SetFindingResolved(_contextId, x.FindingId, true)));
            var btnReopen = CreateButton("بازگشایی", (s, e) => Apply(x => ReopenFinding(x)));
            var btnDismiss = CreateButton("نادیده گرفتن", (s, e) => DismissSelected());
            var btnSnooze = CreateButton("یادآوری فردا", (s, e) => Apply(x => _repository.SnoozeFinding(_contextId, x.FindingId, DateTime.UtcNow.AddDays(1))));
            // Each insert goes to index 0, so the final order is Read, Unread, Resolve, Reopen,
            // Dismiss, Snooze, then the base buttons.
            MainToolStrip.Items.Insert(0, btnSnooze);
            MainToolStrip.Items.Insert(0, btnDismiss);
            MainToolStrip.Items.Insert(0, btnReopen);
            MainToolStrip.Items.Insert(0, btnResolve);
            MainToolStrip.Items.Insert(0, btnUnread);
            MainToolStrip.Items.Insert(0, btnRead);

            var pnlTop = new Panel { Dock = DockStyle.Top, Height = 34, RightToLeft = RightToLeft.Yes };
            chkIncludeResolved = new CheckBox
            {
                Text = "نمایش هشدارهای رسیدگی‌شده، نادیده‌گرفته و یادآوری‌شده",
                Dock = DockStyle.Right,
                Width = 360
            };
            // Toggling the box queries the repository again with the new includeResolved flag; it
            // does not filter the rows already loaded.
            chkIncludeResolved.CheckedChanged += (s, e) => LoadFindings();
            pnlTop.Controls.Add(chkIncludeResolved);

            grdFindings = new GridEX
            {
                Dock = DockStyle.Fill,
                AllowEdit = InheritableBoolean.False,
                GroupByBoxVisible = false,
                RowHeaders = InheritableBoolean.False
            };
            grdFindings.VisualStyle = VisualStyle.Office2010;
            grdFindings.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;
            grdFindings.HideSelection = HideSelection.Highlight;
            grdFindings.AlternatingColors = true;
            grdFindings.FilterMode = FilterMode.Automatic;
            // Keeps the details box in step with the current row, including after a reload moves
            // the selection.
            grdFindings.SelectionChanged += (s, e) => ShowDetails();
            // Opening an alert with a double-click marks it read.
            grdFindings.DoubleClick += (s, e) => Apply(x => _repository.SetFindingRead(_contextId, x.FindingId, true));

            txtDetails = new TextBox
            {
                Dock = DockStyle.Bottom,
                Height = 140,
                ReadOnly = true,
                Multiline = true,
                RightToLeft = RightToLeft.Yes,
                ScrollBars = ScrollBars.Vertical
            };

            // WinForms docks the last added control first, so pnlTop takes the top edge,
            // txtDetails the bottom edge and the Fill grid the space left; adding the grid last
            // would let it cover the other two.
            pnlBody.Controls.Add(grdFindings);
            pnlBody.Controls.Add(txtDetails);
            pnlBody.Controls.Add(pnlTop);

            // The first query runs as the form loads. The refresh button and the check box reload
            // through the same method.
            Load += (s, e) => LoadFindings();
        }

        protected override void OnRefreshClick(object sender, EventArgs e)
        {
            LoadFindings();
        }

        private AgentFindingAdminItem SelectedFinding
        {
            get
            {
                // A GridEX grid can have a group or filter row current; only a record row maps to
                // an item, and the as cast yields null for any other bound object.
                if (grdFindings.CurrentRow == null || grdFindings.CurrentRow.RowType != RowType.Record) return null;
                return grdFindings.CurrentRow.DataRow as AgentFindingAdminItem;
            }
        }

        private void LoadFindings()
        {
            try
            {
                // ToList reads the result once, so the binding list and the counts below see the
                // same rows.
                var data = _repository.GetFindings(_contextId, null, chkIncludeResolved.Checked, MaxRows).ToList();
                grdFindings.SetDataBinding(new BindingList<AgentFindingAdminItem>(data), string.Empty);
                // RetrieveStructure rebuilds the columns from the item's properties on every load,
                // which resets captions, widths and visibility, so ConfigureGrid must run after it
                // each time.
                grdFindings.RetrieveStructure();
                ConfigureGrid();
                grdFindings.Refresh();
                var unread = data.Count(x => !x.IsRead);
                // Counts rows whose Severity is 3 and whose FindingStatus is not 2, comparing the
                // raw numbers.
                var critical = data.Count(x => x.Severity == 3 && x.FindingStatus != 2);
                SetStatus($"هشدارها: {data.Count} | جدید: {unread} | بحرانی: {critical}");
                // After rebinding, the current row may not be the one that was acted on, so the
                // details are read again.
                ShowDetails();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void ConfigureGrid()
        {
            var root = grdFindings.RootTable;
            if (root == null) return;
            foreach (GridEXColumn column in root.Columns)
            {
                // Hiding every column first keeps any property that is not listed below out of
                // sight, including ones added to the item later.
                column.Visible = false;
            }
            ShowColumn(root, nameof(AgentFindingAdminItem.InboxStatusTitle), "وضعیت", 100);
            ShowColumn(root, nameof(AgentFindingAdminItem.SeverityTitle), "اهمیت", 70);
            ShowColumn(root, nameof(AgentFindingAdminItem.Title), "عنوان", 300);
            ShowColumn(root, nameof(AgentFindingAdminItem.AgentName), "دستیار", 180);
            ShowColumn(root, nameof(AgentFindingAdminItem.EntityType), "نوع موضوع", 90);
            ShowColumn(root, nameof(AgentFindingAdminItem.EntityId), "شناسه موضوع", 100);
            ShowColumn(root, nameof(AgentFindingAdminItem.OccurrenceCount), "تکرار", 55);
            ShowColumn(root, nameof(AgentFindingAdminItem.FirstSeenDate), "اولین مشاهده", 125);
            ShowColumn(root, nameof(AgentFindingAdminItem.LastSeenDate), "آخرین مشاهده", 125);
        }

        private static void ShowColumn(GridEXTable root, string key, string caption, int width)
        {
            // A key with no matching column is skipped, so a renamed property drops its column
            // instead of throwing.
            var column = root.Columns[key];
            if (column == null) return;
            column.Visible = true;
            column.Caption = caption;
            column.Width = width;
        }

        private void ShowDetails()
        {
            var item = SelectedFinding;
            if (item == null)
            {
                txtDetails.Clear();
                return;
            }
            // AgentName falls back to AgentCode and then to a dash; a null Title or Description
            // leaves an empty block between the blank lines.
            txtDetails.Text =
                $"{item.Title ?? string.Empty}\r\n\r\n{item.Description ?? string.Empty}\r\n\r\nدستیار: {item.AgentName ?? item.AgentCode ?? "-"} | وضعیت: {item.StatusTitle}";
        }

        /// <summary>
        /// Reopening a finding also brings back one that was dismissed.
        /// </summary>
        private void ReopenFinding(AgentFindingAdminItem item)
        {
            // The resolved flag is cleared on every reopen, but the dismissed flag only when the
            // row as last loaded shows it set.
            _repository.SetFindingResolved(_contextId, item.FindingId, false);
            if (item.IsDismissed) _repository.SetFindingDismissed(_contextId, item.FindingId, false);
        }

        private void DismissSelected()
        {
            // Checked before the prompt so no question appears without a row; Apply reads the
            // current row again after the dialog closes.
            if (SelectedFinding == null) return;
            if (MessageBox.Show("این هشدار نادیده گرفته شود؟", "talvonia",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            Apply(x => _repository.SetFindingDismissed(_contextId, x.FindingId, true));
        }

        /// <summary>
        /// Acts on the current row only and reloads the list afterwards.
        /// </summary>
        private void Apply(Action<AgentFindingAdminItem> action)
        {
            var item = SelectedFinding;
            // With no current record row nothing is called and the list is not reloaded.
            if (item == null) return;
            try
            {
                action(item);
                // The reload runs only after the call returns; if the call throws, the grid keeps
                // its old rows and the error is shown.
                LoadFindings();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private static void ShowError(Exception ex)
        {
            // Shows only the exception message; no stack or inner exception is displayed.
            MessageBox.Show(
                ex.Message,
                "خطا در دستیارهای talvonia",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
