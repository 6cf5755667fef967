/*
 * Loads every repair case for the current company through MaintenanceRepairCaseBLL and keeps the
 * full list in memory. A filtered copy of that list is shown in a GridEX through a BindingSource.
 * Typing in the search box filters the cached list again without reloading, while the refresh
 * button or F5 loads it fresh. The grid's columns are rebuilt after every filter, so hiding,
 * captions and widths are applied again each time. The selected row opens either the full case
 * form (button, double-click or F4) or its initial order form in view mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using DORSANEX.AssetsBLL;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    public class FormMaintenanceRepairCaseMain : FormBase
    {
        private GridEX grd;
        private BindingSource bs;
        private TextBox txtSearch;
        private Label lblSearch;
        private Label lblCount;
        private Button btnShow, btnInitial, btnRefresh, btnExit;
        /// <summary>
        /// Unfiltered result of the last successful load; ApplyFilter reads only from this list, so
        /// searching never calls the data layer, and before the first load it yields zero rows.
        /// </summary>
        private List<MaintenanceRepairCaseListModel> _all = new List<MaintenanceRepairCaseListModel>();
        private IContainer components = null;

        public FormMaintenanceRepairCaseMain() { InitializeComponent(); }

        private MaintenanceRepairCaseListModel Current
        {
            // Returns null when no rows are showing, so the action handlers can return early
            // instead of acting on an empty position.
            get { return bs.Count == 0 ? null : bs.Current as MaintenanceRepairCaseListModel; }
        }

        private void RefreshData()
        {
            try
            {
                // If SelectAll throws, _all keeps its previous contents and the filter is not
                // rerun, so the grid keeps the last loaded rows while the error is shown.
                _all = new MaintenanceRepairCaseBLL().SelectAll(CGolobalValue.GCompanyID);
                ApplyFilter();
            }
            catch (Exception ex)
            {
                FMessageBox.Show("خطا در خواندن پرونده‌های تعمیر.\r\n" + ex.Message, "خطا",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ApplyFilter()
        {
            // Text that is empty or only whitespace skips the Where below, so every cached row is
            // shown.
            string q = (txtSearch.Text ?? "").Trim();
            IEnumerable<MaintenanceRepairCaseListModel> d = _all;

            // A row matches when the trimmed text appears anywhere in any listed field, ignoring
            // case under the current culture; for example "abc" matches a RepairOrderNo of
            // "XABC1".
            if (q.Length > 0)
                d = d.Where(a =>
                    Contains(a.RepairOrderNo, q) ||
                    Contains(a.SubjectTitle, q) ||
                    Contains(a.FailureTypeTitle, q) ||
                    Contains(a.RepairTypeTitle, q) ||
                    Contains(a.CurrentStatusTitle, q) ||
                    Contains(a.LastWorkshopName, q) ||
                    Contains(a.SerialNo, q));

            // ToList gives the BindingSource a fixed list rather than a lazy query that would be
            // evaluated again on each enumeration.
            bs.DataSource = d.ToList();
            grd.Refetch();
            // Runs after every rebind because RetrieveStructure in ConfigureGrid regenerates the
            // columns, which drops any earlier captions, widths and hidden flags.
            ConfigureGrid();
            lblCount.Text = "تعداد: " + bs.Count;
        }

        private static bool Contains(string s, string q)
        {
            // Null or empty fields never match.
            return !string.IsNullOrEmpty(s) &&
                s.IndexOf(q, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void ConfigureGrid()
        {
            try
            {
                grd.RetrieveStructure();
                string[] hide = {
                    "GCompanyID", "GMaintenanceRepairOrderID", "GMaintenanceRepairOrderItemID",
                    "FinancialYear", "PriorityCode", "MaintenanceSubjectTypeCode", "GKalaID",
                    "KalaNo", "KalaName", "SerialNo", "GSourceChattelsID", "SourceChattelsNo",
                    "SourceChattelsName", "SourcePlaqueNo", "GChattelsID", "ChattelsNo",
                    "ChattelsName", "PlaqueNo", "CurrentStatusCode", "RequestDescription",
                    "LastActivityDateTime"
                };
                // Hide and Set each swallow their own errors, so a missing column name is skipped
                // and the remaining columns are still configured.
                foreach (string h in hide) Hide(h);

                Set("RepairOrderNo", "شماره پرونده", 105);
                Set("RepairOrderDate", "تاریخ", 85);
                Set("PriorityTitle", "اولویت", 70);
                Set("SubjectTypeTitle", "نوع موضوع", 105);
                Set("SubjectTitle", "موضوع تعمیر", 310);
                Set("FailureTypeTitle", "نوع خرابی", 125);
                Set("RepairTypeTitle", "نوع تعمیر", 115);
                Set("CurrentStatusTitle", "وضعیت فعلی", 125);
                Set("AttemptCount", "دفعات تعمیر", 80);
                Set("LastWorkshopName", "آخرین تعمیرگاه", 145);
                Set("EstimatedCost", "برآورد", 100);
                Set("ActualCost", "هزینه واقعی", 105);
                Set("WarrantyUntil", "ضمانت تا", 90);
                Set("LastActivityDate", "آخرین فعالیت", 125);
            }
            catch { }
        }

        private void Hide(string n)
        {
            try { grd.RootTable.Columns[n].Visible = false; }
            catch { }
        }

        private void Set(string n, string c, int w)
        {
            try
            {
                GridEXColumn x = grd.RootTable.Columns[n];
                x.Caption = c;
                x.Width = w;
            }
            catch { }
        }

        private void btnShow_Click(object s, EventArgs e)
        {
            if (Current == null) return;
            new FormMaintenanceRepairCase(Current.GMaintenanceRepairOrderID,
                Current.GMaintenanceRepairOrderItemID).ShowDialog();
        }

        private void btnInitial_Click(object s, EventArgs e)
        {
            if (Current == null) return;
            // Only the order ID is filled in on this new model before it is passed to the order
            // form in view mode.
            MaintenanceRepairOrderModel m = new MaintenanceRepairOrderModel();
            m.GMaintenanceRepairOrderID = Current.GMaintenanceRepairOrderID;
            new FormMaintenanceRepairOrder(FormMode.View, m).ShowDialog();
        }

        private void btnRefresh_Click(object s, EventArgs e) { RefreshData(); }
        private void btnExit_Click(object s, EventArgs e) { Close(); }
        private void txtSearch_TextChanged(object s, EventArgs e) { ApplyFilter(); }
        /// <summary>
        /// Passes null arguments because btnShow_Click does not use them.
        /// </summary>
        private void grd_DoubleClick(object s, EventArgs e) { btnShow_Click(null, null); }

        private void FormMaintenanceRepairCaseMain_Load(object s, EventArgs e)
        {
            RefreshData();
            AHelper.FarsiBuilts(grd);
        }

        private void FormMaintenanceRepairCaseMain_KeyDown(object s, KeyEventArgs e)
        {
            // Escape closes the form, F4 opens the full case for the selected row, and F5 reloads
            // the data.
            if (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.F4) btnShow_Click(null, null);
            else if (e.KeyCode == Keys.F5) RefreshData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.grd = new Janus.Windows.GridEX.GridEX();
            this.bs = new System.Windows.Forms.BindingSource(this.components);
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.lblSearch = new System.Windows.Forms.Label();
            this.lblCount = new System.Windows.Forms.Label();
            this.btnShow = new System.Windows.Forms.Button();
            this.btnInitial = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();

            ((ISupportInitialize)(this.grd)).BeginInit();
            ((ISupportInitialize)(this.bs)).BeginInit();
            this.SuspendLayout();

            this.grd.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.grd.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grd.DataSource = this.bs;
            this.grd.GroupByBoxVisible = false;
            this.grd.Location = new System.Drawing.Point(12, 45);
            this.grd.Name = "grd";
            this.grd.RecordNavigator = true;
            this.grd.Size = new System.Drawing.Size(1150, 495);
            this.grd.TabIndex = 3;
            this.grd.DoubleClick += new EventHandler(this.grd_DoubleClick);

            this.bs.DataSource = typeof(DORSANEX.AssetsModel.MaintenanceRepairCaseListModel);
            this.txtSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtSearch.Location = new System.Drawing.Point(755, 14);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(325, 22);
            this.txtSearch.TabIndex = 1;
            this.txtSearch.TextChanged += new EventHandler(this.txtSearch_TextChanged);

            this.lblSearch.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblSearch.AutoSize = true;
            this.lblSearch.Location = new System.Drawing.Point(1084, 18);
            this.lblSearch.Name = "lblSearch";
            this.lblSearch.Size = new System.Drawing.Size(49, 14);
            this.lblSearch.TabIndex = 0;
            this.lblSearch.Text = "جستجو:";

            this.lblCount.AutoSize = true;
            this.lblCount.Location = new System.Drawing.Point(12, 18);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(47, 14);
            this.lblCount.TabIndex = 2;
            this.lblCount.Text = "تعداد: 0";

            this.btnShow.Location = new System.Drawing.Point(12, 552);
            this.btnShow.Name = "btnShow";
            this.btnShow.Size = new System.Drawing.Size(145, 32);
            this.btnShow.TabIndex = 4;
            this.btnShow.Text = "پرونده جامع تعمیر";
            this.btnShow.Click += new EventHandler(this.btnShow_Click);

            this.btnInitial.Location = new System.Drawing.Point(163, 552);
            this.btnInitial.Name = "btnInitial";
            this.btnInitial.Size = new System.Drawing.Size(125, 32);
            this.btnInitial.TabIndex = 5;
            this.btnInitial.Text = "درخواست اولیه";
            this.btnInitial.Click += new EventHandler(this.btnInitial_Click);

            this.btnRefresh.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRefresh.Location = new System.Drawing.Point(982, 552);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(85, 32);
            this.btnRefresh.TabIndex = 6;
            this.btnRefresh.Text = "به‌روزرسانی";
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);

            this.btnExit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnExit.Location = new System.Drawing.Point(1073, 552);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(89, 32);
            this.btnExit.TabIndex = 7;
            this.btnExit.Text = "خروج";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1174, 596);
            this.Controls.Add(this.lblSearch);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.grd);
            this.Controls.Add(this.btnShow);
            this.Controls.Add(this.btnInitial);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnExit);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.Name = "FormMaintenanceRepairCaseMain";
            this.RightToLeftLayout = true;
            this.Tag = "0940";
            this.Text = "پرونده جامع تعمیر";
            this.Load += new EventHandler(this.FormMaintenanceRepairCaseMain_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormMaintenanceRepairCaseMain_KeyDown);

            ((ISupportInitialize)(this.grd)).EndInit();
            ((ISupportInitialize)(this.bs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
