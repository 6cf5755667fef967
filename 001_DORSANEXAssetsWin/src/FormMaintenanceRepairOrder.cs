/*
 * Shows the request part of a repair order in six labeled boxes. The mode given to the constructor
 * decides whether the boxes are read-only. In View mode, Load replaces the given model with the
 * record read by its ID; in any other mode it shows the model as passed. A read error is shown in
 * a message box.
 */
using System;
using System.Windows.Forms;
using DORSANEX.AssetsBLL;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// ثبت خرابی و درخواست تعمیر: the initial request of a repair order
    /// </summary>
    public class FormMaintenanceRepairOrder : FormBase
    {
        private readonly FormMode _mode;
        /// <summary>
        /// Not readonly because View mode swaps it for the stored record in Load. Before that swap,
        /// only its GMaintenanceRepairOrderID is used.
        /// </summary>
        private MaintenanceRepairOrderModel _model;
        private TableLayoutPanel tbl;
        private TextBox txtRepairOrderNo, txtRepairOrderDate, txtPriorityTitle, txtSubjectTypeTitle, txtSubjectTitle, txtRequestDescription;
        private Button btnExit;
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceRepairOrder(FormMode mode, MaintenanceRepairOrderModel model)
        {
            _mode = mode;
            _model = model;
            // _mode must be assigned before this call, because InitializeComponent reads it to
            // decide whether the boxes are read-only.
            InitializeComponent();
        }

        private void ShowOrder()
        {
            txtRepairOrderNo.Text = _model.RepairOrderNo;
            txtRepairOrderDate.Text = _model.RepairOrderDate;
            txtPriorityTitle.Text = _model.PriorityTitle;
            txtSubjectTypeTitle.Text = _model.SubjectTypeTitle;
            txtSubjectTitle.Text = _model.SubjectTitle;
            txtRequestDescription.Text = _model.RequestDescription;
        }

        private void FormMaintenanceRepairOrder_Load(object s, EventArgs e)
        {
            try
            {
                // In View only the order ID is passed in; the request is read from the database.
                if (_mode == FormMode.View)
                    _model = new MaintenanceRepairOrderBLL().Select(_model.GMaintenanceRepairOrderID);
                // A null model at this point, whether passed in or returned by Select, throws and
                // lands in the catch below.
                ShowOrder();
            }
            catch (Exception ex)
            {
                FMessageBox.Show("خطا در خواندن درخواست تعمیر.\r\n" + ex.Message, "خطا",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnExit_Click(object s, EventArgs e) { Close(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            bool readOnly = _mode == FormMode.View;
            this.tbl = MaintenanceFieldTable.Create();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.txtRepairOrderNo = MaintenanceFieldTable.Add(tbl, "txtRepairOrderNo", "شماره درخواست", readOnly);
            this.txtRepairOrderDate = MaintenanceFieldTable.Add(tbl, "txtRepairOrderDate", "تاریخ", readOnly);
            this.txtPriorityTitle = MaintenanceFieldTable.Add(tbl, "txtPriorityTitle", "اولویت", readOnly);
            this.txtSubjectTypeTitle = MaintenanceFieldTable.Add(tbl, "txtSubjectTypeTitle", "نوع موضوع", readOnly);
            this.txtSubjectTitle = MaintenanceFieldTable.Add(tbl, "txtSubjectTitle", "موضوع تعمیر", readOnly);
            this.txtRequestDescription = MaintenanceFieldTable.Add(tbl, "txtRequestDescription", "شرح درخواست", readOnly, true);

            this.btnExit.Dock = DockStyle.Bottom;
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(89, 32);
            this.btnExit.Text = "خروج";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnExit;
            this.ClientSize = new System.Drawing.Size(520, 300);
            this.Controls.Add(this.tbl);
            this.Controls.Add(this.btnExit);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.Name = "FormMaintenanceRepairOrder";
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Tag = "0931";
            this.Text = "درخواست تعمیر";
            this.Load += new EventHandler(this.FormMaintenanceRepairOrder_Load);
            this.ResumeLayout(false);
        }
    }
}
