/*
 * Shows a menu of maintenance screens, arranged in two groups of buttons, and opens each screen
 * only for users who are allowed to use it. The constructor loads every menu-access row for the
 * current user's groups into a DataSet and keeps a DataView over it. hasAccess looks up a button's
 * Tag code in that view and then asks CGolobalValue.LockHasAccess. On Load, VisibleMenu uses
 * hasAccess to disable or hide buttons the user may not use. Each click handler checks access
 * again before opening its child form through ShowForm, which reuses an MDI child that is already
 * open.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using QuaraVo.Properties;

namespace QuaraVo
{
    /// <summary>
    /// ShowForm reads MdiParent, so whoever creates this form must set MdiParent before any button
    /// is clicked.
    /// </summary>
    public class FormAssets : frmBase
    {
        /// <summary>
        /// Starts as eight zeros; hasAccess overwrites it with the aType of the row it last
        /// matched, and a lookup that finds nothing leaves it unchanged.
        /// </summary>
        private string BtnUserAccess = "00000000";
        private IContainer components = null;
        /// <summary>
        /// Filled once in the constructor; the first table gets the default name "Table", which the
        /// BindingContext lookup below relies on.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// A DataView over ds's "Table"; hasAccess re-sorts it by mCode on every call so that Find
        /// can search by code.
        /// </summary>
        private DataView dv;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private ToolStrip toolStrip1;
        private ToolStripButton btn201;
        private ToolStripButton btn202;
        private ToolStripButton btn203;
        private ToolStripButton btn204;
        private ToolStripButton btn205;
        private ToolStripButton btn206;
        private ToolStripButton btn207;
        private ToolStripButton btn208;
        private ToolStripButton btn209;
        private ToolStripButton btn210;

        private ToolStripSeparator toolStripSeparator3;
        private ToolStrip toolStrip12;
        private ToolStripButton toolStripButton1;
        private ToolStripButton toolStripButton2;
        private ToolStrip toolStrip3;
        private ToolStripButton btn101;
        private ToolStripButton btn102;
        private ToolStripButton btn103;
        private ToolStripButton btn104;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btn105;
        private ToolStripButton btn106;

        public FormAssets(string mode)
        {
            // Any mode other than "real" or "demo" returns before InitializeComponent and the
            // query, leaving the controls uncreated and ds and dv null.
            if (mode != "real" && mode != "demo") return;
            InitializeComponent();
            // Returns one row per menu code per group the user belongs to, so a code granted
            // through two groups appears twice.
            const string qury =
                @"SELECT TUA_GroupMenuAccess.mCode, TUA_GroupMenuAccess.aType, TUA_GroupMenuAccess.gCode 
FROM TUA_Menu INNER JOIN TUA_GroupMenuAccess ON TUA_Menu.mCode = TUA_GroupMenuAccess.mCode INNER JOIN 
	TUA_GroupUser ON TUA_GroupMenuAccess.gCode = TUA_GroupUser.gCode 
WHERE TUA_GroupUser.uID = @uID";
            // The adapter opens the connection for Fill and closes it again because it starts
            // closed; the connection is not kept after the constructor.
            var cn = new SqlConnection(CGolobalValue.sqlconectionString);
            var da = new SqlDataAdapter(qury, cn);
            // The user code is passed as a parameter rather than joined into the SQL text.
            da.SelectCommand.Parameters.AddWithValue("@uID", CGolobalValue.User_Code);
            ds = new DataSet();
            da.Fill(ds);
            // The CurrencyManager for a DataSet table exposes a DataView as its List; the cast
            // relies on that.
            dv = (DataView)((CurrencyManager)BindingContext[ds, "Table"]).List;
        }

        /// <summary>
        /// Returns false when p is not an mCode in the user's rows. Otherwise it stores that row's
        /// aType and returns whatever LockHasAccess(p) says. For example, with p "0925" (btn101's
        /// Tag), a matching row still yields false if LockHasAccess("0925") is false.
        /// </summary>
        private bool hasAccess(string p)
        {
            // Find only searches the Sort key; with duplicate codes it returns the index of one
            // matching row.
            dv.Sort = "mCode";
            int i = dv.Find(p);
            if (i != -1)
            {
                BtnUserAccess = dv[i]["atype"].ToString();
                return CGolobalValue.LockHasAccess(p);
            }
            return false;
        }

        /// <summary>
        /// If an open MDI child already has the same Name, that child is activated and restored to
        /// Normal, and the new childForm instance is dropped without being shown. Otherwise
        /// childForm joins the same MDI parent and is shown.
        /// </summary>
        private void ShowForm(Form childForm)
        {
            // Repaints this form and the parent before the child is activated or shown.
            Refresh();
            MdiParent.Refresh();
            foreach (Form frm in MdiParent.MdiChildren)
                if (frm.Name == childForm.Name)
                {
                    frm.Activate();
                    frm.WindowState = FormWindowState.Normal;
                    return;
                }
            childForm.MdiParent = MdiParent;
            childForm.WindowState = FormWindowState.Normal;
            childForm.Show();
        }
        #region BasicInfo
        
            /// <summary>
            /// Every handler in both regions follows the same pattern: the sender's Tag, set in
            /// InitializeComponent (for example "0925" here), is the menu code. Access is checked
            /// at click time, so a button that VisibleMenu left enabled (for example when
            /// UserMenuStatus is 0) still cannot open its form without permission.
            /// </summary>
            private void btn101_Click(object sender, EventArgs e)
            {
                // The child form is constructed only after the check passes, so a denied click
                // creates no form.
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceKalaSettingMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            
            private void btn102_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceFailureTypeMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn103_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceRepairTypeMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn104_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceWorkshopMain();
                    ShowForm(child);
                    }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn105_Click(object sender, EventArgs e)
            { 
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceAssetMachineLinkMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn106_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceSetting();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

        #endregion
        
        #region Transactions
        
            /// <summary>
            /// Same pattern as the BasicInfo handlers, using Tags "0931" through "0940" for btn201
            /// to btn210.
            /// </summary>
            private void btn201_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceRepairOrderMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            
            private void btn202_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenancePartRemovalMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn203_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceTechnicalInspectionMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn204_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceWorkshopDispatchMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn205_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceWorkshopReceiveMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn206_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceFinalInspectionMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn207_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenancePartInstallationMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn208_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceRepairUsedPartsMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn209_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceScrapMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

            private void btn210_Click(object sender, EventArgs e)
            {
                if (hasAccess(((ToolStripButton)sender).Tag.ToString()))
                {
                    var child = new DORSANEX.AssetsWin.FormMaintenanceRepairCaseMain();
                    ShowForm(child);
                }
                else
                    DORSANEX.CommonLibrary.FMessageBox.Show("دسترسي به اين قسمت براي شما محدود شده است", "اخطار",
                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        
        #endregion

        /// <summary>
        /// Wired to Load in InitializeComponent, so the menu is filtered once, after the
        /// constructor has filled dv.
        /// </summary>
        private void FormIndustry_Load(object sender, EventArgs e)
        {
            VisibleMenu();
        }

        /// <summary>
        /// UserMenuStatus 0 leaves every button as it is, 1 disables buttons the user cannot use,
        /// and any other non-zero value hides them. Only ToolStrips inside GroupBoxes that are
        /// direct children of the form are walked, so toolStrip12 at the top is not touched.
        /// </summary>
        private void VisibleMenu()
        {
            if (CGolobalValue.UserMenuStatus == 0) return;
            foreach (GroupBox gB in Controls.OfType<GroupBox>())
                foreach (ToolStrip tS in gB.Controls.OfType<ToolStrip>())
                    foreach (ToolStripItem Item in tS.Items)
                    {
                        // Separators and other items without a Tag code are skipped rather than
                        // looked up.
                        if (Item.Tag == null || Item.Tag.ToString() == "") continue;
                        // Calling hasAccess here also updates BtnUserAccess as a side effect.
                        if (hasAccess(Item.Tag.ToString())) continue;
                        if (CGolobalValue.UserMenuStatus == 1)
                            Item.Enabled = false;
                        else
                            Item.Visible = false;
                    }
        }

        /// <summary>
        /// The components container is disposed only on an explicit Dispose, not when called from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a header strip of two untagged buttons with no click handlers, plus two
        /// GroupBoxes, each holding a vertical ToolStrip of tagged buttons. The tags are the menu
        /// codes that hasAccess looks up, and each button's Text number matches its handler name.
        /// Layout is suspended while controls are configured and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            toolStrip12 = new System.Windows.Forms.ToolStrip();
            toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            groupBox1 = new System.Windows.Forms.GroupBox();
            toolStrip3 = new System.Windows.Forms.ToolStrip();
            btn101 = new System.Windows.Forms.ToolStripButton();
            btn102 = new System.Windows.Forms.ToolStripButton();
            btn103 = new System.Windows.Forms.ToolStripButton();
            btn104 = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btn105 = new System.Windows.Forms.ToolStripButton();
            btn106 = new System.Windows.Forms.ToolStripButton();
            groupBox2 = new System.Windows.Forms.GroupBox();
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            btn201 = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            btn202 = new System.Windows.Forms.ToolStripButton();
            btn203 = new System.Windows.Forms.ToolStripButton();
            btn204 = new System.Windows.Forms.ToolStripButton();
            btn205 = new System.Windows.Forms.ToolStripButton();
            btn206 = new System.Windows.Forms.ToolStripButton();
            btn207 = new System.Windows.Forms.ToolStripButton();
            btn208 = new System.Windows.Forms.ToolStripButton();
            btn209 = new System.Windows.Forms.ToolStripButton();
            btn210 = new System.Windows.Forms.ToolStripButton();
            toolStrip12.SuspendLayout();
            groupBox1.SuspendLayout();
            toolStrip3.SuspendLayout();
            groupBox2.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip12
            // 
            toolStrip12.AutoSize = false;
            toolStrip12.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripButton1, toolStripButton2 });
            toolStrip12.Location = new System.Drawing.Point(0, 0);
            toolStrip12.Name = "toolStrip12";
            toolStrip12.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            toolStrip12.Size = new System.Drawing.Size(1038, 90);
            toolStrip12.TabIndex = 4;
            // 
            // toolStripButton1
            // 
            toolStripButton1.AutoSize = false;
            toolStripButton1.Font = new System.Drawing.Font("Tahoma", 9.75F);
            toolStripButton1.Image = (System.Drawing.Image)Resources.address_f2;
            toolStripButton1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            toolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripButton1.Name = "toolStripButton1";
            toolStripButton1.Size = new System.Drawing.Size(245, 70);
            toolStripButton1.Text = "اطلاعات پايه";
            toolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // toolStripButton2
            // 
            toolStripButton2.AutoSize = false;
            toolStripButton2.Font = new System.Drawing.Font("Tahoma", 9.75F);
            toolStripButton2.Image = (System.Drawing.Image)Resources.Cash;
            toolStripButton2.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            toolStripButton2.Name = "toolStripButton2";
            toolStripButton2.Size = new System.Drawing.Size(260, 70);
            toolStripButton2.Text = "عمليات اموال";
            toolStripButton2.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Controls.Add(toolStrip3);
            groupBox1.Location = new System.Drawing.Point(786, 102);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(240, 402);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            groupBox1.Text = "اطلاعات پايه";
            // 
            // toolStrip3
            // 
            toolStrip3.Dock = System.Windows.Forms.DockStyle.Fill;
            toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btn101, btn102, btn103, btn104, toolStripSeparator1, btn105, btn106 });
            toolStrip3.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip3.Location = new System.Drawing.Point(3, 19);
            toolStrip3.Name = "toolStrip3";
            toolStrip3.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            toolStrip3.Size = new System.Drawing.Size(234, 380);
            toolStrip3.TabIndex = 4;
            // 
            // btn101
            // 
            btn101.AutoSize = false;
            btn101.Font = new System.Drawing.Font("Tahoma", 9F);
            btn101.Image = (System.Drawing.Image)Resources.generic;
            btn101.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn101.Name = "btn101";
            btn101.Size = new System.Drawing.Size(220, 35);
            btn101.Tag = "0925";
            btn101.Text = "(101) تعیین قطعات تعمیر پذیر";
            btn101.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn101.Click += new System.EventHandler(btn101_Click);
            // 
            // btn102
            // 
            btn102.AutoSize = false;
            btn102.Font = new System.Drawing.Font("Tahoma", 9F);
            btn102.Image = (System.Drawing.Image)Resources.categories;
            btn102.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn102.Name = "btn102";
            btn102.Size = new System.Drawing.Size(220, 35);
            btn102.Tag = "0926";
            btn102.Text = "(102) تعریف انواع خرابی";
            btn102.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn102.Click += new System.EventHandler(btn102_Click);
            // 
            // btn103
            // 
            btn103.AutoSize = false;
            btn103.Font = new System.Drawing.Font("Tahoma", 9F);
            btn103.Image = (System.Drawing.Image)Resources.inbox;
            btn103.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn103.Name = "btn103";
            btn103.Size = new System.Drawing.Size(220, 35);
            btn103.Tag = "0927";
            btn103.Text = "(103) تعریف انواع تعمیر";
            btn103.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn103.Click += new System.EventHandler(btn103_Click);
            // 
            // btn104
            // 
            btn104.AutoSize = false;
            btn104.Font = new System.Drawing.Font("Tahoma", 9F);
            btn104.Image = (System.Drawing.Image)Resources.systeminfo;
            btn104.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn104.Name = "btn104";
            btn104.Size = new System.Drawing.Size(220, 35);
            btn104.Tag = "0928";
            btn104.Text = "(104) تعریف تعمیرگاه\u200Cها";
            btn104.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn104.Click += new System.EventHandler(btn104_Click);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(232, 6);
            // 
            // btn105
            // 
            btn105.AutoSize = false;
            btn105.Font = new System.Drawing.Font("Tahoma", 9F);
            btn105.Image = (System.Drawing.Image)Resources.Cash;
            btn105.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn105.Name = "btn105";
            btn105.Size = new System.Drawing.Size(220, 35);
            btn105.Tag = "0929";
            btn105.Text = "(105) ارتباط ماشین\u200Cآلات با دارایی ثابت";
            btn105.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn105.Click += new System.EventHandler(btn105_Click);
            // 
            // btn106
            // 
            btn106.AutoSize = false;
            btn106.Font = new System.Drawing.Font("Tahoma", 9F);
            btn106.Image = (System.Drawing.Image)Resources.systeminfo;
            btn106.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn106.Name = "btn106";
            btn106.Size = new System.Drawing.Size(220, 35);
            btn106.Tag = "0930";
            btn106.Text = "(106) تنظیمات نگهداری و تعمیرات";
            btn106.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn106.Click += new System.EventHandler(btn106_Click);
            // 
            // groupBox2
            // 
            groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            groupBox2.Controls.Add(toolStrip1);
            groupBox2.Location = new System.Drawing.Point(525, 102);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(255, 478);
            groupBox2.TabIndex = 6;
            groupBox2.TabStop = false;
            groupBox2.Text = "عملیات اموال";
            // 
            // toolStrip1
            // 
            toolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            btn201,
            toolStripSeparator3,
            btn202,
            btn203,
            btn204,
            btn205,
            btn206,
            btn207,
            btn208,
            btn209,
            btn210});
            toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.VerticalStackWithOverflow;
            toolStrip1.Location = new System.Drawing.Point(3, 19);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            toolStrip1.Size = new System.Drawing.Size(249, 456);
            toolStrip1.TabIndex = 4;
            // 
            // btn201
            // 
            btn201.AutoSize = false;
            btn201.Font = new System.Drawing.Font("Tahoma", 9F);
            btn201.Image = (System.Drawing.Image)Resources.generic;
            btn201.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn201.Name = "btn201";
            btn201.Size = new System.Drawing.Size(235, 35);
            btn201.Tag = "0931";
            btn201.Text = "(201) ثبت خرابی و درخواست تعمیر";
            btn201.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn201.Click += new System.EventHandler(btn201_Click);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(247, 6);
            // 
            // btn202
            // 
            btn202.AutoSize = false;
            btn202.Font = new System.Drawing.Font("Tahoma", 9F);
            btn202.Image = (System.Drawing.Image)Resources.inbox;
            btn202.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn202.Name = "btn202";
            btn202.Size = new System.Drawing.Size(235, 35);
            btn202.Tag = "0932";
            btn202.Text = "(202) بازکردن قطعه و تحویل به انبار";
            btn202.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn202.Click += new System.EventHandler(btn202_Click);
            // 
            // btn203
            // 
            btn203.AutoSize = false;
            btn203.Font = new System.Drawing.Font("Tahoma", 9F);
            btn203.Image = (System.Drawing.Image)Resources.systeminfo;
            btn203.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn203.Name = "btn203";
            btn203.Size = new System.Drawing.Size(235, 35);
            btn203.Tag = "0933";
            btn203.Text = "(203) بررسی فنی و تعیین تکلیف";
            btn203.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn203.Click += new System.EventHandler(btn203_Click);
            // 
            // btn204
            // 
            btn204.AutoSize = false;
            btn204.Font = new System.Drawing.Font("Tahoma", 9F);
            btn204.Image = (System.Drawing.Image)Resources.categories;
            btn204.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn204.Name = "btn204";
            btn204.Size = new System.Drawing.Size(235, 35);
            btn204.Tag = "0934";
            btn204.Text = "(204) ارسال به تعمیرگاه";
            btn204.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn204.Click += new System.EventHandler(btn204_Click);
            // 
            // btn205
            // 
            btn205.AutoSize = false;
            btn205.Font = new System.Drawing.Font("Tahoma", 9F);
            btn205.Image = (System.Drawing.Image)Resources.inbox;
            btn205.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn205.Name = "btn205";
            btn205.Size = new System.Drawing.Size(235, 35);
            btn205.Tag = "0935";
            btn205.Text = "(205) دریافت از تعمیرگاه";
            btn205.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn205.Click += new System.EventHandler(btn205_Click);
            // 
            // btn206
            // 
            btn206.AutoSize = false;
            btn206.Font = new System.Drawing.Font("Tahoma", 9F);
            btn206.Image = (System.Drawing.Image)Resources.systeminfo;
            btn206.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn206.Name = "btn206";
            btn206.Size = new System.Drawing.Size(235, 35);
            btn206.Tag = "0936";
            btn206.Text = "(206) کنترل و تأیید تعمیر";
            btn206.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn206.Click += new System.EventHandler(btn206_Click);
            // 
            // btn207
            // 
            btn207.AutoSize = false;
            btn207.Font = new System.Drawing.Font("Tahoma", 9F);
            btn207.Image = (System.Drawing.Image)Resources.Cash;
            btn207.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn207.Name = "btn207";
            btn207.Size = new System.Drawing.Size(235, 35);
            btn207.Tag = "0937";
            btn207.Text = "(207) نصب قطعه روی دارایی";
            btn207.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn207.Click += new System.EventHandler(btn207_Click);
            // 
            // btn208
            // 
            btn208.AutoSize = false;
            btn208.Font = new System.Drawing.Font("Tahoma", 9F);
            btn208.Image = (System.Drawing.Image)Resources.generic;
            btn208.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn208.Name = "btn208";
            btn208.Size = new System.Drawing.Size(235, 35);
            btn208.Tag = "0938";
            btn208.Text = "(208) ثبت قطعات و مواد مصرفی تعمیر";
            btn208.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn208.Click += new System.EventHandler(btn208_Click);
            // 
            // btn209
            // 
            btn209.AutoSize = false;
            btn209.Font = new System.Drawing.Font("Tahoma", 9F);
            btn209.Image = (System.Drawing.Image)Resources.Search;
            btn209.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn209.Name = "btn209";
            btn209.Size = new System.Drawing.Size(235, 35);
            btn209.Tag = "0939";
            btn209.Text = "(209) اسقاط / خروج از چرخه تعمیر";
            btn209.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn209.Click += new System.EventHandler(btn209_Click);
            // 
            // btn210
            // 
            btn210.AutoSize = false;
            btn210.Font = new System.Drawing.Font("Tahoma", 9F);
            btn210.Image = (System.Drawing.Image)Resources.address_f2;
            btn210.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn210.Name = "btn210";
            btn210.Size = new System.Drawing.Size(235, 35);
            btn210.Tag = "0940";
            btn210.Text = "(210) پرونده جامع تعمیر";
            btn210.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btn210.Click += new System.EventHandler(btn210_Click);
            // 
            // FormAssets
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1038, 613);
            Controls.Add(groupBox2);
            Controls.Add(groupBox1);
            Controls.Add(toolStrip12);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Name = "FormAssets";
            Text = "دارایی ثابت";
            Load += new System.EventHandler(FormIndustry_Load);
            toolStrip12.ResumeLayout(false);
            toolStrip12.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            toolStrip3.ResumeLayout(false);
            toolStrip3.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);

        }
    }
}
