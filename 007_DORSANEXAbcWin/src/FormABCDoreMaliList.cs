using System;
using System.Windows.Forms;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcWin
{
    /// <summary>
    /// Lists the fiscal periods and opens FormABCDoreMali to add, edit, delete or view one.
    /// </summary>
    public class FormABCDoreMaliList : Dorsanex.Win.FormBase
    {
        private Janus.Windows.GridEX.GridEX GrdDoreMali;
        private BindingSource DoreMaliBS;
        private ToolStrip toolStrip1;
        private ToolStripButton btnAdd;
        private ToolStripButton btnEdit;
        private ToolStripButton btnDelete;
        private ToolStripButton btnView;
        private ToolStripButton btnVakeshi;
        private ToolStripButton bbtnCancel;
        private System.ComponentModel.IContainer components = null;
        public FormABCDoreMaliList()
        {
            InitializeComponent();

            LoadData();
        }

        private void LoadData()
        {
            DoreMaliBS.DataSource = ABCDoreMaliDAL.SelectAll();
            GrdDoreMali.Refetch();
        }

        /// <summary>
        /// Insert opens an empty dialog; the other modes open the selected period and do nothing
        /// when the list is empty. The list is reloaded when the dialog returns OK.
        /// </summary>
        private void OpenDoreMali(FormMode formMode)
        {
            ABCDoreMaliModel model = formMode == FormMode.Insert ? new ABCDoreMaliModel() : (ABCDoreMaliModel)DoreMaliBS.Current;
            if (model == null)
                return;

            FormABCDoreMali frm = new FormABCDoreMali(formMode, model);
            if (frm.ShowDialog() == DialogResult.OK)
                LoadData();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            OpenDoreMali(FormMode.Insert);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            OpenDoreMali(FormMode.Update);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            OpenDoreMali(FormMode.Delete);
        }

        private void btnView_Click(object sender, EventArgs e)
        {
            OpenDoreMali(FormMode.View);
        }

        private void btnVakeshi_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        private void bbtnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout GrdDoreMali_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormABCDoreMaliList));
            this.GrdDoreMali = new Janus.Windows.GridEX.GridEX();
            this.DoreMaliBS = new System.Windows.Forms.BindingSource(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnView = new System.Windows.Forms.ToolStripButton();
            this.btnVakeshi = new System.Windows.Forms.ToolStripButton();
            this.bbtnCancel = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.GrdDoreMali)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DoreMaliBS)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GrdDoreMali
            // 
            this.GrdDoreMali.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.GrdDoreMali.DataSource = this.DoreMaliBS;
            GrdDoreMali_DesignTimeLayout.LayoutString = resources.GetString("GrdDoreMali_DesignTimeLayout.LayoutString");
            this.GrdDoreMali.DesignTimeLayout = GrdDoreMali_DesignTimeLayout;
            this.GrdDoreMali.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdDoreMali.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.GrdDoreMali.GroupByBoxVisible = false;
            this.GrdDoreMali.Name = "GrdDoreMali";
            this.GrdDoreMali.RecordNavigator = true;
            this.GrdDoreMali.TabIndex = 1;
            this.GrdDoreMali.DoubleClick += new System.EventHandler(this.btnView_Click);
            // 
            // DoreMaliBS
            // 
            this.DoreMaliBS.DataSource = typeof(DORSANEX.AbcModel.ABCDoreMaliModel);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnEdit,
            this.btnDelete,
            this.btnView,
            this.btnVakeshi,
            this.bbtnCancel});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // btnAdd
            // 
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Text = "جدید";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Text = "ویرایش";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Text = "حذف";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnView
            // 
            this.btnView.Name = "btnView";
            this.btnView.Text = "مشاهده";
            this.btnView.Click += new System.EventHandler(this.btnView_Click);
            // 
            // btnVakeshi
            // 
            this.btnVakeshi.Name = "btnVakeshi";
            this.btnVakeshi.Text = "به روز رسانی";
            this.btnVakeshi.Click += new System.EventHandler(this.btnVakeshi_Click);
            // 
            // bbtnCancel
            // 
            this.bbtnCancel.Name = "bbtnCancel";
            this.bbtnCancel.Text = "خروج";
            this.bbtnCancel.Click += new System.EventHandler(this.bbtnCancel_Click);
            // 
            // FormABCDoreMaliList
            // 
            this.ClientSize = new System.Drawing.Size(700, 400);
            this.Controls.Add(this.GrdDoreMali);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FormABCDoreMaliList";
            this.Text = "دوره های مالی";
            ((System.ComponentModel.ISupportInitialize)(this.GrdDoreMali)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DoreMaliBS)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
