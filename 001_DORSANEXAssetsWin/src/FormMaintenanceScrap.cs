/*
 * Confirms scrapping one repair case. The constructor shows the case data from the given model in
 * read-only boxes, and the user types a description. Save hands the model to
 * MaintenanceRepairWorkflowBLL.Scrap along with CGolobalValue.GuCode. The form closes with OK only
 * when Scrap returns true. A false result or an exception leaves it open with a message. Cancel
 * closes it with Cancel.
 */
using System;
using System.Windows.Forms;
using DORSANEX.AssetsBLL;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// ثبت اسقاط / خروج از چرخه تعمیر برای یک پرونده منتظر اسقاط
    /// </summary>
    public class FormMaintenanceScrap : FormBase
    {
        /// <summary>
        /// This object is shared with the caller and changed in place: Save writes ScrapDescription
        /// into it before calling Scrap.
        /// </summary>
        private readonly MaintenanceScrapOperationModel _model;
        private TableLayoutPanel tbl;
        private TextBox txtRepairOrderNo, txtSubjectTitle, txtSourceInventoryTitle, txtScrapOrderKindName, txtActualCost, txtDescription;
        private Button btnSave, btnCancel;
        private FlowLayoutPanel pnlButtons;
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceScrap(MaintenanceScrapOperationModel model)
        {
            _model = model;
            InitializeComponent();
            // Runs after InitializeComponent because the boxes exist only once it has built them.
            txtRepairOrderNo.Text = model.RepairOrderNo;
            txtSubjectTitle.Text = model.SubjectTitle;
            txtSourceInventoryTitle.Text = model.SourceInventoryTitle;
            txtScrapOrderKindName.Text = model.ScrapOrderKindName;
            txtActualCost.Text = model.ActualCost.ToString("#,0");
        }

        private void btnSave_Click(object s, EventArgs e)
        {
            // The description is set on every press, before the call, so it stays on the model
            // even when Scrap returns false or throws.
            _model.ScrapDescription = txtDescription.Text.Trim();
            try
            {
                // OK is answered only once the scrap is recorded, so the list reloads only then.
                if (new MaintenanceRepairWorkflowBLL().Scrap(_model, CGolobalValue.GuCode))
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                    FMessageBox.Show("این پرونده دیگر منتظر اسقاط نیست.", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                // After an exception the form stays open with DialogResult unset, so the user can
                // press Save again or cancel.
                FMessageBox.Show("خطا در ثبت اسقاط.\r\n" + ex.Message, "خطا",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnCancel_Click(object s, EventArgs e)
        {
            // The caller sees Cancel, both from this button and from Escape, since the button is
            // the form's CancelButton.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tbl = MaintenanceFieldTable.Create();
            this.pnlButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.txtRepairOrderNo = MaintenanceFieldTable.Add(tbl, "txtRepairOrderNo", "شماره درخواست", true);
            this.txtSubjectTitle = MaintenanceFieldTable.Add(tbl, "txtSubjectTitle", "موضوع تعمیر", true);
            this.txtSourceInventoryTitle = MaintenanceFieldTable.Add(tbl, "txtSourceInventoryTitle", "انبار فعلی قطعه", true);
            this.txtScrapOrderKindName = MaintenanceFieldTable.Add(tbl, "txtScrapOrderKindName", "نوع حواله اسقاط", true);
            this.txtActualCost = MaintenanceFieldTable.Add(tbl, "txtActualCost", "هزینه تعمیر", true);
            this.txtDescription = MaintenanceFieldTable.Add(tbl, "txtDescription", "شرح اسقاط", false, true);

            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(120, 32);
            this.btnSave.Text = "ثبت اسقاط";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);

            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(89, 32);
            this.btnCancel.Text = "انصراف";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Height = 40;
            this.pnlButtons.Controls.Add(this.btnSave);
            this.pnlButtons.Controls.Add(this.btnCancel);

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(520, 300);
            this.Controls.Add(this.tbl);
            this.Controls.Add(this.pnlButtons);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.Name = "FormMaintenanceScrap";
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Tag = "0939";
            this.Text = "ثبت اسقاط / خروج از چرخه تعمیر";
            this.ResumeLayout(false);
        }
    }
}
