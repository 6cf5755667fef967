/*
 * Shows one repaired item of a repair order as a read-only sheet. The constructor keeps the order
 * and item IDs and builds one labeled box per field into _fields. On Load,
 * MaintenanceRepairCaseBLL reads the case and ShowCase copies each value into its box. A read
 * error is reported in a message box, and the boxes stay empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DORSANEX.AssetsBLL;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// پرونده جامع تعمیر: the whole state of one repaired item of a repair order
    /// </summary>
    public class FormMaintenanceRepairCase : FormBase
    {
        private readonly Guid _orderId;
        private readonly Guid _itemId;
        /// <summary>
        /// Maps each field key to its value box. The keys passed to Add in InitializeComponent are
        /// the ones ShowCase looks up, so renaming a key on only one side throws
        /// KeyNotFoundException at load.
        /// </summary>
        private readonly Dictionary<string, TextBox> _fields = new Dictionary<string, TextBox>();
        private TableLayoutPanel tbl;
        private Button btnExit;
        private System.ComponentModel.IContainer components = null;

        public FormMaintenanceRepairCase(Guid orderId, Guid itemId)
        {
            _orderId = orderId;
            _itemId = itemId;
            InitializeComponent();
        }

        /// <summary>
        /// Every key must already have been added by InitializeComponent, which the constructor
        /// runs before Load can fire. A null model throws here, and the Load handler's catch shows
        /// it as a read error.
        /// </summary>
        private void ShowCase(MaintenanceRepairCaseListModel m)
        {
            _fields["RepairOrderNo"].Text = m.RepairOrderNo;
            _fields["RepairOrderDate"].Text = m.RepairOrderDate;
            _fields["PriorityTitle"].Text = m.PriorityTitle;
            _fields["SubjectTypeTitle"].Text = m.SubjectTypeTitle;
            _fields["SubjectTitle"].Text = m.SubjectTitle;
            _fields["KalaName"].Text = m.KalaName;
            _fields["SerialNo"].Text = m.SerialNo;
            _fields["ChattelsName"].Text = m.ChattelsName;
            _fields["PlaqueNo"].Text = m.PlaqueNo;
            _fields["FailureTypeTitle"].Text = m.FailureTypeTitle;
            _fields["RepairTypeTitle"].Text = m.RepairTypeTitle;
            _fields["CurrentStatusTitle"].Text = m.CurrentStatusTitle;
            _fields["AttemptCount"].Text = m.AttemptCount.ToString();
            _fields["LastWorkshopName"].Text = m.LastWorkshopName;
            // Costs use the "#,0" pattern: the value is rounded to a whole number and grouped with
            // the current culture's separator. For example, 1234567.6 shows as 1,234,568 under a
            // culture that groups with commas.
            _fields["EstimatedCost"].Text = m.EstimatedCost.ToString("#,0");
            _fields["ActualCost"].Text = m.ActualCost.ToString("#,0");
            _fields["WarrantyUntil"].Text = m.WarrantyUntil;
            _fields["LastActivityDate"].Text = m.LastActivityDate;
            _fields["RequestDescription"].Text = m.RequestDescription;
        }

        private void FormMaintenanceRepairCase_Load(object s, EventArgs e)
        {
            try
            {
                ShowCase(new MaintenanceRepairCaseBLL().Select(_orderId, _itemId));
            }
            catch (Exception ex)
            {
                FMessageBox.Show("خطا در خواندن پرونده تعمیر.\r\n" + ex.Message, "خطا",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnExit_Click(object s, EventArgs e) { Close(); }

        private void Add(string name, string caption, bool multiline = false)
        {
            // Every field is added read-only. Pass multiline as true for tall text such as the
            // request description. Adding the same name twice keeps only the later box in _fields,
            // but both rows stay on screen.
            _fields[name] = MaintenanceFieldTable.Add(tbl, name, caption, true, multiline);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tbl = MaintenanceFieldTable.Create();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();

            Add("RepairOrderNo", "شماره پرونده");
            Add("RepairOrderDate", "تاریخ");
            Add("PriorityTitle", "اولویت");
            Add("SubjectTypeTitle", "نوع موضوع");
            Add("SubjectTitle", "موضوع تعمیر");
            Add("KalaName", "قطعه");
            Add("SerialNo", "سریال");
            Add("ChattelsName", "دارایی");
            Add("PlaqueNo", "پلاک");
            Add("FailureTypeTitle", "نوع خرابی");
            Add("RepairTypeTitle", "نوع تعمیر");
            Add("CurrentStatusTitle", "وضعیت فعلی");
            Add("AttemptCount", "دفعات تعمیر");
            Add("LastWorkshopName", "آخرین تعمیرگاه");
            Add("EstimatedCost", "برآورد");
            Add("ActualCost", "هزینه واقعی");
            Add("WarrantyUntil", "ضمانت تا");
            Add("LastActivityDate", "آخرین فعالیت");
            Add("RequestDescription", "شرح درخواست", true);

            this.btnExit.Dock = DockStyle.Bottom;
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(89, 32);
            this.btnExit.Text = "خروج";
            this.btnExit.Click += new EventHandler(this.btnExit_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnExit;
            this.ClientSize = new System.Drawing.Size(560, 640);
            this.Controls.Add(this.tbl);
            this.Controls.Add(this.btnExit);
            this.Font = new System.Drawing.Font("Tahoma", 9F);
            this.Name = "FormMaintenanceRepairCase";
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "پرونده جامع تعمیر";
            this.Load += new EventHandler(this.FormMaintenanceRepairCase_Load);
            this.ResumeLayout(false);
        }
    }
}
