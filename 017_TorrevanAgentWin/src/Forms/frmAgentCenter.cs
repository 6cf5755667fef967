/*
 * Shows an agent administration screen: the user picks a context from a combo box, its agents load
 * from the repository into a filtered grid, and toolbar commands act on the selected row. Every
 * data call goes through the single IAgentAdminRepository field, and most actions end by calling
 * LoadAgents so the grid and summary reflect the change. Two UI timers keep the view current: one
 * refreshes service status and dashboard counts every 30 seconds, and one polls every 2 seconds
 * after a run-now request until the agent's last run date moves forward or a 20-second deadline
 * passes. The pending-run fields are state shared between RunSelectedNow and RefreshPendingRun.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Model.Admin;
using Torrevan.Agent.Win.Infrastructure;
using Janus.Windows.GridEX;

namespace Torrevan.Agent.Win.Forms
{
    public sealed class frmAgentCenter : frmAgentBase
    {
        private readonly IAgentAdminRepository _repository;
        private readonly ComboBox cboContext;
        private readonly TextBox txtSearch;
        private readonly GridEX grdAgents;
        private readonly Label lblServiceStatus;
        private readonly Label lblSummaryAgents;
        private readonly Label lblSummaryAlerts;
        private readonly Label lblSummaryCritical;
        private readonly Label lblSummaryErrors;
        private readonly Label lblSummaryRunning;
        private readonly Timer dashboardRefreshTimer;
        private readonly Timer runNowRefreshTimer;
        private readonly ToolStripButton btnRunNow;
        private readonly ToolStripButton btnEnable;
        private readonly ToolStripButton btnDisable;
        private readonly ToolStripButton btnSettings;
        private readonly ToolStripButton btnHistory;
        private readonly ToolStripButton btnNotifications;
        private readonly ToolStripButton btnAiTestCenter;
        /// <summary>
        /// Holds the unfiltered agent list for the selected context; it stays null until the first
        /// successful load, and ApplyFilter does nothing while it is null.
        /// </summary>
        private List<AgentAdminItem> _items;
        /// <summary>
        /// These three fields describe one outstanding run-now request; a null _pendingRunAgentId
        /// means no wait is active, and the next poll then stops the timer.
        /// </summary>
        private Guid? _pendingRunAgentId;
        private DateTime? _pendingRunPreviousLastRun;
        private DateTime _pendingRunDeadlineUtc;

        /// <summary>
        /// Delegates to the main constructor with the repository built by AgentUiBootstrap.
        /// </summary>
        public frmAgentCenter()
            : this(AgentUiBootstrap.CreateRepository())
        {
        }

        public frmAgentCenter(IAgentAdminRepository repository)
        {
            // A null repository fails here instead of at the first data call.
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            Text = "مرکز دستیارهای talvonia";
            // The generic create, edit, save and delete buttons are hidden because this screen
            // does no editing of its own; refresh and close stay visible.
            btnNew.Visible = false;
            btnEdit.Visible = false;
            btnSave.Visible = false;
            btnDelete.Visible = false;

            btnRunNow = CreateButton("اجرای فوری", (s, e) => RunSelectedNow());
            btnEnable = CreateButton("فعال", (s, e) => SetSelectedEnabled(true));
            btnDisable = CreateButton("غیرفعال", (s, e) => SetSelectedEnabled(false));
            btnSettings = CreateButton("تنظیمات", (s, e) => OpenSettings());
            btnHistory = CreateButton("سوابق اجرا", (s, e) => OpenHistory());
            btnNotifications = CreateButton("هشدارها", (s, e) => OpenFindings());
            btnAiTestCenter = CreateButton("تست هوش مصنوعی", (s, e) => OpenAiTestCenter());
            // Each Insert(0) pushes earlier items to later positions, so inserting in reverse
            // gives the final order Enable, Disable, Settings, Run now, History, Notifications, AI
            // test center, followed by the base toolbar items.
            MainToolStrip.Items.Insert(0, btnAiTestCenter);
            MainToolStrip.Items.Insert(0, btnNotifications);
            MainToolStrip.Items.Insert(0, btnHistory);
            MainToolStrip.Items.Insert(0, btnRunNow);
            MainToolStrip.Items.Insert(0, btnSettings);
            MainToolStrip.Items.Insert(0, btnDisable);
            MainToolStrip.Items.Insert(0, btnEnable);

            var filterPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 46,
                Padding = new Padding(8, 8, 8, 6),
                RightToLeft = RightToLeft.Yes
            };
            var lblContext = new Label
            {
                AutoSize = false,
                Text = "شرکت / سال مالی:",
                Dock = DockStyle.Right,
                TextAlign = ContentAlignment.MiddleRight,
                Width = 110
            };
            cboContext = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Dock = DockStyle.Right,
                Width = 340
            };
            // Any change of selected index, including one made in code, reloads the agent grid for
            // the new context.
            cboContext.SelectedIndexChanged += (s, e) => LoadAgents();
            var lblSearch = new Label
            {
                AutoSize = false,
                Text = "جستجو:",
                Dock = DockStyle.Right,
                TextAlign = ContentAlignment.MiddleRight,
                Width = 65
            };
            txtSearch = new TextBox
            {
                Dock = DockStyle.Fill,
                RightToLeft = RightToLeft.Yes
            };
            // Filtering runs on every keystroke against the cached _items, with no repository
            // call.
            txtSearch.TextChanged += (s, e) => ApplyFilter();
            lblServiceStatus = new Label
            {
                AutoSize = false,
                Dock = DockStyle.Left,
                Width = 210,
                TextAlign = ContentAlignment.MiddleLeft,
                Text = "سرویس ایجنت: در حال بررسی..."
            };
            // Controls dock in reverse order of adding, so the Fill text box is added first and
            // gets only the width left after the label and combo box on the right and the service
            // status label on the left.
            filterPanel.Controls.Add(txtSearch);
            filterPanel.Controls.Add(lblServiceStatus);
            filterPanel.Controls.Add(lblSearch);
            filterPanel.Controls.Add(cboContext);
            filterPanel.Controls.Add(lblContext);

            var summaryPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 34,
                Padding = new Padding(8, 4, 8, 4),
                RightToLeft = RightToLeft.Yes
            };
            lblSummaryAgents = CreateSummaryLabel("دستیار فعال: 0 / 0", 180);
            lblSummaryAlerts = CreateSummaryLabel("هشدار جدید: 0", 145);
            lblSummaryCritical = CreateSummaryLabel("بحرانی: 0", 115);
            lblSummaryErrors = CreateSummaryLabel("خطای 24 ساعت: 0", 145);
            lblSummaryRunning = CreateSummaryLabel("در حال اجرا: 0", 125);
            // Added in reverse, so the agents label, added last and therefore docked first, sits
            // at the right edge, followed leftward by alerts, critical, errors and running.
            summaryPanel.Controls.Add(lblSummaryRunning);
            summaryPanel.Controls.Add(lblSummaryErrors);
            summaryPanel.Controls.Add(lblSummaryCritical);
            summaryPanel.Controls.Add(lblSummaryAlerts);
            summaryPanel.Controls.Add(lblSummaryAgents);

            grdAgents = new GridEX
            {
                Dock = DockStyle.Fill,
                AllowEdit = InheritableBoolean.False,
                GroupByBoxVisible = false,
                RowHeaders = InheritableBoolean.False
            };
            grdAgents.VisualStyle = VisualStyle.Office2010;
            grdAgents.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;
            grdAgents.HideSelection = HideSelection.Highlight;
            grdAgents.AlternatingColors = true;
            // Double-clicking a row opens the same settings dialog as the toolbar button.
            grdAgents.DoubleClick += (s, e) => OpenSettings();

            // WinForms timers tick on the UI thread, so their handlers can update controls and
            // call the repository directly.
            runNowRefreshTimer = new Timer { Interval = 2000 };
            runNowRefreshTimer.Tick += (s, e) => RefreshPendingRun();
            dashboardRefreshTimer = new Timer { Interval = 30000 };
            dashboardRefreshTimer.Tick += (s, e) =>
            {
                RefreshServiceStatus();
                RefreshDashboardSummary();
            };

            pnlBody.Controls.Add(grdAgents);
            pnlBody.Controls.Add(summaryPanel);
            pnlBody.Controls.Add(filterPanel);

            // Contexts load before the first summary refresh so that a selected context exists for
            // it; the dashboard timer starts only after this first pass.
            Load += (s, e) =>
            {
                LoadContexts();
                RefreshServiceStatus();
                RefreshDashboardSummary();
                dashboardRefreshTimer.Start();
            };
            // Stopping both timers on close keeps later ticks from updating the closed form's
            // controls.
            FormClosed += (s, e) =>
            {
                runNowRefreshTimer.Stop();
                dashboardRefreshTimer.Stop();
            };
        }

        /// <summary>
        /// Unlike the initial load, a refresh keeps the chosen context as long as the repository
        /// still returns it.
        /// </summary>
        protected override void OnRefreshClick(object sender, EventArgs e)
        {
            LoadContexts(preserveSelection: true);
            RefreshServiceStatus();
            RefreshDashboardSummary();
        }

        private void LoadContexts(bool preserveSelection = false)
        {
            try
            {
                // The previous selection is read before DataSource is replaced, because rebinding
                // changes the selection.
                var previous = preserveSelection && cboContext.SelectedValue != null
                    ? (Guid?)cboContext.SelectedValue
                    : null;
                var data = _repository.GetContexts().ToList();
                // DisplayMember and ValueMember are set before DataSource, so SelectedValue is a
                // ContextId Guid as soon as the items bind; every "is Guid" check in this form
                // relies on that.
                cboContext.DisplayMember = nameof(AgentContextItem.DisplayName);
                cboContext.ValueMember = nameof(AgentContextItem.ContextId);
                cboContext.DataSource = data;
                if (previous.HasValue)
                {
                    var item = data.FirstOrDefault(x => x.ContextId == previous.Value);
                    // If the earlier context is no longer in the list, the selection chosen by the
                    // binding is kept.
                    if (item != null) cboContext.SelectedValue = previous.Value;
                }
                SetStatus($"{data.Count} شرکت/سال مالی فعال");
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void LoadAgents()
        {
            // With no context selected, or no Guid value yet, nothing loads and the grid keeps its
            // previous rows.
            if (!(cboContext.SelectedValue is Guid contextId)) return;
            try
            {
                // Replaces the cache, then rebinds the grid through ApplyFilter and refreshes the
                // summary counts for the same context.
                _items = _repository.GetAgents(contextId).ToList();
                ApplyFilter();
                RefreshDashboardSummary();
            }
            catch (Exception ex)
            {
                // A failed load also ends any pending run wait so the dialog is not repeated on
                // every tick.
                runNowRefreshTimer.Stop();
                ShowError(ex);
            }
        }

        private void ApplyFilter()
        {
            if (_items == null) return;
            // The query is trimmed, so leading or trailing spaces never affect matching.
            var query = txtSearch?.Text?.Trim() ?? string.Empty;
            IEnumerable<AgentAdminItem> data = _items;
            if (!string.IsNullOrWhiteSpace(query))
            {
                // An item matches when its name, code or category contains the query, ignoring
                // case under the current culture; for example, 10 cached agents with 3 matches
                // produce the status "3 of 10" form below.
                data = _items.Where(x =>
                    ContainsText(x.AgentName, query) ||
                    ContainsText(x.AgentCode, query) ||
                    ContainsText(x.CategoryName, query));
            }
            var filtered = data.ToList();
            // A new BindingList is bound on each call, and RetrieveStructure rebuilds the columns
            // from it, so ConfigureGrid must run afterwards to restore visibility, captions and
            // widths.
            var binding = new BindingList<AgentAdminItem>(filtered);
            grdAgents.SetDataBinding(binding, string.Empty);
            grdAgents.RetrieveStructure();
            ConfigureGrid();
            grdAgents.Refresh();
            if (string.IsNullOrWhiteSpace(query))
                SetStatus($"{_items.Count} دستیار");
            else
                SetStatus($"{filtered.Count} نتیجه از {_items.Count} دستیار");
        }

        private static bool ContainsText(string value, string query)
        {
            // Null or blank values count as no match instead of reaching IndexOf.
            return !string.IsNullOrWhiteSpace(value)
                   && value.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void ConfigureGrid()
        {
            // Every generated column is hidden first and only the listed ones are shown again;
            // ShowColumn skips a key with no matching column, so a renamed property simply drops
            // out of the grid.
            var root = grdAgents.RootTable;
            if (root == null) return;
            foreach (GridEXColumn column in root.Columns)
            {
                column.Visible = false;
            }
            ShowColumn(root, nameof(AgentAdminItem.AgentName), "نام دستیار", 220);
            ShowColumn(root, nameof(AgentAdminItem.AgentCode), "کد انگلیسی", 210);
            ShowColumn(root, nameof(AgentAdminItem.CategoryName), "گروه", 120);
            ShowColumn(root, nameof(AgentAdminItem.EffectiveEnabled), "فعال", 65);
            ShowColumn(root, nameof(AgentAdminItem.LocalEnabled), "فعال محلی", 85);
            ShowColumn(root, nameof(AgentAdminItem.RemoteEnabled), "مرکز dalroro", 85);
            ShowColumn(root, nameof(AgentAdminItem.IsForceDisabled), "قفل مرکزی", 85);
            ShowColumn(root, nameof(AgentAdminItem.AgentLevel), "سطح", 55);
            ShowColumn(root, nameof(AgentAdminItem.Priority), "اولویت", 60);
            ShowColumn(root, nameof(AgentAdminItem.LastExecutionStatusTitle), "نتیجه آخر", 90);
            ShowColumn(root, nameof(AgentAdminItem.LastExecutionFindingsCount), "یافته آخر", 70);
            ShowColumn(root, nameof(AgentAdminItem.LastExecutionDurationMs), "مدت آخر(ms)", 85);
            ShowColumn(root, nameof(AgentAdminItem.LastRunDate), "آخرین اجرا", 125);
            ShowColumn(root, nameof(AgentAdminItem.NextRunDate), "اجرای بعدی", 125);
            ShowColumn(root, nameof(AgentAdminItem.AgentVersion), "نسخه", 70);
        }

        private static void ShowColumn(GridEXTable root, string key, string caption, int width)
        {
            var column = root.Columns[key];
            if (column == null) return;
            column.Visible = true;
            column.Caption = caption;
            column.Width = width;
        }

        private AgentAdminItem SelectedAgent
        {
            get
            {
                // Only a data record counts as a selection; no current row, or a row of another
                // type, yields null.
                if (grdAgents.CurrentRow == null || grdAgents.CurrentRow.RowType != RowType.Record) return null;
                return grdAgents.CurrentRow.DataRow as AgentAdminItem;
            }
        }

        private void RunSelectedNow()
        {
            var agent = SelectedAgent;
            // Both an agent row and a Guid context are required; otherwise the click does nothing.
            if (agent == null || !(cboContext.SelectedValue is Guid contextId)) return;
            // EffectiveEnabled is checked before any repository call, so a disabled agent never
            // reaches the service check.
            if (!agent.EffectiveEnabled)
            {
                MessageBox.Show(
                    "برای اجرای فوری، دستیار باید فعال و از سمت مرکز dalroro مجاز باشد.",
                    "talvonia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }
            try
            {
                // Service status is fetched fresh here instead of trusting the label, and the
                // label is updated from the same result.
                var serviceStatus = _repository.GetServiceStatus();
                UpdateServiceStatusLabel(serviceStatus);
                if (!serviceStatus.IsOnline)
                {
                    MessageBox.Show(
                        "سرویس ایجنت talvonia آفلاین است. ابتدا Torrevan.Agent.Service را اجرا کنید.",
                        "talvonia",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // The last run date is captured before the request, so RefreshPendingRun can tell
                // a new run from the one already shown.
                var previousLastRun = agent.LastRunDate;
                // A false result means the request was not recorded, and no wait is started in
                // that case.
                var requested = _repository.RequestRunNow(contextId, agent.AgentId);
                if (!requested)
                {
                    MessageBox.Show(
                        "درخواست اجرا ثبت نشد. وضعیت فعال بودن و سیاست مرکزی دستیار را بررسی کنید.",
                        "talvonia",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                SetStatus("درخواست اجرای فوری ثبت شد؛ منتظر نتیجه اجرا...");
                _pendingRunAgentId = agent.AgentId;
                _pendingRunPreviousLastRun = previousLastRun;
                // With the 2-second timer and a 20-second deadline, the result is polled about ten
                // times; a second request overwrites these fields, replacing the pending agent and
                // the deadline.
                _pendingRunDeadlineUtc = DateTime.UtcNow.AddSeconds(20);
                runNowRefreshTimer.Start();
                // Reloading at once shows the request's effect in the grid before the first poll.
                LoadAgents();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private static Label CreateSummaryLabel(string text, int width)
        {
            return new Label
            {
                Dock = DockStyle.Right,
                Width = width,
                Text = text,
                TextAlign = ContentAlignment.MiddleCenter,
                BorderStyle = BorderStyle.FixedSingle,
                Margin = new Padding(2)
            };
        }

        private void RefreshDashboardSummary()
        {
            // Requires a selected context; without one the labels keep their last text.
            if (!(cboContext.SelectedValue is Guid contextId)) return;
            try
            {
                var summary = _repository.GetDashboardSummary(contextId);
                lblSummaryAgents.Text = $"دستیار فعال: {summary.ActiveAgents} / {summary.TotalAgents}";
                lblSummaryAlerts.Text = $"هشدار جدید: {summary.UnreadFindings}";
                lblSummaryCritical.Text = $"بحرانی: {summary.CriticalFindings}";
                lblSummaryErrors.Text = $"خطای 24 ساعت: {summary.FailedExecutionsLast24Hours}";
                lblSummaryRunning.Text = $"در حال اجرا: {summary.RunningExecutions}";
                // The unread count is shown in parentheses only when it is above zero; for
                // example, 3 unread adds "(3)", while 0 leaves the plain label.
                btnNotifications.Text = summary.UnreadFindings > 0
                    ? $"هشدارها ({summary.UnreadFindings})"
                    : "هشدارها";
            }
            catch
            {
                // A failure replaces the numbers with dashes and shows no dialog, so a timer tick
                // never raises a message box; the notifications button keeps its last text.
                lblSummaryAgents.Text = "دستیار فعال: -";
                lblSummaryAlerts.Text = "هشدار جدید: -";
                lblSummaryCritical.Text = "بحرانی: -";
                lblSummaryErrors.Text = "خطای 24 ساعت: -";
                lblSummaryRunning.Text = "در حال اجرا: -";
            }
        }

        private void RefreshServiceStatus()
        {
            try
            {
                // A failed lookup shows an unknown state instead of offline, which keeps a lookup
                // error distinct from a service reported as down.
                UpdateServiceStatusLabel(_repository.GetServiceStatus());
            }
            catch
            {
                lblServiceStatus.Text = "سرویس ایجنت: نامشخص";
            }
        }

        private void UpdateServiceStatusLabel(AgentServiceStatusItem status)
        {
            // A null status is shown as offline.
            if (status == null || !status.IsOnline)
            {
                lblServiceStatus.Text = "سرویس ایجنت: آفلاین";
                return;
            }
            // The machine name is appended after a dash only when it is not blank.
            var machine = string.IsNullOrWhiteSpace(status.MachineName) ? string.Empty : " - " + status.MachineName;
            lblServiceStatus.Text = "سرویس ایجنت: آنلاین" + machine;
        }

        private void RefreshPendingRun()
        {
            // A tick with no pending agent just stops the timer.
            if (!_pendingRunAgentId.HasValue)
            {
                runNowRefreshTimer.Stop();
                return;
            }

            try
            {
                RefreshServiceStatus();
                // LoadAgents handles its own errors; when it succeeds, _items holds the reloaded
                // list that the lookup below reads.
                LoadAgents();
                var current = _items == null
                    ? null
                    : _items.FirstOrDefault(x => x.AgentId == _pendingRunAgentId.Value);
                // A run counts as finished when the agent now has a last run date and either had
                // none before or has a later one; for example, a captured 10:00 with a reloaded
                // 10:00 keeps waiting, while 10:05 completes.
                var completed = current != null
                                && current.LastRunDate.HasValue
                                && (!_pendingRunPreviousLastRun.HasValue
                                    || current.LastRunDate.Value > _pendingRunPreviousLastRun.Value);
                if (completed && current != null)
                {
                    runNowRefreshTimer.Stop();
                    // A missing findings count is shown as 0.
                    SetStatus($"اجرای فوری تمام شد. نتیجه: {current.LastExecutionStatusTitle}، یافته: {current.LastExecutionFindingsCount ?? 0}");
                    _pendingRunAgentId = null;
                    RefreshDashboardSummary();
                    return;
                }

                // Once the deadline passes, the wait ends with a status message that points the
                // user to a manual refresh.
                if (DateTime.UtcNow >= _pendingRunDeadlineUtc)
                {
                    runNowRefreshTimer.Stop();
                    SetStatus("درخواست اجرا ثبت شده است؛ نتیجه هنوز دریافت نشده. با بازخوانی دوباره بررسی کنید.");
                    _pendingRunAgentId = null;
                }
            }
            catch (Exception ex)
            {
                // Any other error also clears the pending state, so the next tick does not try
                // again.
                runNowRefreshTimer.Stop();
                _pendingRunAgentId = null;
                ShowError(ex);
            }
        }

        private void SetSelectedEnabled(bool enabled)
        {
            var agent = SelectedAgent;
            if (agent == null || !(cboContext.SelectedValue is Guid contextId)) return;
            // Enabling is refused for a centrally force-disabled agent, but disabling it locally
            // is still allowed.
            if (agent.IsForceDisabled && enabled)
            {
                MessageBox.Show(
                    "این دستیار توسط مرکز dalroro غیرفعال شده و امکان فعال‌سازی محلی ندارد.",
                    "talvonia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }
            try
            {
                // Only the local flag is written; the grid reload then shows the resulting
                // effective state.
                _repository.SetLocalEnabled(contextId, agent.AgentId, enabled);
                LoadAgents();
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void OpenSettings()
        {
            var agent = SelectedAgent;
            if (agent == null || !(cboContext.SelectedValue is Guid contextId)) return;
            using (var form = new frmAgentSettings(_repository, contextId, agent))
            {
                // The grid reloads only when the settings dialog returns OK.
                if (form.ShowDialog(this) == DialogResult.OK)
                    LoadAgents();
            }
        }

        private void OpenHistory()
        {
            if (!(cboContext.SelectedValue is Guid contextId)) return;
            // The selection may be null here; unlike settings, the history dialog opens without a
            // selected row.
            var agent = SelectedAgent;
            using (var form = new frmAgentExecutionHistory(_repository, contextId, agent))
            {
                form.ShowDialog(this);
            }
        }

        private void OpenFindings()
        {
            if (!(cboContext.SelectedValue is Guid contextId)) return;
            using (var form = new frmAgentFindings(_repository, contextId))
            {
                form.ShowDialog(this);
            }
            // The summary refreshes after the findings dialog closes, whatever its result, so the
            // counts and the button's unread suffix stay current.
            RefreshDashboardSummary();
        }

        private void OpenAiTestCenter()
        {
            // The AI test window needs no context, and any error from creating or showing it is
            // reported as a dialog.
            try
            {
                using (var form = new frmInteractiveAiTestCenter())
                {
                    form.ShowDialog(this);
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private static void ShowError(Exception ex)
        {
            // Only the exception message is shown, not its type or stack trace.
            MessageBox.Show(
                ex.Message,
                "خطا در دستیارهای talvonia",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }
}
