using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using Inventory.Business;
using Inventory.Entity;

namespace InventoryWin
{
    /// <summary>
    /// (203) انتقال كالا بين انبارها: the warehouse transfers of the current year.
    /// </summary>
    public class FormTransferMain : FormBase
    {
        private DataGridView grd;
        private Button btnRefresh;
        private Label lblStatus;

        public FormTransferMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The status a transfer's FinalStatusCode stands for.
        /// </summary>
        private static string StatusTitle(int FinalStatusCode)
        {
            switch (FinalStatusCode)
            {
                case 1: return "پیش نویس";
                case 2: return "حواله";
                case 3: return "تحویل شده";
                default: return FinalStatusCode.ToString();
            }
        }

        private void RefreshData()
        {
            grd.Rows.Clear();
            try
            {
                List<TransferModel> lst = new TransferBLL().SelectAllByFinancialYear(CGolobalValue.year, CGolobalValue.GuCode);
                foreach (TransferModel tm in lst)
                    grd.Rows.Add(tm.TransferNo, tm.TransferDate, tm.Description, StatusTitle(tm.FinalStatusCode), tm.SanadNo);
                lblStatus.Text = "تعداد: " + lst.Count;
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        private void FormTransferMain_Load(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void InitializeComponent()
        {
            grd = new DataGridView();
            btnRefresh = new Button();
            lblStatus = new Label();
            ((System.ComponentModel.ISupportInitialize)grd).BeginInit();
            SuspendLayout();

            grd.Location = new System.Drawing.Point(10, 10);
            grd.Size = new System.Drawing.Size(620, 330);
            grd.Name = "grd";
            grd.AllowUserToAddRows = false;
            grd.ReadOnly = true;
            grd.Columns.Add("TransferNo", "شماره");
            grd.Columns.Add("TransferDate", "تاریخ");
            grd.Columns.Add("Description", "شرح");
            grd.Columns.Add("FinalStatus", "وضعیت");
            grd.Columns.Add("SanadNo", "شماره سند");

            btnRefresh.Location = new System.Drawing.Point(530, 350);
            btnRefresh.Size = new System.Drawing.Size(100, 28);
            btnRefresh.Text = "بازخوانی";
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Click += new EventHandler(btnRefresh_Click);

            lblStatus.Location = new System.Drawing.Point(10, 352);
            lblStatus.Size = new System.Drawing.Size(510, 40);
            lblStatus.Name = "lblStatus";

            ClientSize = new System.Drawing.Size(640, 395);
            Controls.AddRange(new Control[] { grd, btnRefresh, lblStatus });
            Name = "FormTransferMain";
            Tag = "0074";
            Text = "انتقال كالا بين انبارها";
            Load += new EventHandler(FormTransferMain_Load);
            ((System.ComponentModel.ISupportInitialize)grd).EndInit();
            ResumeLayout(false);
        }
    }
}
