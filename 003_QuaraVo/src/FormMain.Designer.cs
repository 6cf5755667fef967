namespace QuaraVo
{
    partial class FormMain
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblCopyright = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblUser = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblCustomer = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblCompany = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblSalMali = new System.Windows.Forms.ToolStripSplitButton();
            this.lblVersionInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.radRibbonBar1 = new Telerik.WinControls.UI.RadRibbonBar();
            this.ribbonTab6 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab10 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup2 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnTreasury = new Telerik.WinControls.UI.RadButtonElement();
            this.radRibbonBarGroup3 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.ribbonTab5 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup8 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnSale = new Telerik.WinControls.UI.RadButtonElement();
            this.radRibbonBarGroup7 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnBuy = new Telerik.WinControls.UI.RadButtonElement();
            this.ribbonTab1 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup5 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnInvAccounting = new Telerik.WinControls.UI.RadButtonElement();
            this.ribbonTab2 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup600 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnAssets = new Telerik.WinControls.UI.GridGroupHeaderItemButtonElement();
            this.ribbonTab4 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup48 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.btnTasshim = new Telerik.WinControls.UI.GridGroupHeaderItemButtonElement();
            this.radRibbonBarGroup49 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.BtnABC = new Telerik.WinControls.UI.GridGroupHeaderItemButtonElement();
            this.btnABCProjectGroup = new Telerik.WinControls.UI.RadButtonElement();
            this.ribbonTab11 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab3 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab12 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab13 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab14 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab15 = new Telerik.WinControls.UI.RibbonTab();
            this.ribbonTab16 = new Telerik.WinControls.UI.RibbonTab();
            this.radRibbonBarGroup28 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.radRibbonBarGroup29 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.radRibbonBarGroup33 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.radRibbonBarGroup15 = new Telerik.WinControls.UI.RadRibbonBarGroup();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblCopyright,
            this.lblUser,
            this.lblCustomer,
            this.lblCompany,
            this.lblSalMali,
            this.lblVersionInfo});
            this.statusStrip1.Location = new System.Drawing.Point(0, 706);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1264, 24);
            this.statusStrip1.TabIndex = 1;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Spring = true;
            this.lblCopyright.Text = "کلیه حقوق این برنامه محفوظ است.";
            // 
            // lblUser
            // 
            this.lblUser.Name = "lblUser";
            this.lblUser.Text = " نام کاربر :";
            // 
            // lblCustomer
            // 
            this.lblCustomer.Name = "lblCustomer";
            this.lblCustomer.Text = " نام مشتري :";
            // 
            // lblCompany
            // 
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Text = " نام شرکت :";
            // 
            // lblSalMali
            // 
            this.lblSalMali.Name = "lblSalMali";
            this.lblSalMali.Text = " سال مالی :";
            // 
            // lblVersionInfo
            // 
            this.lblVersionInfo.Name = "lblVersionInfo";
            this.lblVersionInfo.Text = "ورژن برنامه: ";
            // 
            // radRibbonBar1
            // 
            this.radRibbonBar1.CommandTabs.AddRange(new Telerik.WinControls.RadItem[] {
            this.ribbonTab6,
            this.ribbonTab10,
            this.ribbonTab5,
            this.ribbonTab1,
            this.ribbonTab2,
            this.ribbonTab4,
            this.ribbonTab11,
            this.ribbonTab3,
            this.ribbonTab12,
            this.ribbonTab13,
            this.ribbonTab14,
            this.ribbonTab15,
            this.ribbonTab16});
            this.radRibbonBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.radRibbonBar1.Location = new System.Drawing.Point(0, 0);
            this.radRibbonBar1.Name = "radRibbonBar1";
            this.radRibbonBar1.Size = new System.Drawing.Size(1264, 160);
            this.radRibbonBar1.TabIndex = 0;
            // 
            // ribbonTab6
            // 
            this.ribbonTab6.Name = "ribbonTab6";
            this.ribbonTab6.Text = "میز کار من";
            // 
            // ribbonTab10
            // 
            this.ribbonTab10.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup2,
            this.radRibbonBarGroup3});
            this.ribbonTab10.Name = "ribbonTab10";
            this.ribbonTab10.Text = "مالی";
            // 
            // radRibbonBarGroup2
            // 
            this.radRibbonBarGroup2.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnTreasury});
            this.radRibbonBarGroup2.Name = "radRibbonBarGroup2";
            this.radRibbonBarGroup2.Text = "خزانه داری";
            // 
            // btnTreasury
            // 
            this.btnTreasury.Name = "btnTreasury";
            this.btnTreasury.Tag = "0003";
            this.btnTreasury.Text = "خزانه داری";
            this.btnTreasury.Click += new System.EventHandler(this.btnTreasury_Click);
            // 
            // radRibbonBarGroup3
            // 
            this.radRibbonBarGroup3.Name = "radRibbonBarGroup3";
            this.radRibbonBarGroup3.Text = "دارایی ثابت";
            // 
            // ribbonTab5
            // 
            this.ribbonTab5.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup8,
            this.radRibbonBarGroup7});
            this.ribbonTab5.Name = "ribbonTab5";
            this.ribbonTab5.Text = "بازرگانی و فروش";
            // 
            // radRibbonBarGroup8
            // 
            this.radRibbonBarGroup8.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnSale});
            this.radRibbonBarGroup8.Name = "radRibbonBarGroup8";
            this.radRibbonBarGroup8.Text = "فروش";
            // 
            // btnSale
            // 
            this.btnSale.Name = "btnSale";
            this.btnSale.Tag = "0004";
            this.btnSale.Text = "فروش";
            this.btnSale.Click += new System.EventHandler(this.btnSale_Click);
            // 
            // radRibbonBarGroup7
            // 
            this.radRibbonBarGroup7.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnBuy});
            this.radRibbonBarGroup7.Name = "radRibbonBarGroup7";
            this.radRibbonBarGroup7.Text = "خرید";
            // 
            // btnBuy
            // 
            this.btnBuy.Name = "btnBuy";
            this.btnBuy.Tag = "0008";
            this.btnBuy.Text = "خرید";
            this.btnBuy.Click += new System.EventHandler(this.btnSale_Click);
            // 
            // ribbonTab1
            // 
            this.ribbonTab1.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup5});
            this.ribbonTab1.Name = "ribbonTab1";
            this.ribbonTab1.Text = "انبار";
            // 
            // radRibbonBarGroup5
            // 
            this.radRibbonBarGroup5.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnInvAccounting});
            this.radRibbonBarGroup5.Name = "radRibbonBarGroup5";
            this.radRibbonBarGroup5.Text = "حسابداری انبار";
            // 
            // btnInvAccounting
            // 
            this.btnInvAccounting.Name = "btnInvAccounting";
            this.btnInvAccounting.Tag = "0107";
            this.btnInvAccounting.Text = "حسابداری انبار";
            this.btnInvAccounting.Click += new System.EventHandler(this.btnInvAccounting_Click);
            // 
            // ribbonTab2
            // 
            this.ribbonTab2.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup600});
            this.ribbonTab2.Name = "ribbonTab2";
            this.ribbonTab2.Text = "تولید و صنعتی";
            // 
            // radRibbonBarGroup600
            // 
            this.radRibbonBarGroup600.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnAssets});
            this.radRibbonBarGroup600.Name = "radRibbonBarGroup600";
            this.radRibbonBarGroup600.Text = "تعمیر و نگهداری";
            // 
            // btnAssets
            // 
            this.btnAssets.Name = "btnAssets";
            this.btnAssets.Tag = "0922";
            this.btnAssets.Text = "تعمیر و نگهداری";
            this.btnAssets.Click += new System.EventHandler(this.btnAssets_Click);
            // 
            // ribbonTab4
            // 
            this.ribbonTab4.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup48,
            this.radRibbonBarGroup49});
            this.ribbonTab4.Name = "ribbonTab4";
            this.ribbonTab4.Text = "بهای تمام شده";
            // 
            // radRibbonBarGroup48
            // 
            this.radRibbonBarGroup48.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.btnTasshim});
            this.radRibbonBarGroup48.Name = "radRibbonBarGroup48";
            this.radRibbonBarGroup48.Text = "تسهیم هزینه ها";
            // 
            // btnTasshim
            // 
            this.btnTasshim.Name = "btnTasshim";
            this.btnTasshim.Tag = "0921";
            this.btnTasshim.Text = "محاسبه هزینه تسهیم";
            this.btnTasshim.Click += new System.EventHandler(this.btnTasshim_Click);
            // 
            // radRibbonBarGroup49
            // 
            this.radRibbonBarGroup49.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.BtnABC,
            this.btnABCProjectGroup});
            this.radRibbonBarGroup49.Name = "radRibbonBarGroup49";
            this.radRibbonBarGroup49.Text = "بر مبنای ABC";
            // 
            // BtnABC
            // 
            this.BtnABC.Name = "BtnABC";
            this.BtnABC.Tag = "0730";
            this.BtnABC.Text = "اطلاعات پایه تسهیم هزینه ها";
            this.BtnABC.Click += new System.EventHandler(this.BtnABC_Click);
            // 
            // btnABCProjectGroup
            // 
            this.btnABCProjectGroup.Name = "btnABCProjectGroup";
            this.btnABCProjectGroup.Tag = "0734";
            this.btnABCProjectGroup.Text = "گروه بندی مراکز هزینه";
            this.btnABCProjectGroup.Click += new System.EventHandler(this.btnABCProjectGroup_Click);
            // 
            // ribbonTab11
            // 
            this.ribbonTab11.Name = "ribbonTab11";
            this.ribbonTab11.Text = "منابع انسانی";
            // 
            // ribbonTab3
            // 
            this.ribbonTab3.Name = "ribbonTab3";
            this.ribbonTab3.Text = "اتوماسیون اداری";
            // 
            // ribbonTab12
            // 
            this.ribbonTab12.Name = "ribbonTab12";
            this.ribbonTab12.Text = "فرآیندهای سازمانی";
            // 
            // ribbonTab13
            // 
            this.ribbonTab13.Name = "ribbonTab13";
            this.ribbonTab13.Text = "خدمات پس از فروش";
            // 
            // ribbonTab14
            // 
            this.ribbonTab14.Name = "ribbonTab14";
            this.ribbonTab14.Text = "مهندسی استاندارد";
            // 
            // ribbonTab15
            // 
            this.ribbonTab15.Name = "ribbonTab15";
            this.ribbonTab15.Text = "گزارشات";
            // 
            // ribbonTab16
            // 
            this.ribbonTab16.Items.AddRange(new Telerik.WinControls.RadItem[] {
            this.radRibbonBarGroup28,
            this.radRibbonBarGroup29,
            this.radRibbonBarGroup33,
            this.radRibbonBarGroup15});
            this.ribbonTab16.Name = "ribbonTab16";
            this.ribbonTab16.Text = "ابزارها و امکانات";
            // 
            // radRibbonBarGroup28
            // 
            this.radRibbonBarGroup28.Name = "radRibbonBarGroup28";
            this.radRibbonBarGroup28.Text = "گزارش ساز";
            // 
            // radRibbonBarGroup29
            // 
            this.radRibbonBarGroup29.Name = "radRibbonBarGroup29";
            this.radRibbonBarGroup29.Text = "پیامک";
            // 
            // radRibbonBarGroup33
            // 
            this.radRibbonBarGroup33.Name = "radRibbonBarGroup33";
            this.radRibbonBarGroup33.Text = "پشتیبان گیری";
            // 
            // radRibbonBarGroup15
            // 
            this.radRibbonBarGroup15.Name = "radRibbonBarGroup15";
            this.radRibbonBarGroup15.Text = "تماس با ما";
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 730);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.radRibbonBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.IsMdiContainer = true;
            this.MaximizeBox = true;
            this.MinimizeBox = true;
            this.Name = "FormMain";
            this.RightToLeftLayout = true;
            this.ShowInTaskbar = true;
            this.Text = "سیستم جامع ارگس";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Telerik.WinControls.UI.RadButtonElement btnABCProjectGroup;
    }
}
