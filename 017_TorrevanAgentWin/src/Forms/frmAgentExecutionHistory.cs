/*
 * Read-only history window built on frmAgentBase. The constructor hides the editing buttons, adds
 * a grid and an error box to pnlBody, and defers loading to the form's Load event. LoadHistory
 * runs on Load and on the base refresh button. It fetches up to MaxRows runs for the context and
 * the agent, or for all agents when none is given. It then rebinds the grid, rebuilds the visible
 * columns and writes counts to the status text. ShowError keeps the error box in step with the
 * selected row after every selection change and reload.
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
    /// Lists the latest runs of one agent, or of every agent when none is given, in one
    /// company/fiscal-year context, newest first, with the selected run's error below the grid.
    /// </summary>
    public sealed class frmAgentExecutionHistory : frmAgentBase
    {
        /// <summary>
        /// Passed to the repository as the row limit for each load.
        /// </summary>
        private const int MaxRows = 500;
        private readonly IAgentAdminRepository _repository;
        private readonly Guid _contextId;
        /// <summary>
        /// Null means all agents: it decides the title, the null agent id passed to the repository,
        /// and whether the agent name column is shown.
        /// </summary>
        private readonly AgentAdminItem _agent;
        private readonly GridEX grdHistory;
        private readonly TextBox txtError;

        public frmAgentExecutionHistory(IAgentAdminRepository repository, Guid contextId, AgentAdminItem agent)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _contextId = contextId;
            _agent = agent;
            Text = agent == null ? "سوابق اجرای دستیارها" : "سوابق اجرا - " + agent.AgentName;
            // The window only reads history, so the base form's editing buttons are hidden.
            btnNew.Visible = false;
            btnEdit.Visible = false;
            btnSave.Visible = false;
            btnDelete.Visible = false;
            sepEdit.Visible = false;

            grdHistory = new GridEX
            {
                Dock = DockStyle.Fill,
                AllowEdit = InheritableBoolean.False,
                GroupByBoxVisible = false,
                RowHeaders = InheritableBoolean.False
            };
            grdHistory.VisualStyle = VisualStyle.Office2010;
            grdHistory.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;
            grdHistory.HideSelection = HideSelection.Highlight;
            grdHistory.AlternatingColors = true;
            grdHistory.FilterMode = FilterMode.Automatic;
            // Keeps the error box showing the message of whichever row is selected.
            grdHistory.SelectionChanged += (s, e) => ShowError();

            txtError = new TextBox
            {
                Dock = DockStyle.Bottom,
                Height = 110,
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                RightToLeft = RightToLeft.No
            };

            // The Fill grid is added before the Bottom text box, so the text box keeps its
            // 110-pixel strip and the grid fills the rest.
            pnlBody.Controls.Add(grdHistory);
            pnlBody.Controls.Add(txtError);

            // Loading waits for the Load event rather than running in the constructor.
            Load += (s, e) => LoadHistory();
        }

        protected override void OnRefreshClick(object sender, EventArgs e)
        {
            LoadHistory();
        }

        private void LoadHistory()
        {
            try
            {
                // ToList enumerates the result once; the same list feeds the binding and the
                // counts below.
                var data = _repository.GetExecutionHistory(_contextId, _agent?.AgentId, MaxRows).ToList();
                grdHistory.SetDataBinding(new BindingList<AgentExecutionHistoryItem>(data), string.Empty);
                // RetrieveStructure rebuilds the columns from the bound type on every load, so
                // ConfigureGrid must run after it to hide and caption them again.
                grdHistory.RetrieveStructure();
                ConfigureGrid();
                grdHistory.Refresh();
                // Rows with ExecutionStatus 4 or 6 count as failed; 120 rows with 3 such rows show
                // 120 runs and 3 failed.
                var failed = data.Count(x => x.ExecutionStatus == 4 || x.ExecutionStatus == 6);
                SetStatus($"{data.Count} اجرا | ناموفق: {failed}");
                ShowError();
            }
            catch (Exception ex)
            {
                // Any load error is only shown; the grid keeps whatever it was bound to before.
                MessageBox.Show(
                    ex.Message,
                    "خطا در دستیارهای talvonia",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void ConfigureGrid()
        {
            var root = grdHistory.RootTable;
            // Null when nothing has been bound yet; every column is then hidden and only those
            // named below are shown.
            if (root == null) return;
            foreach (GridEXColumn column in root.Columns)
            {
                column.Visible = false;
            }
            // The agent column is only useful when every agent's runs are listed.
            if (_agent == null) ShowColumn(root, nameof(AgentExecutionHistoryItem.AgentName), "نام دستیار", 200);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.StatusTitle), "نتیجه", 90);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.TriggerTitle), "نوع اجرا", 80);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.QueueDate), "زمان صف", 125);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.StartDate), "شروع", 125);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.EndDate), "پایان", 125);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.DurationMs), "مدت(ms)", 75);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.DatabaseTimeMs), "زمان پایگاه(ms)", 95);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.RowsRead), "ردیف خوانده", 80);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.FindingsCount), "یافته", 60);
            ShowColumn(root, nameof(AgentExecutionHistoryItem.ErrorMessage), "خطا", 300);
        }

        private static void ShowColumn(GridEXTable root, string key, string caption, int width)
        {
            var column = root.Columns[key];
            // A key with no matching column is skipped, so a missing property simply stays hidden.
            if (column == null) return;
            column.Visible = true;
            column.Caption = caption;
            column.Width = width;
        }

        private void ShowError()
        {
            // No current row, or a group or other non-record row, clears the box.
            var row = grdHistory.CurrentRow == null || grdHistory.CurrentRow.RowType != RowType.Record
                ? null
                : grdHistory.CurrentRow.DataRow as AgentExecutionHistoryItem;
            txtError.Text = row?.ErrorMessage ?? string.Empty;
        }
    }
}
