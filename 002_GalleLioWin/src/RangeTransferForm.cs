/*
 * Lets the user pick a source and destination company and financial year, a date range and a set
 * of catalog items, then runs a BatchRangeEngine over each checked item in list order. The
 * constructor builds the layout and wires the combo events before it fills the companies, so
 * filling cascades: selecting a company refills its year combo, and selecting a source year writes
 * that year's dates into the range boxes. On Run, the engine is built once from the chosen years'
 * databases and the typed dates. Every item then goes through Prepare, Cleanup and Transfer, and
 * each step's text is appended to the log box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;

namespace GalleLio.Win
{
    /// <summary>
    /// Window of BatchRangeEngine: moves every chosen item whose records fall inside a Persian
    /// date range from the source year database to the destination year database, optionally
    /// deleting the destination rows of that range first.
    /// </summary>
    internal sealed class RangeTransferForm : Form
    {
        /// <summary>
        /// Server-level profile; the per-run profile for the chosen year's database comes from
        /// ForDatabase in btnRun_Click.
        /// </summary>
        private readonly ConnectionProfile sourceServer;
        private readonly ConnectionProfile destinationServer;
        private readonly ComboBox cmbSourceCompany = new ComboBox();
        private readonly ComboBox cmbSourceYear = new ComboBox();
        private readonly ComboBox cmbDestinationCompany = new ComboBox();
        private readonly ComboBox cmbDestinationYear = new ComboBox();
        private readonly TextBox txtFromDate = new TextBox();
        private readonly TextBox txtToDate = new TextBox();
        private readonly CheckedListBox lstItems = new CheckedListBox();
        private readonly CheckBox chkDeleteDestination = new CheckBox();
        private readonly Button btnRun = new Button();
        private readonly Button btnClose = new Button();
        private readonly TextBox txtLog = new TextBox();

        public RangeTransferForm(
            IList<TorrevanCompanyOption> sourceCompanies,
            IList<TorrevanCompanyOption> destinationCompanies,
            ConnectionProfile sourceServer,
            ConnectionProfile destinationServer,
            int sourceCompanyId,
            int destinationCompanyId,
            int sourceYear,
            int destinationYear)
        {
            this.sourceServer = sourceServer;
            this.destinationServer = destinationServer;
            Text = "انتقال گروهی با محدوده تاریخ";
            Font = new Font("Tahoma", 9F);
            RightToLeft = RightToLeft.Yes;
            RightToLeftLayout = true;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(860, 600);

            GroupBox grpSource = CreateEndpointGroup("مبدأ", new Point(435, 10), cmbSourceCompany, cmbSourceYear);
            GroupBox grpDestination = CreateEndpointGroup("مقصد", new Point(15, 10), cmbDestinationCompany, cmbDestinationYear);
            Controls.Add(grpSource);
            Controls.Add(grpDestination);

            Label lblFromDate = new Label { Text = "از تاریخ:", AutoSize = true, Location = new Point(770, 107) };
            // Dates stay left-to-right so the digits and slashes keep their typed order.
            txtFromDate.Location = new Point(650, 103); txtFromDate.Size = new Size(110, 22); txtFromDate.RightToLeft = RightToLeft.No;
            Label lblToDate = new Label { Text = "تا تاریخ:", AutoSize = true, Location = new Point(580, 107) };
            txtToDate.Location = new Point(460, 103); txtToDate.Size = new Size(110, 22); txtToDate.RightToLeft = RightToLeft.No;
            chkDeleteDestination.Text = "ابتدا اطلاعات عملیاتی مقصد در همین بازه حذف شود";
            chkDeleteDestination.Location = new Point(15, 104); chkDeleteDestination.Size = new Size(420, 24);
            Controls.Add(lblFromDate); Controls.Add(txtFromDate); Controls.Add(lblToDate); Controls.Add(txtToDate); Controls.Add(chkDeleteDestination);

            Label lblItems = new Label { Text = "اقلام انتقال (به ترتیب اجرا):", AutoSize = true, Location = new Point(690, 140) };
            lstItems.Location = new Point(435, 162); lstItems.Size = new Size(410, 330); lstItems.CheckOnClick = true;
            lstItems.FormattingEnabled = true;
            // The list holds the definition objects themselves, and only their shown text is
            // formatted as subsystem title, a slash and item title, so CheckedItems can be cast
            // back to TransferSelectionItemDefinition on Run.
            lstItems.Format += delegate(object sender, ListControlConvertEventArgs e)
            {
                TransferSelectionItemDefinition definition = e.ListItem as TransferSelectionItemDefinition;
                if (definition != null) e.Value = TransferSelectionCatalog.GetSubsystemTitle(definition.Subsystem) + " / " + definition.Title;
            };
            // Items are added in the order GetAllItems returns them, and CheckedItems keeps index
            // order, so this is also the order in which items run.
            foreach (TransferSelectionItemDefinition definition in TransferSelectionCatalog.GetAllItems()) lstItems.Items.Add(definition);
            Button btnCheckAll = new Button { Text = "انتخاب همه", Location = new Point(745, 497), Size = new Size(100, 28) };
            Button btnUncheckAll = new Button { Text = "حذف انتخاب", Location = new Point(640, 497), Size = new Size(100, 28) };
            btnCheckAll.Click += delegate { SetAllChecked(true); };
            btnUncheckAll.Click += delegate { SetAllChecked(false); };
            Controls.Add(lblItems); Controls.Add(lstItems); Controls.Add(btnCheckAll); Controls.Add(btnUncheckAll);

            Label lblLog = new Label { Text = "نتیجه:", AutoSize = true, Location = new Point(370, 140) };
            txtLog.Location = new Point(15, 162); txtLog.Size = new Size(405, 363);
            txtLog.Multiline = true; txtLog.ReadOnly = true; txtLog.ScrollBars = ScrollBars.Vertical;
            Controls.Add(lblLog); Controls.Add(txtLog);

            btnRun.Text = "اجرای انتقال گروهی"; btnRun.Location = new Point(655, 550); btnRun.Size = new Size(190, 34); btnRun.Click += btnRun_Click;
            // Together with CancelButton below, this makes Escape or this button end the dialog
            // with Cancel; the button is disabled while a run is in progress.
            btnClose.Text = "بستن"; btnClose.Location = new Point(540, 550); btnClose.Size = new Size(105, 34); btnClose.DialogResult = DialogResult.Cancel;
            Controls.Add(btnRun); Controls.Add(btnClose);
            CancelButton = btnClose;

            // These handlers are attached before FillCompanies runs, so the SelectedIndex set
            // inside FillCompanies already fires them. A company's years load once through the
            // handler with year 0, then again with the requested year, and the source year
            // selection fills the date boxes. A later company change by the user passes 0, which
            // selects the first year unless one has FinancialYear 0.
            cmbSourceCompany.SelectedIndexChanged += delegate { FillYears(cmbSourceCompany, cmbSourceYear, 0); };
            cmbDestinationCompany.SelectedIndexChanged += delegate { FillYears(cmbDestinationCompany, cmbDestinationYear, 0); };
            // Only the source year drives the range; changing the destination year leaves the
            // typed dates alone.
            cmbSourceYear.SelectedIndexChanged += delegate { ApplyYearDates(); };
            FillCompanies(cmbSourceCompany, cmbSourceYear, sourceCompanies, sourceCompanyId, sourceYear);
            FillCompanies(cmbDestinationCompany, cmbDestinationYear, destinationCompanies, destinationCompanyId, destinationYear);
        }

        private static GroupBox CreateEndpointGroup(string title, Point location, ComboBox company, ComboBox year)
        {
            // Both combos are DropDownList, so only listed options can be chosen and SelectedItem
            // is either null or an option object.
            GroupBox group = new GroupBox { Text = title, Location = location, Size = new Size(410, 80) };
            Label lblCompany = new Label { Text = "شرکت:", AutoSize = true, Location = new Point(350, 32) };
            company.Location = new Point(170, 28); company.Size = new Size(170, 22); company.DropDownStyle = ComboBoxStyle.DropDownList;
            Label lblYear = new Label { Text = "سال:", AutoSize = true, Location = new Point(125, 32) };
            year.Location = new Point(10, 28); year.Size = new Size(110, 22); year.DropDownStyle = ComboBoxStyle.DropDownList;
            group.Controls.Add(lblCompany); group.Controls.Add(company); group.Controls.Add(lblYear); group.Controls.Add(year);
            return group;
        }

        private static void FillCompanies(ComboBox companyCombo, ComboBox yearCombo, IList<TorrevanCompanyOption> companies, int companyId, int financialYear)
        {
            companyCombo.Items.Clear();
            foreach (TorrevanCompanyOption company in companies ?? new List<TorrevanCompanyOption>()) companyCombo.Items.Add(company);
            // Takes the first company whose CompanyId matches. When none matches but the list is
            // not empty, the first company is chosen. With an empty list the index stays -1 and
            // FillYears leaves the year combo empty.
            int index = companyCombo.Items.Cast<TorrevanCompanyOption>().ToList().FindIndex(x => x.CompanyId == companyId);
            if (index < 0 && companyCombo.Items.Count > 0) index = 0;
            companyCombo.SelectedIndex = index;
            FillYears(companyCombo, yearCombo, financialYear);
        }

        private static void FillYears(ComboBox companyCombo, ComboBox yearCombo, int financialYear)
        {
            yearCombo.Items.Clear();
            TorrevanCompanyOption company = companyCombo.SelectedItem as TorrevanCompanyOption;
            if (company == null) return;
            foreach (TorrevanFinancialYearOption year in company.Years) yearCombo.Items.Add(year);
            // Years is searched instead of the combo because both hold the years in the same
            // order, so the index found selects the same year in the combo. Example: years 1401,
            // 1402 and 1403 with financialYear 1402 give index 1; 1399 gives -1 and falls back to
            // 0.
            int index = company.Years.FindIndex(x => x.FinancialYear == financialYear);
            if (index < 0 && yearCombo.Items.Count > 0) index = 0;
            yearCombo.SelectedIndex = index;
        }

        /// <summary>
        /// The date range starts as the whole chosen source year.
        /// </summary>
        private void ApplyYearDates()
        {
            TorrevanFinancialYearOption year = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            if (year == null) return;
            // A null date on the year becomes an empty box rather than leaving the previous year's
            // date in place.
            txtFromDate.Text = year.FromDate ?? string.Empty;
            txtToDate.Text = year.ToDate ?? string.Empty;
        }

        private void SetAllChecked(bool value)
        {
            for (int i = 0; i < lstItems.Items.Count; i++) lstItems.SetItemChecked(i, value);
        }

        private void AppendLog(string message)
        {
            // Each message gets its own line; the box is read-only, so the log grows only through
            // this method.
            txtLog.AppendText(message + Environment.NewLine);
        }

        /// <summary>
        /// Items run in catalog order, so base data goes before the operations that use it. The
        /// run stops at the first item that fails, since later items may depend on it.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // The checked items are captured once, before any dialog, so the run uses the
            // selection as it was when Run was clicked.
            List<TransferSelectionItemDefinition> items = lstItems.CheckedItems.Cast<TransferSelectionItemDefinition>().ToList();
            TorrevanFinancialYearOption sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanFinancialYearOption destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            TorrevanCompanyOption destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            // The source company is not checked: the source side is defined only by its year,
            // whose DatabaseName and FinancialYear go to the engine.
            if (sourceYear == null || destinationYear == null || destinationCompany == null)
            {
                MessageBox.Show(this, "شرکت و سال مالی مبدأ و مقصد را انتخاب کنید.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (items.Count == 0)
            {
                MessageBox.Show(this, "حداقل یک مورد را برای انتقال انتخاب کنید.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The engine is built before the confirmation, so a failure from its constructor with
            // the typed dates and chosen databases is shown as a warning and nothing is asked or
            // run.
            BatchRangeEngine engine;
            try
            {
                engine = new BatchRangeEngine(sourceServer.ForDatabase(sourceYear.DatabaseName), destinationServer.ForDatabase(destinationYear.DatabaseName),
                    sourceYear.FinancialYear, destinationYear.FinancialYear, destinationCompany.CompanyId, destinationCompany.GlobalCompanyId,
                    txtFromDate.Text, txtToDate.Text, chkDeleteDestination.Checked);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The summary shows the item count, both database names and the range; the paragraph
            // about deleting destination data appears only when the delete box is checked.
            string message = string.Format("انتقال گروهی {0:N0} مورد از {1} به {2}\r\nبازه: {3} تا {4}{5}\r\n\r\nادامه می‌دهید؟",
                items.Count, sourceYear.DatabaseName, destinationYear.DatabaseName, txtFromDate.Text, txtToDate.Text,
                chkDeleteDestination.Checked ? "\r\n\r\nاطلاعات عملیاتی مقصد در همین بازه پیش از انتقال حذف می‌شود." : string.Empty);
            // The default button is the second one, No, so pressing Enter declines; the icon
            // becomes a warning when destination rows will be deleted. Any answer but Yes ends
            // here.
            if (MessageBox.Show(this, message, Text, MessageBoxButtons.YesNo, chkDeleteDestination.Checked ? MessageBoxIcon.Warning : MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            Cursor previousCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            // Both buttons stay off while items run, because Application.DoEvents below lets
            // clicks through; the finally block turns them back on at every exit, including the
            // early return after a failure.
            btnRun.Enabled = false;
            btnClose.Enabled = false;
            int done = 0;
            try
            {
                foreach (TransferSelectionItemDefinition item in items)
                {
                    AppendLog("— " + item.Title);
                    // Lets the window repaint, so the item's title line shows before the Prepare,
                    // Cleanup and Transfer calls block the UI thread.
                    Application.DoEvents();
                    try
                    {
                        // Per item, Prepare builds the plan whose Summary is logged, Cleanup
                        // deletes destination rows for the plan and returns how many, and Transfer
                        // returns the text logged as the result; a zero delete count writes no
                        // line.
                        BatchRangeEngine.ItemPlan plan = engine.Prepare(item);
                        AppendLog(plan.Summary);
                        int deleted = engine.Cleanup(plan);
                        if (deleted > 0) AppendLog("حذف از مقصد: " + deleted.ToString("N0"));
                        AppendLog(engine.Transfer(plan));
                        done++;
                    }
                    catch (Exception ex)
                    {
                        // On the first failure the error goes to the log and to a message box
                        // naming the item, and the method returns; items already transferred are
                        // not undone here and later items are not started.
                        AppendLog("خطا: " + ex.Message);
                        AppendLog("انتقال گروهی متوقف شد.");
                        MessageBox.Show(this, item.Title + "\r\n\r\n" + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                // Reached only when every item succeeded, so done equals the number of checked
                // items here.
                AppendLog(string.Format("پایان: {0:N0} مورد انجام شد.", done));
                MessageBox.Show(this, "انتقال گروهی انجام شد.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            finally
            {
                Cursor.Current = previousCursor;
                btnRun.Enabled = true;
                btnClose.Enabled = true;
            }
        }
    }
}
