/*
 * Lists the warehouse transfers of CGolobalValue.year from TransferBLL in a grid and keeps them in
 * lst, with grid row i matching lst[i]. Save and delete both reload the chosen row's full transfer
 * through TransferBLL.Select before calling Update or Delete. They then refresh, which rebuilds
 * lst and the rows together. Errors from any of these calls are shown in lblStatus, not in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using Inventory.Business;
using Inventory.Entity;

namespace InventoryWin
{
    /// <summary>
    /// (203) انتقال كالا بين انبارها: the warehouse transfers of the current year; a transfer's date
    /// and description are edited in the grid and saved, or the transfer is deleted.
    /// </summary>
    public class FormTransferMain : FormBase
    {
        private DataGridView grd;
        private Button btnRefresh;
        private Button btnSave;
        private Button btnDelete;
        /// <summary>
        /// Rows are added in lst's order, and the handlers index lst with grd.CurrentRow.Index.
        /// AllowUserToAddRows is off, so the grid has no extra new-row line.
        /// </summary>
        private List<TransferModel> lst = new List<TransferModel>();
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
            // Codes 1 to 3 get titles; any other code shows as its number, so 7 shows as "7".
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
            // The grid is cleared before the try, so a failed load leaves it empty with the error
            // message in lblStatus.
            grd.Rows.Clear();
            try
            {
                lst = new TransferBLL().SelectAllByFinancialYear(CGolobalValue.year, CGolobalValue.GuCode);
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

        /// <summary>
        /// The selected transfer reloaded with its items, as TransferBLL's Update and Delete need it.
        /// </summary>
        private TransferModel SelectedTransfer()
        {
            if (grd.CurrentRow == null) return null;
            // Select receives the row's entry from lst. Its result is the object that is edited
            // and passed to Update or Delete, so lst itself is not changed.
            return new TransferBLL().Select(lst[grd.CurrentRow.Index]);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                TransferModel tm = SelectedTransfer();
                if (tm == null) return;
                // Only the two editable cells are copied back, and the date text is taken exactly
                // as typed.
                tm.TransferDate = Convert.ToString(grd.CurrentRow.Cells["TransferDate"].Value);
                tm.Description = Convert.ToString(grd.CurrentRow.Cells["Description"].Value);
                tm.GLastUpDatedBy = CGolobalValue.GuCode;
                // The update time is stored as a Shamsi date built by AHelper.ToShamsi.
                tm.LastUpdatedDate = AHelper.ToShamsi(DateTime.Now);
                new TransferBLL().Update(tm);
                // Reloading rebuilds lst, so the next save or delete works on fresh data.
                RefreshData();
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // Nothing is deleted unless a row is selected and the user answers Yes.
                if (grd.CurrentRow == null || FMessageBox.Show("حواله انتخاب شده حذف شود؟", "حذف", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                new TransferBLL().Delete(SelectedTransfer(), 135, CGolobalValue.GuCode);
                RefreshData();
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// TransferNo, FinalStatus and SanadNo are read-only, leaving only date and description
        /// editable. btnSave_Click looks up cells by these column names, so renaming a column
        /// breaks saving.
        /// </summary>
        private void InitializeComponent()
        {
            grd = new DataGridView();
            btnRefresh = new Button();
            btnSave = new Button();
            btnDelete = new Button();
            lblStatus = new Label();
            ((System.ComponentModel.ISupportInitialize)grd).BeginInit();
            SuspendLayout();

            grd.Location = new System.Drawing.Point(10, 10);
            grd.Size = new System.Drawing.Size(620, 330);
            grd.Name = "grd";
            grd.AllowUserToAddRows = false;
            grd.Columns.Add("TransferNo", "شماره");
            grd.Columns.Add("TransferDate", "تاریخ");
            grd.Columns.Add("Description", "شرح");
            grd.Columns.Add("FinalStatus", "وضعیت");
            grd.Columns.Add("SanadNo", "شماره سند");
            grd.Columns["TransferNo"].ReadOnly = true;
            grd.Columns["FinalStatus"].ReadOnly = true;
            grd.Columns["SanadNo"].ReadOnly = true;

            btnRefresh.Location = new System.Drawing.Point(530, 350);
            btnRefresh.Size = new System.Drawing.Size(100, 28);
            btnRefresh.Text = "بازخوانی";
            btnRefresh.Name = "btnRefresh";
            btnRefresh.Click += new EventHandler(btnRefresh_Click);

            btnSave.Location = new System.Drawing.Point(420, 350);
            btnSave.Size = new System.Drawing.Size(100, 28);
            btnSave.Text = "ذخیره";
            btnSave.Name = "btnSave";
            btnSave.Click += new EventHandler(btnSave_Click);

            btnDelete.Location = new System.Drawing.Point(310, 350);
            btnDelete.Size = new System.Drawing.Size(100, 28);
            btnDelete.Text = "حذف";
            btnDelete.Name = "btnDelete";
            btnDelete.Click += new EventHandler(btnDelete_Click);

            lblStatus.Location = new System.Drawing.Point(10, 352);
            lblStatus.Size = new System.Drawing.Size(290, 40);
            lblStatus.Name = "lblStatus";

            ClientSize = new System.Drawing.Size(640, 395);
            Controls.AddRange(new Control[] { grd, btnRefresh, btnSave, btnDelete, lblStatus });
            Name = "FormTransferMain";
            Tag = "0074";
            Text = "(203) انتقال كالا بين انبارها";
            Load += new EventHandler(FormTransferMain_Load);
            ((System.ComponentModel.ISupportInitialize)grd).EndInit();
            ResumeLayout(false);
        }
    }
}
