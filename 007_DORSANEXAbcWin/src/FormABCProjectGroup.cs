/*
 * A dialog that creates, edits, deletes or shows one project group record, depending on the
 * FormMode passed to the constructor. The constructor stores the mode and the group, then InitForm
 * fills the controls; Update, Delete and View first reload the record by its ProjectGroupID. On
 * Load the active fiscal period from ABCDoreMaliDAL is shown, and its Guid is kept in
 * txtDoreCode.Tag. The Ok button builds a new model from the text boxes and that Tag, then
 * validates and saves it through ABCProjectGroupBLL, or deletes it through ABCProjectGroupDAL. It
 * sets DialogResult so the caller can read CurrentCBGroup.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using DORSANEX.AbcBusiness;
using DORSANEX.AbcModel;
using DORSANEX.AbcData;

using System.Data.SqlClient;

namespace DORSANEX.AbcWin
{
    public class FormABCProjectGroup : Dorsanex.Win.FormBase
    {
        #region Datamember
        /// <summary>
        /// Fixed at construction; it decides both how InitForm fills the controls and which branch
        /// btnOk_Click takes.
        /// </summary>
        private FormMode m_FormMode;
        /// <summary>
        /// For Update, Delete and View only ProjectGroupID of the passed group is used, since
        /// UpdateInitForm swaps it for a freshly loaded copy; after a successful Insert or Update
        /// it holds the item just saved.
        /// </summary>
        private ABCProjectGroupModel m_CurrentCBGroup;

        System.Windows.Forms.GroupBox groupBox1;
        System.Windows.Forms.TextBox txtCode;
        System.Windows.Forms.Label lblBranchCode;
        System.Windows.Forms.TextBox txtName;
        System.Windows.Forms.Label lblBranchName;
        System.Windows.Forms.GroupBox groupBox2;
        System.Windows.Forms.Button btnOk;
        System.Windows.Forms.Button btnCancel;
        System.Windows.Forms.TextBox txtDoreCode;
        System.Windows.Forms.TextBox txtDoreName;
        System.Windows.Forms.Label label1;

        private IContainer components = null;

        public ABCProjectGroupModel CurrentCBGroup
        {
            get { return m_CurrentCBGroup; }
        }
        #endregion

        #region Constructor
        public FormABCProjectGroup(FormMode formMode,  ABCProjectGroupModel CBGroup)
        {
            // Must come first, because InitForm writes to the text boxes and buttons created here.
            InitializeComponent();
            m_FormMode = formMode;
            m_CurrentCBGroup = CBGroup;

            // Runs before the Load event, so the fiscal period fields and txtDoreCode.Tag are
            // still empty at this point.
            InitForm();
        }
        #endregion

        #region Methods
        /// <summary>
        /// تعیین مشخصات اولیه فرم بر اساس نوع فرم
        /// </summary>
        private void InitForm()
        {
            // Delete and View reuse UpdateInitForm to load the stored record, then lock the
            // controls; a mode not listed leaves the form unfilled.
            switch (m_FormMode)
            {
                case FormMode.Insert :
                    this.InsertInitForm();
                    break;

                case FormMode.Update:
                    this.UpdateInitForm();
                    break;

                case FormMode.Delete:
                    UpdateInitForm();
                    DeleteInitForm();
                    break;

                case FormMode.View:
                    UpdateInitForm();
                    ViewInitForm();
                    break;
            }
        }

        /// <summary>
        /// تعیین مشخصات اولیه فرم در حالت مشاهده اطلاعات
        /// </summary>
        private void ViewInitForm()
        {
            // Chained assignment: the input group box is disabled and the Ok button hidden, so
            // only Cancel or Escape remain.
            groupBox1.Enabled = btnOk.Visible = false;
        }

        /// <summary>
        /// تعیین مشخصات اولیه فرم در حالت درج
        /// </summary>
        private void InsertInitForm()
        {
            // Pre-fills the next code from the data layer; the user may still change it before
            // saving.
            txtCode.Text = ABCProjectGroupDAL.SelectNewCode();
        }

        /// <summary>
        /// تعیین مشخصات اولیه فرم در حالت ویرایش
        /// </summary>
        private void UpdateInitForm()
        {
            // Reloads by ID, replacing the object the caller passed in.
            m_CurrentCBGroup = ABCProjectGroupDAL.Select(m_CurrentCBGroup.ProjectGroupID);
            txtCode.Text = m_CurrentCBGroup.ProjectGroupCode;
            txtName.Text = m_CurrentCBGroup.ProjectGroupName;
        }

        /// <summary>
        /// تعیین مشخصات اولیه فرم در حالت حذف
        /// </summary>
        private void DeleteInitForm()
        {
            // Only the caption changes; btnOk_Click dispatches on m_FormMode, not on this text.
            btnOk.Text = "حذف";
            txtCode.Enabled = false;
            txtName.Enabled = false;
        }

        /// <summary>
        /// درج و ویرایش اطلاعات
        /// </summary>
        private Guid Save(ABCProjectGroupModel item)
        {
            ABCProjectGroupBLL _ABCProjectGroupBLL = new ABCProjectGroupBLL();

            try
            {
                // Insert writes the ID returned by the BLL into item; Update relies on the ID
                // btnOk_Click copied in beforehand.
                switch (m_FormMode)
                {
                    case FormMode.Insert:
                        item.ProjectGroupID = _ABCProjectGroupBLL.Insert(item);
                        break;

                    case FormMode.Update:
                        _ABCProjectGroupBLL.Update(item);
                        break;

                    case FormMode.Delete:
                        break;

                }
            }
            catch
            {
                throw;
            }
            finally { }
            // For Insert this is the new ID; for Update it is the unchanged one.
            return item.ProjectGroupID;
        }

        /// <summary>
        /// بررسی اعتبار اطلاعات
        /// </summary>
        private bool IsInputDataValid()
        {

            // Trimming rejects whitespace-only input; the code is checked before the name, and
            // only the first empty field is reported.
            if (txtCode.Text.Trim() == string.Empty)
            {
                FMessageBox.Show("كد را وارد کنید", "خطاي ورود اطلاعات", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (txtName.Text.Trim() == string.Empty)
            {
                FMessageBox.Show("نام را وارد کنید", "خطاي ورود اطلاعات", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }
        #endregion

        #region Events generated by the INFORM COMPONENT
        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // A new model is built instead of editing m_CurrentCBGroup, so each mode copies the ID
            // it needs.
            ABCProjectGroupModel item = new ABCProjectGroupModel();
            // Depends on FormABCProjectGroup_Load having stored the period Guid in the Tag; it is
            // turned into a string and parsed back.
            item.GDoreMaliID = new Guid(txtDoreCode.Tag.ToString());
            item.ProjectGroupCode = txtCode.Text;
            item.ProjectGroupName = txtName.Text;

            switch (m_FormMode)
            {
                case FormMode.Insert:

                    if (IsInputDataValid() == true)
                    {
                        item.ProjectGroupID = Save(item);
                        m_CurrentCBGroup = item;
                        // Setting DialogResult on a modal form closes it; when validation fails
                        // the form stays open for correction.
                        this.DialogResult = DialogResult.OK;
                    }

                    break;

                case FormMode.Update:

                    // The ID comes from the record reloaded in UpdateInitForm, so the update
                    // targets that row.
                    item.ProjectGroupID = m_CurrentCBGroup.ProjectGroupID;

                    if (IsInputDataValid() == true)
                    {
                        Save(item);
                        m_CurrentCBGroup = item;
                        this.DialogResult = DialogResult.OK;
                    }
                    break;



                // No validation here, since the fields are disabled; the row is deleted directly
                // by ID and any exception reaches the caller.
                case FormMode.Delete:
                    try
                    {
                        item.ProjectGroupID = m_CurrentCBGroup.ProjectGroupID;

                        ABCProjectGroupDAL.Delete(item.ProjectGroupID);
                        this.DialogResult = DialogResult.OK;
                    }
                    catch
                    {
                        throw;
                    }
                    finally { }

                    break;


            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion

        #region Events Generated By The Form
        /// <summary>
        /// F5 acts as Ok and Escape as Cancel; null sender and args are passed because neither
        /// handler reads them.
        /// </summary>
        private void FormBranches_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
                this.btnOk_Click(null, null);

            if (e.KeyCode == Keys.Escape)
                this.btnCancel_Click(null, null);

        }

        private void txtDate_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            Commponet.MRM.CFormTools.ChekDate(ref sender, ref e);
        }
        #endregion

        private void FormABCProjectGroup_Load(object sender, EventArgs e)
        {
            // The period's Guid goes into the Tag for btnOk_Click, while its code and name are
            // only displayed.
            ABCDoreMaliModel doremali = ABCDoreMaliDAL.SelectJariActive();

            txtDoreCode.Tag = doremali.GDoreMaliID;
            txtDoreCode.Text = doremali.DoreMaliCode;
            txtDoreName.Text = doremali.DoreMaliName;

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
        /// Designer layout: txtCode allows 50 characters and txtName 200, and the Click, Load and
        /// KeyDown handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormABCProjectGroup));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDoreCode = new System.Windows.Forms.TextBox();
            this.txtDoreName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.lblBranchCode = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblBranchName = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDoreCode);
            this.groupBox1.Controls.Add(this.txtDoreName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtCode);
            this.groupBox1.Controls.Add(this.lblBranchCode);
            this.groupBox1.Controls.Add(this.txtName);
            this.groupBox1.Controls.Add(this.lblBranchName);
            this.groupBox1.Location = new Point(10, 10);
            this.groupBox1.Margin = new Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(3, 4, 3, 4);
            this.groupBox1.Size = new Size(508, 154);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // txtDoreCode
            // 
            this.txtDoreCode.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtDoreCode.Location = new Point(319, 33);
            this.txtDoreCode.Name = "txtDoreCode";
            this.txtDoreCode.Size = new Size(83, 23);
            this.txtDoreCode.TabIndex = 0;
            this.txtDoreCode.TabStop = false;
            // 
            // txtDoreName
            // 
            this.txtDoreName.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.txtDoreName.Location = new Point(36, 33);
            this.txtDoreName.Name = "txtDoreName";
            this.txtDoreName.Size = new Size(281, 23);
            this.txtDoreName.TabIndex = 1;
            this.txtDoreName.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(408, 36);
            this.label1.Name = "label1";
            this.label1.Size = new Size(67, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "دوره مالی:";
            // 
            // txtCode
            // 
            this.txtCode.Location = new Point(263, 70);
            this.txtCode.Margin = new Padding(3, 4, 3, 4);
            this.txtCode.MaxLength = 50;
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(139, 23);
            this.txtCode.TabIndex = 2;
            // 
            // lblBranchCode
            // 
            this.lblBranchCode.AutoSize = true;
            this.lblBranchCode.Location = new Point(408, 73);
            this.lblBranchCode.Name = "lblBranchCode";
            this.lblBranchCode.Size = new Size(21, 16);
            this.lblBranchCode.TabIndex = 5;
            this.lblBranchCode.Text = "كد";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(36, 107);
            this.txtName.Margin = new Padding(3, 4, 3, 4);
            this.txtName.MaxLength = 200;
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(366, 23);
            this.txtName.TabIndex = 3;
            // 
            // lblBranchName
            // 
            this.lblBranchName.AutoSize = true;
            this.lblBranchName.Location = new Point(408, 110);
            this.lblBranchName.Name = "lblBranchName";
            this.lblBranchName.Size = new Size(24, 16);
            this.lblBranchName.TabIndex = 6;
            this.lblBranchName.Text = "نام";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox2.Controls.Add(this.btnCancel);
            this.groupBox2.Controls.Add(this.btnOk);
            this.groupBox2.Location = new Point(12, 171);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(506, 70);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Image = (Image)resources.GetObject("btnCancel.Image");
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new Point(317, 22);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(83, 35);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "انصراف";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Image = (Image)resources.GetObject("btnOk.Image");
            this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnOk.Location = new Point(406, 22);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(83, 35);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "ذخيره";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // FormABCProjectGroup
            // 
            this.AutoScaleDimensions = new SizeF(7F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(526, 253);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "FormABCProjectGroup";
            this.Text = "اطلاعات گروه پروژه";
            this.Load += new System.EventHandler(this.FormABCProjectGroup_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormBranches_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
