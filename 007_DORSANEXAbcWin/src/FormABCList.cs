/*
 * Base class for list windows that show records in a grid and edit them through dialogs. Each
 * derived window supplies SelectList for the records and CreateDialog for the dialog of a given
 * mode. LoadData binds the records through BS to Grd. The toolbar buttons and a double-click on
 * the grid all go through OpenDialog, which reloads the list after an OK. The base constructor
 * only builds the controls, so each derived constructor calls LoadData itself. The grid layout is
 * read from the resources of the runtime type, so each derived window brings its own columns.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcWin
{
    /// <summary>
    /// A list window: its grid shows SelectList, and Add, Edit, Delete and View open CreateDialog in
    /// that FormMode. The grid's columns come from the derived window's resources.
    /// </summary>
    public abstract class FormABCList : Dorsanex.Win.FormBase
    {
        /// <summary>
        /// Grd reads through BS rather than from the list itself, so BS.Current is the selected
        /// grid row that OpenDialog opens.
        /// </summary>
        private Janus.Windows.GridEX.GridEX Grd;
        private BindingSource BS;
        private ToolStrip toolStrip1;
        private ToolStripButton btnAdd;
        private ToolStripButton btnEdit;
        private ToolStripButton btnDelete;
        private ToolStripButton btnView;
        private ToolStripButton btnVakeshi;
        private ToolStripButton bbtnCancel;
        private System.ComponentModel.IContainer components = null;
        protected FormABCList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called again on every reload; the list it returns replaces the BindingSource data
        /// source.
        /// </summary>
        protected abstract IList SelectList();

        /// <summary>
        /// item is null for Insert and otherwise the selected record; the returned form is shown
        /// modally.
        /// </summary>
        protected abstract Form CreateDialog(FormMode formMode, object item);

        /// <summary>
        /// Runs from derived constructors, after a dialog returns OK, and from the refresh button;
        /// Refetch makes the grid re-read the newly bound list.
        /// </summary>
        protected void LoadData()
        {
            BS.DataSource = SelectList();
            Grd.Refetch();
        }

        /// <summary>
        /// Insert opens an empty dialog; the other modes open the selected record and do nothing
        /// when the list is empty. The list is reloaded when the dialog returns OK.
        /// </summary>
        private void OpenDialog(FormMode formMode)
        {
            object item = formMode == FormMode.Insert ? null : BS.Current;
            if (item == null && formMode != FormMode.Insert)
                return;

            Form frm = CreateDialog(formMode, item);
            // Any result other than OK, such as a cancelled dialog, leaves the grid as it is.
            if (frm.ShowDialog() == DialogResult.OK)
                LoadData();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            OpenDialog(FormMode.Insert);
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            OpenDialog(FormMode.Update);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            OpenDialog(FormMode.Delete);
        }

        private void btnView_Click(object sender, EventArgs e)
        {
            OpenDialog(FormMode.View);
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

        /// <summary>
        /// The grid's double-click is wired to the View handler, so a double-click opens the
        /// selected record read-only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout Grd_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(this.GetType());
            this.Grd = new Janus.Windows.GridEX.GridEX();
            this.BS = new System.Windows.Forms.BindingSource(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnView = new System.Windows.Forms.ToolStripButton();
            this.btnVakeshi = new System.Windows.Forms.ToolStripButton();
            this.bbtnCancel = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.Grd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.BS)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Grd
            // 
            this.Grd.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.Grd.DataSource = this.BS;
            Grd_DesignTimeLayout.LayoutString = resources.GetString("Grd_DesignTimeLayout.LayoutString");
            this.Grd.DesignTimeLayout = Grd_DesignTimeLayout;
            this.Grd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Grd.Font = new System.Drawing.Font("Tahoma", 9.75F);
            this.Grd.GroupByBoxVisible = false;
            this.Grd.Name = "Grd";
            this.Grd.RecordNavigator = true;
            this.Grd.TabIndex = 1;
            this.Grd.DoubleClick += new System.EventHandler(this.btnView_Click);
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
            // FormABCList
            // 
            this.ClientSize = new System.Drawing.Size(700, 400);
            this.Controls.Add(this.Grd);
            this.Controls.Add(this.toolStrip1);
            ((System.ComponentModel.ISupportInitialize)(this.Grd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.BS)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
