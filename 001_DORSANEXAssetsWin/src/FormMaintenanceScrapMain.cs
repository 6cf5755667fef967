/*
 * Lists the repair items that are waiting to be scrapped or taken out of the repair cycle, for the
 * current company. On load, RefreshData asks MaintenanceRepairWorkflowBLL for the rows and binds
 * them to the grid through the BindingSource. ConfigureGrid then hides the id and code columns and
 * sets captions and widths on the rest. The selected row feeds two actions: FormMaintenanceScrap,
 * after which the list reloads if that form returns OK, and a read-only view of the repair order.
 */
using System;
using System.Windows.Forms;
using DORSANEX.AssetsBLL;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;
using Janus.Windows.GridEX;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// فهرست پرونده‌های منتظر اسقاط / خروج از چرخه تعمیر
    /// </summary>
    public class FormMaintenanceScrapMain : FormBase
    {
        private GridEX          grd;
        private BindingSource   bs;
        private Button          btnScrap;
        private Button          btnShowRequest;
        private Button          btnRefresh;
        private Button          btnExit;
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceScrapMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when the list is empty or when the current item is not a
        /// MaintenanceScrapOperationModel. Every action handler checks this first and does nothing
        /// on null.
        /// </summary>
        private MaintenanceScrapOperationModel Current
        {
            get
            {
                return bs.Count == 0 ? null : bs.Current as MaintenanceScrapOperationModel;
            }
        }

        private void RefreshData()
        {
            try
            {
                // A new DataSource replaces the whole list. ConfigureGrid must run after Refetch
                // so that hiding and captions apply to the columns rebuilt from the new data.
                bs.DataSource = new MaintenanceRepairWorkflowBLL()
                    .SelectWaitingForScrap(CGolobalValue.GCompanyID);
                grd.Refetch();
                ConfigureGrid();
            }
            catch (Exception ex)
            {
                FMessageBox.Show("خطا در خواندن پرونده‌های منتظر اسقاط.\r\n" + ex.Message,
                    "خطا", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ConfigureGrid()
        {
            try
            {
                // RetrieveStructure builds a column for each bound property. The hide list then
                // removes the internal ids and codes from view.
                grd.RetrieveStructure();

                string[] hide =
                {
                    "GCompanyID", "GMaintenanceRepairOrderID",
                    "GMaintenanceRepairOrderItemID", "GMaintenanceRepairAttemptID",
                    "PriorityCode", "MaintenanceSubjectTypeCode", "GKalaID",
                    "SerialForce", "GKalaSerialID", "Quantity",
                    "GChattelsID", "AssetsStatusCode", "GcbID", "GstID",
                    "CurrentStatusCode", "GSourceInvID", "ScrapOrderKindCode"
                };
                foreach (string n in hide) Hide(n);

                Set("RepairOrderNo",     "شماره درخواست",       105);
                Set("RepairOrderDate",   "تاریخ",               85);
                Set("PriorityTitle",     "اولویت",              65);
                Set("SubjectTypeTitle",  "نوع",                 100);
                Set("SubjectTitle",      "موضوع تعمیر",         330);
                Set("FailureTypeTitle",  "نوع خرابی",           130);
                Set("RepairTypeTitle",   "نوع تعمیر",           120);
                Set("ActualCost",        "هزینه تعمیر",         105);
                Set("CurrentStatusTitle","وضعیت",               115);
                Set("SourceInventoryTitle","انبار فعلی قطعه",   160);
                Set("ScrapOrderKindName","نوع حواله اسقاط",     135);
            }
            catch { }
        }

        /// <summary>
        /// Hide and Set swallow every exception. A column name that the model lacks is skipped
        /// without stopping the remaining columns.
        /// </summary>
        private void Hide(string n) { try { grd.RootTable.Columns[n].Visible = false; } catch { } }
        private void Set(string n, string c, int w)
        {
            try { GridEXColumn col = grd.RootTable.Columns[n]; col.Caption = c; col.Width = w; } catch { }
        }

        private void btnScrap_Click(object s, EventArgs e)
        {
            if (Current == null) return;

            // بازبینی وضعیت سال مالی
            if (JalnovoAccWin.CGolobalValue.GetYearStatus("", true, "") == "3") return;

            // بازبینی دسترسی افزودن
            if (!UserHasAccess(UserButtonAccess.Add)) return;

            // The selected row goes straight to the scrap form. The list reloads only on OK, so a
            // cancelled dialog leaves the rows and the selection as they were.
            FormMaintenanceScrap frm = new FormMaintenanceScrap(Current);
            if (frm.ShowDialog() == DialogResult.OK) RefreshData();
        }

        private void btnShowRequest_Click(object s, EventArgs e)
        {
            if (Current == null) return;
            
            // ایجاد مدل جزئیات درخواست تعمیر
            MaintenanceRepairOrderModel orderModel = new MaintenanceRepairOrderModel();
            // Only the order id is copied. The order form receives a model that holds nothing else
            // and opens in View mode.
            orderModel.GMaintenanceRepairOrderID = Current.GMaintenanceRepairOrderID;
            
            // باز کردن فرم جزئیات درخواست در حالت مشاهده
            FormMaintenanceRepairOrder frm = new FormMaintenanceRepairOrder(FormMode.View, orderModel);
            frm.ShowDialog();
        }

        private void btnRefresh_Click(object s, EventArgs e) { RefreshData(); }
        private void btnExit_Click(object s, EventArgs e) { this.Close(); }

        /// <summary>
        /// Double-click and F4 both reuse the scrap handler with null arguments, so the selection,
        /// year-status and access checks apply to them too.
        /// </summary>
        private void grd_DoubleClick(object s, EventArgs e) { btnScrap_Click(null, null); }

        private void FormMaintenanceScrapMain_Load(object s, EventArgs e)
        {
            RefreshData();
            AHelper.FarsiBuilts(grd);
        }

        private void FormMaintenanceScrapMain_KeyDown(object s, KeyEventArgs e)
        {
            if      (e.KeyCode == Keys.Escape) Close();
            else if (e.KeyCode == Keys.F4)     btnScrap_Click(null, null);
            else if (e.KeyCode == Keys.F5)     RefreshData();
        }

        /// <summary>
        /// Disposing components also disposes bs, because bs was created inside that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// bs first gets the model type as its DataSource, so the grid has a schema before
        /// RefreshData supplies real rows.
        /// </summary>
        private void InitializeComponent()
        {
            components  = new System.ComponentModel.Container();
            grd         = new GridEX();
            bs          = new BindingSource(components);
            btnScrap    = new Button();
            btnShowRequest = new Button();
            btnRefresh  = new Button();
            btnExit     = new Button();

            ((System.ComponentModel.ISupportInitialize)(grd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(bs)).BeginInit();
            this.SuspendLayout();

            // --- گرید ---
            grd.AllowEdit              = Janus.Windows.GridEX.InheritableBoolean.False;
            grd.Anchor                 = AnchorStyles.Top | AnchorStyles.Bottom
                                       | AnchorStyles.Left | AnchorStyles.Right;
            grd.DataSource             = bs;
            grd.GroupByBoxVisible      = false;
            grd.Location               = new System.Drawing.Point(12, 12);
            grd.Name                   = "grd";
            grd.RecordNavigator        = true;
            grd.Size                   = new System.Drawing.Size(1120, 500);
            grd.TabIndex               = 0;
            grd.DoubleClick           += new EventHandler(this.grd_DoubleClick);

            // --- BindingSource ---
            bs.DataSource              = typeof(MaintenanceScrapOperationModel);

            // --- دکمه‌ها ---
            btnScrap.Location          = new System.Drawing.Point(12, 524);
            btnScrap.Name              = "btnScrap";
            btnScrap.Size              = new System.Drawing.Size(140, 32);
            btnScrap.TabIndex          = 1;
            btnScrap.Text              = "ثبت اسقاط / خروج";
            btnScrap.Click            += new EventHandler(this.btnScrap_Click);

            btnShowRequest.Location    = new System.Drawing.Point(158, 524);
            btnShowRequest.Name        = "btnShowRequest";
            btnShowRequest.Size        = new System.Drawing.Size(120, 32);
            btnShowRequest.TabIndex    = 2;
            btnShowRequest.Text        = "مشاهده درخواست";
            btnShowRequest.Click      += new EventHandler(this.btnShowRequest_Click);

            btnRefresh.Anchor          = AnchorStyles.Bottom | AnchorStyles.Right;
            btnRefresh.Location        = new System.Drawing.Point(952, 524);
            btnRefresh.Name            = "btnRefresh";
            btnRefresh.Size            = new System.Drawing.Size(85, 32);
            btnRefresh.TabIndex        = 3;
            btnRefresh.Text            = "به‌روزرسانی";
            btnRefresh.Click          += new EventHandler(this.btnRefresh_Click);

            btnExit.Anchor             = AnchorStyles.Bottom | AnchorStyles.Right;
            btnExit.Location           = new System.Drawing.Point(1043, 524);
            btnExit.Name               = "btnExit";
            btnExit.Size               = new System.Drawing.Size(89, 32);
            btnExit.TabIndex           = 4;
            btnExit.Text               = "خروج";
            btnExit.Click             += new EventHandler(this.btnExit_Click);

            // --- فرم ---
            this.AutoScaleDimensions   = new System.Drawing.SizeF(7f, 14f);
            this.AutoScaleMode         = AutoScaleMode.Font;
            this.ClientSize            = new System.Drawing.Size(1144, 568);
            this.Controls.Add(grd);
            this.Controls.Add(btnScrap);
            this.Controls.Add(btnShowRequest);
            this.Controls.Add(btnRefresh);
            this.Controls.Add(btnExit);
            this.Font                  = new System.Drawing.Font("Tahoma", 9F);
            this.Name                  = "FormMaintenanceScrapMain";
            this.RightToLeftLayout     = true;
            this.Tag                   = "0939";
            this.Text                  = "اسقاط / خروج از چرخه تعمیر";
            this.Load                 += new EventHandler(this.FormMaintenanceScrapMain_Load);
            this.KeyDown              += new KeyEventHandler(this.FormMaintenanceScrapMain_KeyDown);

            ((System.ComponentModel.ISupportInitialize)(grd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(bs)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
