using System;
using System.Windows.Forms;
using DORSANEX.AbcData;
using DORSANEX.AbcModel;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcWin
{
    /// <summary>
    /// Lists the project groups of the current fiscal period and opens FormABCProjectGroup to add,
    /// edit, delete or view one.
    /// </summary>
    public class FormABCProjectGroupList : Dorsanex.Win.FormBase
    {
        private Janus.Windows.GridEX.GridEX GrdProjectGroup;
        private BindingSource ProjectGroupBS;
        private ToolStrip toolStrip1;
        private ToolStripButton btnAdd;
        private ToolStripButton btnEdit;
        private ToolStripButton btnDelete;
        private ToolStripButton btnView;
        private ToolStripButton btnVakeshi;
        private ToolStripButton bbtnCancel;
        private System.ComponentModel.IContainer components = null;
        public FormABCProjectGroupList()
        {
            InitializeComponent();

            LoadData();
        }

        private void LoadData()
        {
            ProjectGroupBS.DataSource = ABCProjectGroupDAL.SelectByGDoreMaliID(ABCDoreMaliDAL.SelectJariActive().GDoreMaliID);
            GrdProjectGroup.Refetch();
        }

        /// <summary>
        /// Insert opens an empty dialog; the other modes open the selected group and do nothing
        /// when the list is empty. The list is reloaded when the dialog returns OK.
        /// </summary>
        private void OpenProjectGroup(FormMode formMode)
        {
            ABCProjectGroupModel model = formMode == FormMode.Insert ? new ABCProjectGroupModel() : (ABCProjectGroupModel)ProjectGroupBS.Current;
            if (model == null)
                return;

            FormABCProjectGroup frm = new FormABCProjectGroup(formMode, model);
            if (frm.ShowDialog() == DialogResult.OK)
                LoadData();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            OpenProjectGroup(FormMode.Insert);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            OpenProjectGroup(FormMode.Update);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            OpenProjectGroup(FormMode.Delete);
        }

        private void btnView_Click(object sender, EventArgs e)
        {
            OpenProjectGroup(FormMode.View);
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
            Janus.Windows.GridEX.GridEXLayout GrdProjectGroup_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormABCProjectGroupList));
            this.GrdProjectGroup = new Janus.Windows.GridEX.GridEX();
            this.ProjectGroupBS = new System.Windows.Forms.BindingSource(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnView = new System.Windows.Forms.ToolStripButton();
            this.btnVakeshi = new System.Windows.Forms.ToolStripButton();
            this.bbtnCancel = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.GrdProjectGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProjectGroupBS)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // GrdProjectGroup
            // 
            this.GrdProjectGroup.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.GrdProjectGroup.DataSource = this.ProjectGroupBS;
            GrdProjectGroup_DesignTimeLayout.LayoutString = resources.GetString("GrdProjectGroup_DesignTimeLayout.LayoutString");
            this.GrdProjectGroup.DesignTimeLayout = GrdProjectGroup_DesignTimeLayout;
            this.GrdProjectGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GrdProjectGroup.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.GrdProjectGroup.GroupByBoxVisible = false;
            this.GrdProjectGroup.Name = "GrdProjectGroup";
            this.GrdProjectGroup.RecordNavigator = true;
            this.GrdProjectGroup.TabIndex = 1;
            this.GrdProjectGroup.DoubleClick += new System.EventHandler(this.btnView_Click);
            // 
            // ProjectGroupBS
            // 
            this.ProjectGroupBS.DataSource = typeof(DORSANEX.AbcModel.ABCProjectGroupModel);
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
            // FormABCProjectGroupList
            // 
            this.ClientSize = new System.Drawing.Size(700, 400);
            this.Controls.Add(this.GrdProjectGroup);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FormABCProjectGroupList";
            this.Text = "گروه های پروژه";
            ((System.ComponentModel.ISupportInitialize)(this.GrdProjectGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ProjectGroupBS)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
