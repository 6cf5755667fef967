/*
 * Runs a Windows Forms test bench that sends questions through the interactive runtime, either one
 * free-typed question or the acceptance catalog, and shows the answers and outcomes. Every run
 * goes through the same path: BuildTemplate turns the selected company context and the user GuCode
 * into a request, SetBusy locks the inputs, the runtime is awaited with a fresh cancellation
 * token, and the result goes to the answer box or into catalog rows. _rows holds the acceptance
 * rows; runs change them in place and the grid is then rebound. Errors are shown by ShowError, and
 * cancellation errors are not shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Data.Interactive;
using Torrevan.Agent.Model.Admin;
using Torrevan.Agent.Model.Interactive;
using Torrevan.Agent.Win.Infrastructure;
using Janus.Windows.GridEX;

namespace Torrevan.Agent.Win.Forms
{
    /// <summary>
    /// Interactive AI test center for free questions and the 100 management
    /// acceptance questions.
    /// </summary>
    public sealed class frmInteractiveAiTestCenter : frmAgentBase
    {
        private readonly IAgentAdminRepository _adminRepository;
        private readonly InteractiveRuntime _runtime;
        private readonly ComboBox cboContext;
        private readonly TextBox txtGuCode;
        private readonly TextBox txtQuestion;
        private readonly GridEX grdQuestions;
        private readonly TextBox txtAnswer;
        private readonly ToolStripButton btnRunQuestion;
        private readonly ToolStripButton btnRunSelected;
        private readonly ToolStripButton btnRunAll;
        private readonly ToolStripButton btnLoadCatalog;
        /// <summary>
        /// Built again by each catalog load, so a reload throws away earlier run results. Runs
        /// change these objects in place, and the grid shows them after a rebind.
        /// </summary>
        private BindingList<InteractiveAcceptanceResult> _rows;
        /// <summary>
        /// Replaced at the start of each run. The FormClosed handler cancels only the most recent
        /// source.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Builds its dependencies from the bootstrap factories. The second constructor accepts
        /// them directly and rejects nulls.
        /// </summary>
        public frmInteractiveAiTestCenter()
            : this(AgentUiBootstrap.CreateRepository(), AgentUiBootstrap.CreateInteractiveRuntime())
        {
        }

        public frmInteractiveAiTestCenter(IAgentAdminRepository adminRepository, InteractiveRuntime runtime)
        {
            _adminRepository = adminRepository ?? throw new ArgumentNullException(nameof(adminRepository));
            _runtime = runtime ?? throw new ArgumentNullException(nameof(runtime));

            Text = "مرکز تست هوش مصنوعی و 100 سؤال مدیریتی";
            Width = 1350;
            Height = 800;
            // The CRUD buttons of the base form do nothing on this screen, so they are hidden.
            btnNew.Visible = false;
            btnEdit.Visible = false;
            btnSave.Visible = false;
            btnDelete.Visible = false;

            btnRunQuestion = CreateButton("تحلیل سؤال", async (s, e) => await RunFreeQuestionAsync());
            btnRunSelected = CreateButton("تست سؤال انتخابی", async (s, e) => await RunSelectedAcceptanceAsync());
            btnRunAll = CreateButton("تست همه 100 سؤال", async (s, e) => await RunAllAcceptanceAsync());
            btnLoadCatalog = CreateButton("بازخوانی کاتالوگ", (s, e) => LoadAcceptanceCatalog());
            // Each button is inserted at index 0, so inserting in reverse order leaves the toolbar
            // reading RunQuestion, RunSelected, RunAll, LoadCatalog from the start.
            MainToolStrip.Items.Insert(0, btnLoadCatalog);
            MainToolStrip.Items.Insert(0, btnRunAll);
            MainToolStrip.Items.Insert(0, btnRunSelected);
            MainToolStrip.Items.Insert(0, btnRunQuestion);

            var inputPanel = new Panel { Dock = DockStyle.Top, Height = 92, Padding = new Padding(8), RightToLeft = RightToLeft.Yes };
            var lblContext = new Label { Text = "شرکت / سال مالی:", Dock = DockStyle.Right, Width = 110, TextAlign = ContentAlignment.MiddleRight };
            cboContext = new ComboBox { Dock = DockStyle.Right, Width = 320, DropDownStyle = ComboBoxStyle.DropDownList };
            var lblGu = new Label { Text = "GuCode کاربر:", Dock = DockStyle.Right, Width = 95, TextAlign = ContentAlignment.MiddleRight };
            txtGuCode = new TextBox { Dock = DockStyle.Right, Width = 260, RightToLeft = RightToLeft.No };
            var questionRow = new Panel { Dock = DockStyle.Bottom, Height = 42, Padding = new Padding(0, 6, 0, 0) };
            var lblQuestion = new Label { Text = "سؤال:", Dock = DockStyle.Right, Width = 55, TextAlign = ContentAlignment.MiddleRight };
            txtQuestion = new TextBox { Dock = DockStyle.Fill, RightToLeft = RightToLeft.Yes };
            // WinForms docks children from the last added to the first. The Fill control is
            // therefore added before its docked siblings, so it takes whatever space they leave.
            questionRow.Controls.Add(txtQuestion);
            questionRow.Controls.Add(lblQuestion);
            inputPanel.Controls.Add(questionRow);
            inputPanel.Controls.Add(txtGuCode);
            inputPanel.Controls.Add(lblGu);
            inputPanel.Controls.Add(cboContext);
            inputPanel.Controls.Add(lblContext);

            grdQuestions = new GridEX { Dock = DockStyle.Fill, AllowEdit = InheritableBoolean.False, GroupByBoxVisible = false, RowHeaders = InheritableBoolean.False };
            grdQuestions.VisualStyle = VisualStyle.Office2010;
            grdQuestions.SelectionMode = Janus.Windows.GridEX.SelectionMode.SingleSelection;
            grdQuestions.HideSelection = HideSelection.Highlight;
            grdQuestions.AlternatingColors = true;
            grdQuestions.FilterMode = FilterMode.Automatic;
            grdQuestions.SelectionChanged += (s, e) => ShowSelectedAnswer();
            // The enabled state of btnRunSelected serves as the busy flag here. A double-click
            // during any run is ignored instead of starting a second, overlapping run.
            grdQuestions.DoubleClick += async (s, e) => { if (btnRunSelected.Enabled) await RunSelectedAcceptanceAsync(); };

            txtAnswer = new TextBox { Dock = DockStyle.Bottom, Height = 170, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, RightToLeft = RightToLeft.Yes };

            // The grid is added first so that it fills the space left after the input panel docks
            // to the top and the answer box docks to the bottom.
            pnlBody.Controls.Add(grdQuestions);
            pnlBody.Controls.Add(txtAnswer);
            pnlBody.Controls.Add(inputPanel);

            // Contexts load before the catalog. The Refresh button repeats the same two steps.
            Load += (s, e) => { LoadContexts(); LoadAcceptanceCatalog(); };
            // Closing the form cancels the run in progress so the awaited query does not go on
            // after the window is gone. The continuation can still reach the finally block, which
            // then leaves the disposed controls alone.
            FormClosed += (s, e) => { if (_cts != null) _cts.Cancel(); };
        }

        protected override void OnRefreshClick(object sender, EventArgs e)
        {
            LoadContexts();
            LoadAcceptanceCatalog();
        }

        private void LoadContexts()
        {
            var contexts = _adminRepository.GetContexts().ToList();
            // DisplayMember and ValueMember are set before DataSource. The combo items are then
            // the context objects themselves, which BuildTemplate reads back through SelectedItem.
            cboContext.DisplayMember = "DisplayName";
            cboContext.ValueMember = "ContextId";
            cboContext.DataSource = contexts;
        }

        private void LoadAcceptanceCatalog()
        {
            try
            {
                IReadOnlyList<InteractiveAcceptanceQuestion> catalog = _runtime.Catalog.GetAcceptanceQuestions();
                // Only the catalog fields are copied into each row, and Status starts as NotRun.
                // The result columns stay at their defaults until a run fills them.
                _rows = new BindingList<InteractiveAcceptanceResult>(catalog.Select(x => new InteractiveAcceptanceResult
                {
                    QuestionNo = x.QuestionNo,
                    SectionName = x.SectionName,
                    LevelCode = x.LevelCode,
                    QuestionText = x.QuestionText,
                    IntentCode = x.IntentCode,
                    Status = InteractiveQueryStatus.NotRun
                }).ToList());
                grdQuestions.SetDataBinding(_rows, string.Empty);
                // RetrieveStructure builds the columns from the bound type. The captions, widths
                // and visibility must then be set again, which is why ConfigureGrid follows.
                grdQuestions.RetrieveStructure();
                ConfigureGrid();
                grdQuestions.Refresh();
                SetStatus("کاتالوگ بارگذاری شد. تعداد سؤال: " + _rows.Count.ToString());
                // An empty catalog is not an error. The grid just has no rows, and an explanation
                // is written into the answer box.
                if (_rows.Count == 0)
                {
                    txtAnswer.Text = "کاتالوگ 100 سؤال در TorrevanAgentDB خالی است. Migration009 برای ترمیم Seed اضافه شده است. در WinHost این Migration از این Update به بعد قبل از باز شدن فرم به صورت خودکار اجرا می‌شود.";
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void ConfigureGrid()
        {
            // RootTable is null when no structure has been retrieved yet. In that case there are
            // no columns to configure.
            if (grdQuestions.RootTable == null) return;
            var table = grdQuestions.RootTable;
            SetCaption(table, "QuestionNo", "ردیف", 55);
            SetCaption(table, "SectionName", "بخش", 150);
            SetCaption(table, "LevelCode", "سطح", 70);
            SetCaption(table, "QuestionText", "سؤال", 430);
            SetCaption(table, "IntentCode", "Intent", 210);
            SetCaption(table, "Status", "وضعیت", 90);
            SetCaption(table, "Confidence", "Confidence", 85);
            // P0 shows the fraction as a whole percentage. For example, a Confidence of 0.873 is
            // displayed as 87 %.
            if (table.Columns["Confidence"] != null) table.Columns["Confidence"].FormatString = "P0";
            SetCaption(table, "EvidenceCount", "Evidence", 70);
            SetCaption(table, "GapCount", "Gap", 60);
            SetCaption(table, "MissingCapabilities", "Capabilityهای ناقص", 300);
            SetCaption(table, "DurationMs", "مدت(ms)", 75);
            // AnswerText and Error would be too long for the grid. They are shown in the answer
            // box when a row is selected.
            HideColumn(table, "AnswerText");
            HideColumn(table, "Error");
        }

        private async Task RunFreeQuestionAsync()
        {
            try
            {
                InteractiveQuestionRequest template = BuildTemplate();
                // A null template means BuildTemplate has already shown a message. The context and
                // GuCode are therefore checked before the question text, and the finally block
                // still runs SetBusy(false).
                if (template == null) return;
                if (string.IsNullOrWhiteSpace(txtQuestion.Text))
                {
                    MessageBox.Show("سؤال را وارد کنید.", "باتیز", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                template.QuestionText = txtQuestion.Text.Trim();
                SetBusy(true, "در حال تحلیل سؤال...");
                _cts = new CancellationTokenSource();
                InteractiveQueryResult result = await _runtime.QueryService.AskAsync(template, _cts.Token);
                txtAnswer.Text = BuildResultText(result);
                // Route, Evidence and Gaps may be null, so the summary shows "-" or 0 in their
                // place rather than failing.
                SetStatus(string.Format("وضعیت: {0} | Intent: {1} | Evidence: {2} | Gap: {3} | {4} ms",
                    result.Status,
                    result.Route == null ? "-" : result.Route.IntentCode,
                    result.Evidence == null ? 0 : result.Evidence.Count,
                    result.Gaps == null ? 0 : result.Gaps.Count,
                    result.DurationMs));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                SetBusy(false, null);
            }
        }

        private async Task RunSelectedAcceptanceAsync()
        {
            // The selection is checked before the try block. An empty selection only shows a
            // message and never touches the busy state.
            InteractiveAcceptanceResult row = GetSelectedRow();
            if (row == null)
            {
                MessageBox.Show("یک سؤال را انتخاب کنید.", "باتیز", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                InteractiveQuestionRequest template = BuildTemplate();
                if (template == null) return;
                SetBusy(true, "در حال تست سؤال شماره " + row.QuestionNo.ToString() + "...");
                _cts = new CancellationTokenSource();
                // When a question number is passed, the runner is expected to return that single
                // result. If FirstOrDefault yields null, the row keeps its previous values, but it
                // is still redrawn and shown.
                InteractiveAcceptanceResult result = (await _runtime.AcceptanceRunner.RunAsync(template, row.QuestionNo, _cts.Token)).FirstOrDefault();
                if (result != null) UpdateRow(row, result);
                RefreshGridBinding();
                ShowAnswer(row);
                SetStatus("تست سؤال شماره " + row.QuestionNo.ToString() + " انجام شد.");
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                SetBusy(false, null);
            }
        }

        private async Task RunAllAcceptanceAsync()
        {
            try
            {
                InteractiveQuestionRequest template = BuildTemplate();
                if (template == null) return;
                SetBusy(true, "در حال اجرای Acceptance Test برای 100 سؤال...");
                _cts = new CancellationTokenSource();
                // Passing null as the question number runs the whole catalog in one call.
                IReadOnlyList<InteractiveAcceptanceResult> results = await _runtime.AcceptanceRunner.RunAsync(template, null, _cts.Token);
                // The rows are keyed by QuestionNo. If two rows share a number, ToDictionary
                // throws and ShowError reports it. Results with no matching row are skipped, and
                // rows with no result keep their previous values.
                var map = _rows.ToDictionary(x => x.QuestionNo);
                foreach (InteractiveAcceptanceResult result in results)
                {
                    InteractiveAcceptanceResult row;
                    if (map.TryGetValue(result.QuestionNo, out row)) UpdateRow(row, result);
                }
                RefreshGridBinding();
                // A result with any status other than these four is counted in none of them. The
                // four totals can therefore add up to less than results.Count.
                int success = results.Count(x => x.Status == InteractiveQueryStatus.Success);
                int partial = results.Count(x => x.Status == InteractiveQueryStatus.Partial);
                int gaps = results.Count(x => x.Status == InteractiveQueryStatus.CapabilityGap);
                int denied = results.Count(x => x.Status == InteractiveQueryStatus.Unauthorized);
                SetStatus(string.Format("100 سؤال: Success={0} | Partial={1} | Gap={2} | Unauthorized={3}", success, partial, gaps, denied));
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            finally
            {
                SetBusy(false, null);
            }
        }

        private InteractiveQuestionRequest BuildTemplate()
        {
            // SelectedItem is null when the combo is empty or nothing is selected.
            AgentContextItem context = cboContext.SelectedItem as AgentContextItem;
            if (context == null)
            {
                MessageBox.Show("شرکت / سال مالی را انتخاب کنید.", "باتیز", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            Guid guCode;
            // The text is trimmed before parsing. A string that is not a valid Guid, or the
            // all-zero Guid, is rejected, because the request has to carry a real user for scope
            // checks.
            if (!Guid.TryParse(txtGuCode.Text.Trim(), out guCode) || guCode == Guid.Empty)
            {
                MessageBox.Show("GuCode معتبر کاربر را وارد کنید تا Scope امنیتی واقعی تست شود.", "باتیز", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            // The locale is fixed to Persian (Iran), and external narrative is always turned off
            // for test requests.
            return new InteractiveQuestionRequest
            {
                GuCode = guCode,
                GCompanyId = context.GCompanyId,
                CompanyId = context.CompanyId,
                FinancialYear = context.FinancialYear,
                DatabaseName = context.DatabaseName,
                Locale = "fa-IR",
                AllowExternalNarrative = false
            };
        }

        /// <summary>
        /// Does the same rebind steps as the catalog load but keeps the current _rows objects, so
        /// values written by UpdateRow appear in the grid.
        /// </summary>
        private void RefreshGridBinding()
        {
            grdQuestions.SetDataBinding(_rows, string.Empty);
            grdQuestions.RetrieveStructure();
            ConfigureGrid();
            grdQuestions.Refresh();
        }

        private InteractiveAcceptanceResult GetSelectedRow()
        {
            // CurrentRow.DataRow is the bound row object. A group or filter row that is not an
            // InteractiveAcceptanceResult gives null.
            return grdQuestions.CurrentRow == null ? null : grdQuestions.CurrentRow.DataRow as InteractiveAcceptanceResult;
        }

        private void ShowSelectedAnswer()
        {
            InteractiveAcceptanceResult row = GetSelectedRow();
            if (row != null) ShowAnswer(row);
        }

        private void ShowAnswer(InteractiveAcceptanceResult row)
        {
            // Selecting a row overwrites the question box with the catalog text, replacing any
            // free question typed there.
            txtQuestion.Text = row.QuestionText;
            txtAnswer.Text = (row.AnswerText ?? string.Empty) + (string.IsNullOrWhiteSpace(row.Error) ? string.Empty : Environment.NewLine + Environment.NewLine + "Error: " + row.Error);
        }

        /// <summary>
        /// Copies only the run outputs. QuestionNo, SectionName, LevelCode and QuestionText keep
        /// the catalog values of the target row.
        /// </summary>
        private static void UpdateRow(InteractiveAcceptanceResult target, InteractiveAcceptanceResult source)
        {
            target.IntentCode = source.IntentCode;
            target.Status = source.Status;
            target.Confidence = source.Confidence;
            target.EvidenceCount = source.EvidenceCount;
            target.GapCount = source.GapCount;
            target.MissingCapabilities = source.MissingCapabilities;
            target.DurationMs = source.DurationMs;
            target.AnswerText = source.AnswerText;
            target.Error = source.Error;
        }

        private void SetBusy(bool busy, string status)
        {
            // SetBusy is reached from finally blocks after an await, possibly once the form is
            // gone, so it returns early on a disposed form.
            if (IsDisposed) return;
            btnRunQuestion.Enabled = !busy;
            btnRunSelected.Enabled = !busy;
            btnRunAll.Enabled = !busy;
            btnLoadCatalog.Enabled = !busy;
            cboContext.Enabled = !busy;
            txtGuCode.Enabled = !busy;
            txtQuestion.Enabled = !busy;
            // A null or blank status leaves the status bar as it is. This lets a finished run keep
            // its summary message, which was set before the finally block.
            if (!string.IsNullOrWhiteSpace(status)) SetStatus(status);
        }

        private static string BuildResultText(InteractiveQueryResult result)
        {
            if (result == null) return string.Empty;
            string text = result.AnswerText ?? string.Empty;
            // Error text is appended after a blank line, so an answer and its error can be seen
            // together. If the result is null, nothing is shown.
            if (!string.IsNullOrWhiteSpace(result.Error)) text = text + Environment.NewLine + Environment.NewLine + "Error: " + result.Error;
            return text;
        }

        private static void SetCaption(GridEXTable table, string key, string caption, int width)
        {
            // A key missing from the columns is skipped silently. A named column is also made
            // visible, even if RetrieveStructure had hidden it.
            GridEXColumn column = table.Columns[key];
            if (column == null) return;
            column.Visible = true;
            column.Caption = caption;
            column.Width = width;
        }

        private static void HideColumn(GridEXTable table, string key)
        {
            GridEXColumn column = table.Columns[key];
            if (column != null) column.Visible = false;
        }

        private void ShowError(Exception ex)
        {
            // OperationCanceledException includes TaskCanceledException, so a cancelled run shows
            // no message box. The dialog shows the full exception, while the status bar gets only
            // its message.
            if (IsDisposed || ex is OperationCanceledException) return;
            MessageBox.Show(ex.ToString(), "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
            SetStatus(ex.Message);
        }
    }
}
