/*
 * Runs an edit dialog for a single fiscal period record, in the FormMode the caller picks. The
 * constructor stores the mode and the model, then InitForm fills the controls. In Insert mode it
 * asks the data layer for the next code. In Update, Delete and View modes it reloads the record by
 * GDoreMaliID. On OK, btnOk_Click builds a new model from the controls and then saves it through
 * ABCDoreMaliBLL, or deletes it through ABCDoreMaliDAL. The caller reads CurrentDoreMali once the
 * dialog returns OK.
 */
using Dorsanex.Win;
using DORSANEX.AbcModel;
using DORSANEX.AbcData;
using DORSANEX.AbcBusiness;
using DORSANEX.CommonLibrary;
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace DORSANEX.AbcWin
{
    public class FormABCDoreMali : Dorsanex.Win.FormBase
    {
        FormMode m_FormMode;
        /// <summary>
        /// Holds the caller's model at first. In non-insert modes it is replaced by the copy
        /// reloaded from the database, and after a successful insert or update by the model built
        /// from the controls.
        /// </summary>
        ABCDoreMaliModel m_CurrentDoreMali;

        private GroupBox groupBox1;
        private TextBox txtCode;
        private Label lblBranchCode;
        private TextBox txtName;
        private Label lblBranchName;
        private GroupBox groupBox2;
        private Button btnOk;
        private Button btnCancel;
        private TextBox txtToDate;
        private Label label2;
        private TextBox txtFromDate;
        private Label label1;
        private Label label4;
        private CheckBox chkIsJari;
        private Label label3;
        private CheckBox chkIsActive;

        private System.ComponentModel.IContainer components = null;

        #region Properties
        /// <summary>
        /// After an OK result from Insert, this carries the ID returned by the business layer.
        /// </summary>
        public ABCDoreMaliModel CurrentDoreMali
        {
            get { return m_CurrentDoreMali; }
        }
        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="FormABCDoreMali"/> class.
        /// </summary>
        public FormABCDoreMali(FormMode formMode, ABCDoreMaliModel doremali)
        {
            InitializeComponent();
            m_FormMode = formMode;
            m_CurrentDoreMali = doremali;
            // Must come after InitializeComponent and after both fields are set, because InitForm
            // reads them and writes into the controls.
            InitForm();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Implementation

        /// <summary>
        /// init form based on the form mode
        /// </summary>
        private void InitForm()
        {
            // Delete and View reuse UpdateInitForm to load and show the record, then restrict the
            // controls. Any other mode leaves the controls empty.
            switch (m_FormMode)
            {
                case FormMode.Insert:
                    InsertInitForm();
                    break;

                case FormMode.Update:
                    UpdateInitForm();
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

        private void ViewInitForm()
        {
            // Disabling groupBox1 disables every input inside it at once.
            groupBox1.Enabled = btnOk.Visible = false;
        }

        private  void InsertInitForm()
        {
			// The proposed code stays editable because txtCode is not disabled here.
			txtCode.Text = ABCDoreMaliDAL.GetNextCode(null, null);
			
        }

        private void UpdateInitForm()
        {
            // Needs a non-null model carrying a valid GDoreMaliID; the reloaded object replaces
            // the one passed to the constructor.
            m_CurrentDoreMali = ABCDoreMaliDAL.Select(m_CurrentDoreMali.GDoreMaliID, null, null);
			txtCode.Text = m_CurrentDoreMali.DoreMaliCode;
			txtName.Text = m_CurrentDoreMali.DoreMaliName;
			txtFromDate.Text = m_CurrentDoreMali.FromDate;
			txtToDate.Text = m_CurrentDoreMali.ToDate;
			chkIsActive.Checked = m_CurrentDoreMali.IsActive;
			chkIsJari.Checked = m_CurrentDoreMali.IsJari;
        }

        private void DeleteInitForm()
        {
            // Inputs are disabled one by one instead of through groupBox1, so the OK button stays
            // usable as the delete button.
            btnOk.Text = "حذف";
            txtCode.Enabled = false;
            txtName.Enabled = false;
            txtFromDate.Enabled = false;
            txtToDate.Enabled = false;
            chkIsActive.Enabled = false;
            chkIsJari.Enabled = false;
        }

        /// <summary>
        /// save data in database
        /// </summary>
        /// <param name="item">fiscal period model</param>
        /// <returns>fiscal period id</returns>
        private Guid Save(ABCDoreMaliModel item)
        {
            ABCDoreMaliBLL businessObject = new ABCDoreMaliBLL();
            try
            {
                // Insert takes its ID from the business layer, and Update returns the item's
                // existing ID. Delete does nothing here because btnOk_Click deletes directly.
                switch (m_FormMode)
                {
                    case FormMode.Insert:
                        item.GDoreMaliID = businessObject.Insert(item);
                        break;

                    case FormMode.Update:
                        businessObject.Update(item);
                        break;

                    case FormMode.Delete:
                        break;
                }
            }
            finally
            {
            }
            return item.GDoreMaliID;
        }

        /// <summary>
        /// input data validation
        /// </summary>
        /// <param name="item">fiscal period model</param>
        /// <returns>bool validation</returns>
        private bool IsInputDataValid(ABCDoreMaliModel item)
        {
            // Only code and name are required, and a value of only spaces counts as empty. The
            // item argument is not read; the checks use the text boxes.
            if (txtCode.Text.Trim() == string.Empty)
            {
                FMessageBox.Show("كد را وارد کنید", "خطاي ورود اطلاعات",
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            else if (txtName.Text.Trim() == string.Empty)
            {
                FMessageBox.Show("نام را وارد کنید", "خطاي ورود اطلاعات",
                                 MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // A fresh model is built on each click, so only the fields shown on the form, plus the
            // ID copied below, reach the data layer.
            ABCDoreMaliModel item = new ABCDoreMaliModel();
			item.DoreMaliCode = txtCode.Text;
			item.DoreMaliName = txtName.Text;
			item.FromDate = txtFromDate.Text;
			item.ToDate = txtToDate.Text;
			item.IsActive = chkIsActive.Checked;
			item.IsJari = chkIsJari.Checked;

            // A View-mode F5 press ends here with no matching case, so nothing is saved.
            switch (m_FormMode)
            {
                case FormMode.Insert:
                    if (IsInputDataValid(item))
                    {
                        item.GDoreMaliID = Save(item);
                        m_CurrentDoreMali = item;
                        // Setting DialogResult closes a dialog shown modally. After failed
                        // validation the form stays open for correction.
                        DialogResult = DialogResult.OK;
                    }
                    break;

                case FormMode.Update:
                    item.GDoreMaliID = m_CurrentDoreMali.GDoreMaliID;
                    if (IsInputDataValid(item))
                    {
                        Save(item);
                        m_CurrentDoreMali = item;
                        DialogResult = DialogResult.OK;
                    }
                    break;

                case FormMode.Delete:
                    try
                    {
                        item.GDoreMaliID = m_CurrentDoreMali.GDoreMaliID;
                        // Delete skips validation and the business layer. If the call throws,
                        // DialogResult stays unset and the exception propagates.
                        ABCDoreMaliDAL.Delete(item.GDoreMaliID, null, null);
                        DialogResult = DialogResult.OK;
                    }
                    finally
                    {
                    }
                    break;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void FormBranches_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Both handlers ignore their arguments, so passing null is harmless.
            if (e.KeyCode == Keys.F5)
                btnOk_Click(null, null);
            if (e.KeyCode == Keys.Escape)
                btnCancel_Click(null, null);
        }

        private void txtDate_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Both date boxes share this handler; CFormTools.ChekDate filters each keystroke.
            Commponet.MRM.CFormTools.ChekDate(ref sender, ref e);
            return;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls and wires the date boxes' KeyPress, the buttons' Click and the
        /// form's KeyDown to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormABCDoreMali));
            this.groupBox1 = new GroupBox();
            this.txtToDate = new TextBox();
            this.label2 = new Label();
            this.txtFromDate = new TextBox();
            this.label1 = new Label();
            this.txtCode = new TextBox();
            this.lblBranchCode = new Label();
            this.txtName = new TextBox();
            this.lblBranchName = new Label();
            this.groupBox2 = new GroupBox();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.chkIsActive = new CheckBox();
            this.label3 = new Label();
            this.chkIsJari = new CheckBox();
            this.label4 = new Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.chkIsJari);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.chkIsActive);
            this.groupBox1.Controls.Add(this.txtToDate);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtFromDate);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtCode);
            this.groupBox1.Controls.Add(this.lblBranchCode);
            this.groupBox1.Controls.Add(this.txtName);
            this.groupBox1.Controls.Add(this.lblBranchName);
            this.groupBox1.Location = new Point(10, 10);
            this.groupBox1.Margin = new Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(3, 4, 3, 4);
            this.groupBox1.Size = new Size(508, 235);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // txtToDate
            // 
            this.txtToDate.Location = new Point(295, 133);
            this.txtToDate.Margin = new Padding(3, 4, 3, 4);
            this.txtToDate.Name = "txtToDate";
            this.txtToDate.Size = new Size(107, 23);
            this.txtToDate.TabIndex = 10;
            this.txtToDate.KeyPress += new KeyPressEventHandler(this.txtDate_KeyPress);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(408, 136);
            this.label2.Name = "label2";
            this.label2.Size = new Size(46, 16);
            this.label2.TabIndex = 11;
            this.label2.Text = "تا تاریخ";
            // 
            // txtFromDate
            // 
            this.txtFromDate.Location = new Point(295, 102);
            this.txtFromDate.Margin = new Padding(3, 4, 3, 4);
            this.txtFromDate.Name = "txtFromDate";
            this.txtFromDate.Size = new Size(107, 23);
            this.txtFromDate.TabIndex = 8;
            this.txtFromDate.KeyPress += new KeyPressEventHandler(this.txtDate_KeyPress);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(408, 105);
            this.label1.Name = "label1";
            this.label1.Size = new Size(46, 16);
            this.label1.TabIndex = 9;
            this.label1.Text = "از تاریخ";
            // 
            // txtCode
            // 
            this.txtCode.Location = new Point(319, 40);
            this.txtCode.Margin = new Padding(3, 4, 3, 4);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(83, 23);
            this.txtCode.TabIndex = 0;
            // 
            // lblBranchCode
            // 
            this.lblBranchCode.AutoSize = true;
            this.lblBranchCode.Location = new Point(408, 43);
            this.lblBranchCode.Name = "lblBranchCode";
            this.lblBranchCode.Size = new Size(21, 16);
            this.lblBranchCode.TabIndex = 6;
            this.lblBranchCode.Text = "كد";
            // 
            // txtName
            // 
            this.txtName.Location = new Point(36, 71);
            this.txtName.Margin = new Padding(3, 4, 3, 4);
            this.txtName.Name = "txtName";
            this.txtName.Size = new Size(366, 23);
            this.txtName.TabIndex = 1;
            // 
            // lblBranchName
            // 
            this.lblBranchName.AutoSize = true;
            this.lblBranchName.Location = new Point(408, 74);
            this.lblBranchName.Name = "lblBranchName";
            this.lblBranchName.Size = new Size(24, 16);
            this.lblBranchName.TabIndex = 7;
            this.lblBranchName.Text = "نام";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnCancel);
            this.groupBox2.Controls.Add(this.btnOk);
            this.groupBox2.Location = new Point(12, 252);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(506, 69);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Image = ((Image)(resources.GetObject("btnCancel.Image")));
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new Point(317, 22);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(83, 35);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "انصراف";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Image = ((Image)(resources.GetObject("btnOk.Image")));
            this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnOk.Location = new Point(406, 22);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(83, 35);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "ذخيره";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // chkIsActive
            // 
            this.chkIsActive.AutoSize = true;
            this.chkIsActive.Location = new Point(352, 166);
            this.chkIsActive.Name = "chkIsActive";
            this.chkIsActive.Size = new Size(50, 20);
            this.chkIsActive.TabIndex = 12;
            this.chkIsActive.Text = "فعال";
            this.chkIsActive.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(408, 168);
            this.label3.Name = "label3";
            this.label3.Size = new Size(77, 16);
            this.label3.TabIndex = 13;
            this.label3.Text = "فعال/غیرفعال";
            // 
            // chkIsJari
            // 
            this.chkIsJari.AutoSize = true;
            this.chkIsJari.Location = new Point(346, 195);
            this.chkIsJari.Name = "chkIsJari";
            this.chkIsJari.Size = new Size(56, 20);
            this.chkIsJari.TabIndex = 14;
            this.chkIsJari.Text = "جاری";
            this.chkIsJari.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(408, 197);
            this.label4.Name = "label4";
            this.label4.Size = new Size(89, 16);
            this.label4.TabIndex = 15;
            this.label4.Text = "جاری/غیرجاری";
            // 
            // FormABCDoreMali
            // 
            this.AutoScaleDimensions = new SizeF(7F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(526, 333);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox2);
            this.Name = "FormABCDoreMali";
            this.Opacity = 1D;
            this.Text = "اطلاعات دوره مالی";
            this.KeyDown += new KeyEventHandler(this.FormBranches_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
