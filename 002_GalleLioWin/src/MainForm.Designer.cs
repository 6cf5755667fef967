using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleLio.Win
{
    partial class MainForm
    {
        private void InitializeComponent()
        {
            this.grpSource = new GroupBox();
            this.lblSourceDatabaseValue = new Label();
            this.lblSourceDatabaseCaption = new Label();
            this.cmbSourceYear = new ComboBox();
            this.lblSourceYear = new Label();
            this.cmbSourceCompany = new ComboBox();
            this.lblSourceCompany = new Label();
            this.lblSourceStatus = new Label();
            this.btnTestSource = new Button();
            this.txtSourcePassword = new TextBox();
            this.txtSourceUser = new TextBox();
            this.cmbSourceAuth = new ComboBox();
            this.txtSourceServer = new TextBox();
            this.lblSourcePassword = new Label();
            this.lblSourceUser = new Label();
            this.lblSourceAuth = new Label();
            this.lblSourceServer = new Label();
            this.grpDestination = new GroupBox();
            this.lblDestinationDatabaseValue = new Label();
            this.lblDestinationDatabaseCaption = new Label();
            this.cmbDestinationYear = new ComboBox();
            this.lblDestinationYear = new Label();
            this.cmbDestinationCompany = new ComboBox();
            this.lblDestinationCompany = new Label();
            this.lblDestinationStatus = new Label();
            this.btnTestDestination = new Button();
            this.txtDestinationPassword = new TextBox();
            this.txtDestinationUser = new TextBox();
            this.cmbDestinationAuth = new ComboBox();
            this.txtDestinationServer = new TextBox();
            this.lblDestinationPassword = new Label();
            this.lblDestinationUser = new Label();
            this.lblDestinationAuth = new Label();
            this.lblDestinationServer = new Label();
            this.grpWorkSelection = new GroupBox();
            this.btnOpenRangeTransfer = new Button();
            this.lblDetailGroup = new Label();
            this.cmbDetailGroup = new ComboBox();
            this.lblWorkStatus = new Label();
            this.btnLoadData = new Button();
            this.cmbInformation = new ComboBox();
            this.lblInformation = new Label();
            this.cmbSubsystem = new ComboBox();
            this.lblSubsystem = new Label();
            this.grpSourceData = new GroupBox();
            this.grdSourceCoding = new DataGridView();
            this.colSourceSelect = new DataGridViewCheckBoxColumn();
            this.colSourceStatus = new DataGridViewTextBoxColumn();
            this.colSourceCode = new DataGridViewTextBoxColumn();
            this.colSourceName = new DataGridViewTextBoxColumn();
            this.colSourceLevel = new DataGridViewTextBoxColumn();
            this.colSourceParentCode = new DataGridViewTextBoxColumn();
            this.colSourceParentName = new DataGridViewTextBoxColumn();
            this.btnClearCodingSelection = new Button();
            this.btnSelectVisible = new Button();
            this.txtSourceSearch = new TextBox();
            this.lblSourceSearch = new Label();
            this.grpDestinationData = new GroupBox();
            this.grdDestinationCoding = new DataGridView();
            this.colDestinationCode = new DataGridViewTextBoxColumn();
            this.colDestinationName = new DataGridViewTextBoxColumn();
            this.colDestinationLevel = new DataGridViewTextBoxColumn();
            this.colDestinationParentCode = new DataGridViewTextBoxColumn();
            this.colDestinationParentName = new DataGridViewTextBoxColumn();
            this.txtDestinationSearch = new TextBox();
            this.lblDestinationSearch = new Label();
            this.btnTransferSelected = new Button();
            this.btnRefreshData = new Button();
            this.lblCodingSummary = new Label();
            this.lblReadyStatus = new Label();
            this.grpLog = new GroupBox();
            this.txtLog = new TextBox();
            this.grpSource.SuspendLayout();
            this.grpDestination.SuspendLayout();
            this.grpWorkSelection.SuspendLayout();
            this.grpSourceData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdSourceCoding)).BeginInit();
            this.grpDestinationData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdDestinationCoding)).BeginInit();
            this.grpLog.SuspendLayout();
            this.SuspendLayout();

            // grpSource
            this.grpSource.Controls.Add(this.lblSourceDatabaseValue);
            this.grpSource.Controls.Add(this.lblSourceDatabaseCaption);
            this.grpSource.Controls.Add(this.cmbSourceYear);
            this.grpSource.Controls.Add(this.lblSourceYear);
            this.grpSource.Controls.Add(this.cmbSourceCompany);
            this.grpSource.Controls.Add(this.lblSourceCompany);
            this.grpSource.Controls.Add(this.lblSourceStatus);
            this.grpSource.Controls.Add(this.btnTestSource);
            this.grpSource.Controls.Add(this.txtSourcePassword);
            this.grpSource.Controls.Add(this.txtSourceUser);
            this.grpSource.Controls.Add(this.cmbSourceAuth);
            this.grpSource.Controls.Add(this.txtSourceServer);
            this.grpSource.Controls.Add(this.lblSourcePassword);
            this.grpSource.Controls.Add(this.lblSourceUser);
            this.grpSource.Controls.Add(this.lblSourceAuth);
            this.grpSource.Controls.Add(this.lblSourceServer);
            this.grpSource.Location = new Point(20, 10);
            this.grpSource.Name = "grpSource";
            this.grpSource.Size = new Size(610, 170);
            this.grpSource.TabIndex = 0;
            this.grpSource.TabStop = false;
            this.grpSource.Text = "مبدأ";

            // lblSourceDatabaseValue
            this.lblSourceDatabaseValue.Location = new Point(20, 134);
            this.lblSourceDatabaseValue.Name = "lblSourceDatabaseValue";
            this.lblSourceDatabaseValue.RightToLeft = RightToLeft.No;
            this.lblSourceDatabaseValue.Size = new Size(490, 20);
            this.lblSourceDatabaseValue.TabIndex = 0;
            this.lblSourceDatabaseValue.Text = "-";
            this.lblSourceDatabaseValue.TextAlign = ContentAlignment.MiddleLeft;

            // lblSourceDatabaseCaption
            this.lblSourceDatabaseCaption.AutoSize = true;
            this.lblSourceDatabaseCaption.Location = new Point(523, 137);
            this.lblSourceDatabaseCaption.Name = "lblSourceDatabaseCaption";
            this.lblSourceDatabaseCaption.Size = new Size(51, 14);
            this.lblSourceDatabaseCaption.TabIndex = 1;
            this.lblSourceDatabaseCaption.Text = "دیتابیس:";

            // cmbSourceYear
            this.cmbSourceYear.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSourceYear.Enabled = false;
            this.cmbSourceYear.Location = new Point(20, 98);
            this.cmbSourceYear.Name = "cmbSourceYear";
            this.cmbSourceYear.Size = new Size(115, 22);
            this.cmbSourceYear.TabIndex = 2;
            this.cmbSourceYear.SelectedIndexChanged += new EventHandler(this.cmbSourceYear_SelectedIndexChanged);

            // lblSourceYear
            this.lblSourceYear.AutoSize = true;
            this.lblSourceYear.Location = new Point(141, 102);
            this.lblSourceYear.Name = "lblSourceYear";
            this.lblSourceYear.Size = new Size(64, 14);
            this.lblSourceYear.TabIndex = 3;
            this.lblSourceYear.Text = "سال مالی:";

            // cmbSourceCompany
            this.cmbSourceCompany.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSourceCompany.Enabled = false;
            this.cmbSourceCompany.Location = new Point(211, 98);
            this.cmbSourceCompany.Name = "cmbSourceCompany";
            this.cmbSourceCompany.Size = new Size(319, 22);
            this.cmbSourceCompany.TabIndex = 4;
            this.cmbSourceCompany.SelectedIndexChanged += new EventHandler(this.cmbSourceCompany_SelectedIndexChanged);

            // lblSourceCompany
            this.lblSourceCompany.AutoSize = true;
            this.lblSourceCompany.Location = new Point(540, 102);
            this.lblSourceCompany.Name = "lblSourceCompany";
            this.lblSourceCompany.Size = new Size(45, 14);
            this.lblSourceCompany.TabIndex = 5;
            this.lblSourceCompany.Text = "شرکت:";

            // lblSourceStatus
            this.lblSourceStatus.AutoSize = true;
            this.lblSourceStatus.Location = new Point(205, 32);
            this.lblSourceStatus.Name = "lblSourceStatus";
            this.lblSourceStatus.Size = new Size(76, 14);
            this.lblSourceStatus.TabIndex = 6;
            this.lblSourceStatus.Text = "بررسی نشده";

            // btnTestSource
            this.btnTestSource.Location = new Point(20, 24);
            this.btnTestSource.Name = "btnTestSource";
            this.btnTestSource.Size = new Size(175, 29);
            this.btnTestSource.TabIndex = 7;
            this.btnTestSource.Text = "اتصال و دریافت شرکت\u200Cها";
            this.btnTestSource.UseVisualStyleBackColor = true;
            this.btnTestSource.Click += new EventHandler(this.btnTestSource_Click);

            // txtSourcePassword
            this.txtSourcePassword.Location = new Point(20, 62);
            this.txtSourcePassword.Name = "txtSourcePassword";
            this.txtSourcePassword.PasswordChar = '●';
            this.txtSourcePassword.RightToLeft = RightToLeft.No;
            this.txtSourcePassword.Size = new Size(115, 22);
            this.txtSourcePassword.TabIndex = 8;
            this.txtSourcePassword.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // txtSourceUser
            this.txtSourceUser.Location = new Point(205, 62);
            this.txtSourceUser.Name = "txtSourceUser";
            this.txtSourceUser.RightToLeft = RightToLeft.No;
            this.txtSourceUser.Size = new Size(100, 22);
            this.txtSourceUser.TabIndex = 9;
            this.txtSourceUser.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // cmbSourceAuth
            this.cmbSourceAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSourceAuth.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Authentication" });
            this.cmbSourceAuth.Location = new Point(375, 62);
            this.cmbSourceAuth.Name = "cmbSourceAuth";
            this.cmbSourceAuth.Size = new Size(150, 22);
            this.cmbSourceAuth.TabIndex = 10;
            this.cmbSourceAuth.SelectedIndexChanged += new EventHandler(this.cmbAuth_SelectedIndexChanged);

            // txtSourceServer
            this.txtSourceServer.Location = new Point(330, 27);
            this.txtSourceServer.Name = "txtSourceServer";
            this.txtSourceServer.RightToLeft = RightToLeft.No;
            this.txtSourceServer.Size = new Size(180, 22);
            this.txtSourceServer.TabIndex = 11;
            this.txtSourceServer.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // lblSourcePassword
            this.lblSourcePassword.AutoSize = true;
            this.lblSourcePassword.Location = new Point(141, 66);
            this.lblSourcePassword.Name = "lblSourcePassword";
            this.lblSourcePassword.Size = new Size(50, 14);
            this.lblSourcePassword.TabIndex = 12;
            this.lblSourcePassword.Text = "رمز عبور:";

            // lblSourceUser
            this.lblSourceUser.AutoSize = true;
            this.lblSourceUser.Location = new Point(311, 66);
            this.lblSourceUser.Name = "lblSourceUser";
            this.lblSourceUser.Size = new Size(61, 14);
            this.lblSourceUser.TabIndex = 13;
            this.lblSourceUser.Text = "نام کاربری:";

            // lblSourceAuth
            this.lblSourceAuth.AutoSize = true;
            this.lblSourceAuth.Location = new Point(535, 66);
            this.lblSourceAuth.Name = "lblSourceAuth";
            this.lblSourceAuth.Size = new Size(50, 14);
            this.lblSourceAuth.TabIndex = 14;
            this.lblSourceAuth.Text = "نوع ورود:";

            // lblSourceServer
            this.lblSourceServer.AutoSize = true;
            this.lblSourceServer.Location = new Point(523, 31);
            this.lblSourceServer.Name = "lblSourceServer";
            this.lblSourceServer.Size = new Size(72, 14);
            this.lblSourceServer.TabIndex = 15;
            this.lblSourceServer.Text = "SQL Server:";

            // grpDestination
            this.grpDestination.Controls.Add(this.lblDestinationDatabaseValue);
            this.grpDestination.Controls.Add(this.lblDestinationDatabaseCaption);
            this.grpDestination.Controls.Add(this.cmbDestinationYear);
            this.grpDestination.Controls.Add(this.lblDestinationYear);
            this.grpDestination.Controls.Add(this.cmbDestinationCompany);
            this.grpDestination.Controls.Add(this.lblDestinationCompany);
            this.grpDestination.Controls.Add(this.lblDestinationStatus);
            this.grpDestination.Controls.Add(this.btnTestDestination);
            this.grpDestination.Controls.Add(this.txtDestinationPassword);
            this.grpDestination.Controls.Add(this.txtDestinationUser);
            this.grpDestination.Controls.Add(this.cmbDestinationAuth);
            this.grpDestination.Controls.Add(this.txtDestinationServer);
            this.grpDestination.Controls.Add(this.lblDestinationPassword);
            this.grpDestination.Controls.Add(this.lblDestinationUser);
            this.grpDestination.Controls.Add(this.lblDestinationAuth);
            this.grpDestination.Controls.Add(this.lblDestinationServer);
            this.grpDestination.Location = new Point(650, 10);
            this.grpDestination.Name = "grpDestination";
            this.grpDestination.Size = new Size(610, 170);
            this.grpDestination.TabIndex = 1;
            this.grpDestination.TabStop = false;
            this.grpDestination.Text = "مقصد";

            // lblDestinationDatabaseValue
            this.lblDestinationDatabaseValue.Location = new Point(20, 134);
            this.lblDestinationDatabaseValue.Name = "lblDestinationDatabaseValue";
            this.lblDestinationDatabaseValue.RightToLeft = RightToLeft.No;
            this.lblDestinationDatabaseValue.Size = new Size(490, 20);
            this.lblDestinationDatabaseValue.TabIndex = 0;
            this.lblDestinationDatabaseValue.Text = "-";
            this.lblDestinationDatabaseValue.TextAlign = ContentAlignment.MiddleLeft;

            // lblDestinationDatabaseCaption
            this.lblDestinationDatabaseCaption.AutoSize = true;
            this.lblDestinationDatabaseCaption.Location = new Point(523, 137);
            this.lblDestinationDatabaseCaption.Name = "lblDestinationDatabaseCaption";
            this.lblDestinationDatabaseCaption.Size = new Size(51, 14);
            this.lblDestinationDatabaseCaption.TabIndex = 1;
            this.lblDestinationDatabaseCaption.Text = "دیتابیس:";

            // cmbDestinationYear
            this.cmbDestinationYear.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDestinationYear.Enabled = false;
            this.cmbDestinationYear.Location = new Point(20, 98);
            this.cmbDestinationYear.Name = "cmbDestinationYear";
            this.cmbDestinationYear.Size = new Size(112, 22);
            this.cmbDestinationYear.TabIndex = 2;
            this.cmbDestinationYear.SelectedIndexChanged += new EventHandler(this.cmbDestinationYear_SelectedIndexChanged);

            // lblDestinationYear
            this.lblDestinationYear.AutoSize = true;
            this.lblDestinationYear.Location = new Point(141, 102);
            this.lblDestinationYear.Name = "lblDestinationYear";
            this.lblDestinationYear.Size = new Size(64, 14);
            this.lblDestinationYear.TabIndex = 3;
            this.lblDestinationYear.Text = "سال مالی:";

            // cmbDestinationCompany
            this.cmbDestinationCompany.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDestinationCompany.Enabled = false;
            this.cmbDestinationCompany.Location = new Point(211, 98);
            this.cmbDestinationCompany.Name = "cmbDestinationCompany";
            this.cmbDestinationCompany.Size = new Size(319, 22);
            this.cmbDestinationCompany.TabIndex = 4;
            this.cmbDestinationCompany.SelectedIndexChanged += new EventHandler(this.cmbDestinationCompany_SelectedIndexChanged);

            // lblDestinationCompany
            this.lblDestinationCompany.AutoSize = true;
            this.lblDestinationCompany.Location = new Point(540, 102);
            this.lblDestinationCompany.Name = "lblDestinationCompany";
            this.lblDestinationCompany.Size = new Size(45, 14);
            this.lblDestinationCompany.TabIndex = 5;
            this.lblDestinationCompany.Text = "شرکت:";

            // lblDestinationStatus
            this.lblDestinationStatus.AutoSize = true;
            this.lblDestinationStatus.Location = new Point(205, 32);
            this.lblDestinationStatus.Name = "lblDestinationStatus";
            this.lblDestinationStatus.Size = new Size(76, 14);
            this.lblDestinationStatus.TabIndex = 6;
            this.lblDestinationStatus.Text = "بررسی نشده";

            // btnTestDestination
            this.btnTestDestination.Location = new Point(20, 24);
            this.btnTestDestination.Name = "btnTestDestination";
            this.btnTestDestination.Size = new Size(175, 29);
            this.btnTestDestination.TabIndex = 7;
            this.btnTestDestination.Text = "اتصال و دریافت شرکت\u200Cها";
            this.btnTestDestination.UseVisualStyleBackColor = true;
            this.btnTestDestination.Click += new EventHandler(this.btnTestDestination_Click);

            // txtDestinationPassword
            this.txtDestinationPassword.Location = new Point(20, 62);
            this.txtDestinationPassword.Name = "txtDestinationPassword";
            this.txtDestinationPassword.PasswordChar = '●';
            this.txtDestinationPassword.RightToLeft = RightToLeft.No;
            this.txtDestinationPassword.Size = new Size(115, 22);
            this.txtDestinationPassword.TabIndex = 8;
            this.txtDestinationPassword.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // txtDestinationUser
            this.txtDestinationUser.Location = new Point(205, 62);
            this.txtDestinationUser.Name = "txtDestinationUser";
            this.txtDestinationUser.RightToLeft = RightToLeft.No;
            this.txtDestinationUser.Size = new Size(100, 22);
            this.txtDestinationUser.TabIndex = 9;
            this.txtDestinationUser.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // cmbDestinationAuth
            this.cmbDestinationAuth.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDestinationAuth.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Authentication" });
            this.cmbDestinationAuth.Location = new Point(375, 62);
            this.cmbDestinationAuth.Name = "cmbDestinationAuth";
            this.cmbDestinationAuth.Size = new Size(150, 22);
            this.cmbDestinationAuth.TabIndex = 10;
            this.cmbDestinationAuth.SelectedIndexChanged += new EventHandler(this.cmbAuth_SelectedIndexChanged);

            // txtDestinationServer
            this.txtDestinationServer.Location = new Point(330, 27);
            this.txtDestinationServer.Name = "txtDestinationServer";
            this.txtDestinationServer.RightToLeft = RightToLeft.No;
            this.txtDestinationServer.Size = new Size(180, 22);
            this.txtDestinationServer.TabIndex = 11;
            this.txtDestinationServer.TextChanged += new EventHandler(this.connectionField_TextChanged);

            // lblDestinationPassword
            this.lblDestinationPassword.AutoSize = true;
            this.lblDestinationPassword.Location = new Point(141, 66);
            this.lblDestinationPassword.Name = "lblDestinationPassword";
            this.lblDestinationPassword.Size = new Size(50, 14);
            this.lblDestinationPassword.TabIndex = 12;
            this.lblDestinationPassword.Text = "رمز عبور:";

            // lblDestinationUser
            this.lblDestinationUser.AutoSize = true;
            this.lblDestinationUser.Location = new Point(311, 66);
            this.lblDestinationUser.Name = "lblDestinationUser";
            this.lblDestinationUser.Size = new Size(61, 14);
            this.lblDestinationUser.TabIndex = 13;
            this.lblDestinationUser.Text = "نام کاربری:";

            // lblDestinationAuth
            this.lblDestinationAuth.AutoSize = true;
            this.lblDestinationAuth.Location = new Point(535, 66);
            this.lblDestinationAuth.Name = "lblDestinationAuth";
            this.lblDestinationAuth.Size = new Size(50, 14);
            this.lblDestinationAuth.TabIndex = 14;
            this.lblDestinationAuth.Text = "نوع ورود:";

            // lblDestinationServer
            this.lblDestinationServer.AutoSize = true;
            this.lblDestinationServer.Location = new Point(523, 31);
            this.lblDestinationServer.Name = "lblDestinationServer";
            this.lblDestinationServer.Size = new Size(72, 14);
            this.lblDestinationServer.TabIndex = 15;
            this.lblDestinationServer.Text = "SQL Server:";

            // grpWorkSelection
            this.grpWorkSelection.Controls.Add(this.btnOpenRangeTransfer);
            this.grpWorkSelection.Controls.Add(this.lblDetailGroup);
            this.grpWorkSelection.Controls.Add(this.cmbDetailGroup);
            this.grpWorkSelection.Controls.Add(this.lblWorkStatus);
            this.grpWorkSelection.Controls.Add(this.btnLoadData);
            this.grpWorkSelection.Controls.Add(this.cmbInformation);
            this.grpWorkSelection.Controls.Add(this.lblInformation);
            this.grpWorkSelection.Controls.Add(this.cmbSubsystem);
            this.grpWorkSelection.Controls.Add(this.lblSubsystem);
            this.grpWorkSelection.Location = new Point(20, 188);
            this.grpWorkSelection.Name = "grpWorkSelection";
            this.grpWorkSelection.Size = new Size(1240, 90);
            this.grpWorkSelection.TabIndex = 2;
            this.grpWorkSelection.TabStop = false;
            this.grpWorkSelection.Text = "انتخاب اطلاعات برای انتقال";

            // btnOpenRangeTransfer
            this.btnOpenRangeTransfer.BackColor = Color.FromArgb(24, 126, 73);
            this.btnOpenRangeTransfer.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnOpenRangeTransfer.ForeColor = Color.White;
            this.btnOpenRangeTransfer.Location = new Point(10, 15);
            this.btnOpenRangeTransfer.Name = "btnOpenRangeTransfer";
            this.btnOpenRangeTransfer.Size = new Size(245, 32);
            this.btnOpenRangeTransfer.TabIndex = 0;
            this.btnOpenRangeTransfer.Text = "انتقال گروهی با محدوده تاریخ ...";
            this.btnOpenRangeTransfer.UseVisualStyleBackColor = false;
            this.btnOpenRangeTransfer.Click += new EventHandler(this.btnOpenRangeTransfer_Click);

            // lblDetailGroup
            this.lblDetailGroup.AutoSize = true;
            this.lblDetailGroup.Location = new Point(855, 59);
            this.lblDetailGroup.Name = "lblDetailGroup";
            this.lblDetailGroup.Size = new Size(75, 14);
            this.lblDetailGroup.TabIndex = 0;
            this.lblDetailGroup.Text = "گروه تفصیلی:";
            this.lblDetailGroup.Visible = false;

            // cmbDetailGroup
            this.cmbDetailGroup.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbDetailGroup.Enabled = false;
            this.cmbDetailGroup.Location = new Point(625, 55);
            this.cmbDetailGroup.Name = "cmbDetailGroup";
            this.cmbDetailGroup.Size = new Size(220, 22);
            this.cmbDetailGroup.TabIndex = 1;
            this.cmbDetailGroup.Visible = false;
            this.cmbDetailGroup.SelectedIndexChanged += new EventHandler(this.cmbDetailGroup_SelectedIndexChanged);

            // lblWorkStatus
            this.lblWorkStatus.Location = new Point(10, 54);
            this.lblWorkStatus.Name = "lblWorkStatus";
            this.lblWorkStatus.Size = new Size(425, 24);
            this.lblWorkStatus.TabIndex = 2;
            this.lblWorkStatus.Text = "ابتدا مبدأ و مقصد را کامل انتخاب کنید.";

            // btnLoadData
            this.btnLoadData.Enabled = false;
            this.btnLoadData.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnLoadData.Location = new Point(445, 50);
            this.btnLoadData.Name = "btnLoadData";
            this.btnLoadData.Size = new Size(165, 30);
            this.btnLoadData.TabIndex = 3;
            this.btnLoadData.Text = "نمایش اطلاعات";
            this.btnLoadData.UseVisualStyleBackColor = true;
            this.btnLoadData.Click += new EventHandler(this.btnLoadData_Click);

            // cmbInformation
            this.cmbInformation.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbInformation.Enabled = false;
            this.cmbInformation.Location = new Point(625, 23);
            this.cmbInformation.Name = "cmbInformation";
            this.cmbInformation.Size = new Size(220, 22);
            this.cmbInformation.TabIndex = 4;
            this.cmbInformation.SelectedIndexChanged += new EventHandler(this.cmbInformation_SelectedIndexChanged);

            // lblInformation
            this.lblInformation.AutoSize = true;
            this.lblInformation.Location = new Point(855, 27);
            this.lblInformation.Name = "lblInformation";
            this.lblInformation.Size = new Size(52, 14);
            this.lblInformation.TabIndex = 5;
            this.lblInformation.Text = "اطلاعات:";

            // cmbSubsystem
            this.cmbSubsystem.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSubsystem.Enabled = false;
            this.cmbSubsystem.Location = new Point(930, 23);
            this.cmbSubsystem.Name = "cmbSubsystem";
            this.cmbSubsystem.Size = new Size(210, 22);
            this.cmbSubsystem.TabIndex = 6;
            this.cmbSubsystem.SelectedIndexChanged += new EventHandler(this.cmbSubsystem_SelectedIndexChanged);

            // lblSubsystem
            this.lblSubsystem.AutoSize = true;
            this.lblSubsystem.Location = new Point(1152, 27);
            this.lblSubsystem.Name = "lblSubsystem";
            this.lblSubsystem.Size = new Size(64, 14);
            this.lblSubsystem.TabIndex = 7;
            this.lblSubsystem.Text = "زیرسیستم:";

            // grpSourceData
            this.grpSourceData.Controls.Add(this.grdSourceCoding);
            this.grpSourceData.Controls.Add(this.btnClearCodingSelection);
            this.grpSourceData.Controls.Add(this.btnSelectVisible);
            this.grpSourceData.Controls.Add(this.txtSourceSearch);
            this.grpSourceData.Controls.Add(this.lblSourceSearch);
            this.grpSourceData.Location = new Point(20, 286);
            this.grpSourceData.Name = "grpSourceData";
            this.grpSourceData.Size = new Size(610, 304);
            this.grpSourceData.TabIndex = 3;
            this.grpSourceData.TabStop = false;
            this.grpSourceData.Text = "اطلاعات مبدأ";

            // grdSourceCoding
            this.grdSourceCoding.AllowUserToAddRows = false;
            this.grdSourceCoding.AllowUserToDeleteRows = false;
            this.grdSourceCoding.AllowUserToResizeRows = false;
            this.grdSourceCoding.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grdSourceCoding.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.grdSourceCoding.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdSourceCoding.Columns.AddRange(new DataGridViewColumn[]
            {
                this.colSourceSelect,
                this.colSourceStatus,
                this.colSourceCode,
                this.colSourceName,
                this.colSourceLevel,
                this.colSourceParentCode,
                this.colSourceParentName
            });
            this.grdSourceCoding.Location = new Point(10, 56);
            this.grdSourceCoding.MultiSelect = false;
            this.grdSourceCoding.Name = "grdSourceCoding";
            this.grdSourceCoding.RowHeadersVisible = false;
            this.grdSourceCoding.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grdSourceCoding.Size = new Size(590, 238);
            this.grdSourceCoding.TabIndex = 4;
            this.grdSourceCoding.CellValueChanged += new DataGridViewCellEventHandler(this.grdSourceCoding_CellValueChanged);
            this.grdSourceCoding.CurrentCellDirtyStateChanged += new EventHandler(this.grdSourceCoding_CurrentCellDirtyStateChanged);

            // colSourceSelect
            this.colSourceSelect.FillWeight = 38F;
            this.colSourceSelect.HeaderText = "انتخاب";
            this.colSourceSelect.Name = "colSourceSelect";

            // colSourceStatus
            this.colSourceStatus.FillWeight = 80F;
            this.colSourceStatus.HeaderText = "وضعیت";
            this.colSourceStatus.Name = "colSourceStatus";
            this.colSourceStatus.ReadOnly = true;

            // colSourceCode
            this.colSourceCode.FillWeight = 65F;
            this.colSourceCode.HeaderText = "کد";
            this.colSourceCode.Name = "colSourceCode";
            this.colSourceCode.ReadOnly = true;

            // colSourceName
            this.colSourceName.FillWeight = 125F;
            this.colSourceName.HeaderText = "نام حساب";
            this.colSourceName.Name = "colSourceName";
            this.colSourceName.ReadOnly = true;

            // colSourceLevel
            this.colSourceLevel.FillWeight = 45F;
            this.colSourceLevel.HeaderText = "سطح";
            this.colSourceLevel.Name = "colSourceLevel";
            this.colSourceLevel.ReadOnly = true;

            // colSourceParentCode
            this.colSourceParentCode.FillWeight = 65F;
            this.colSourceParentCode.HeaderText = "کد والد";
            this.colSourceParentCode.Name = "colSourceParentCode";
            this.colSourceParentCode.ReadOnly = true;

            // colSourceParentName
            this.colSourceParentName.HeaderText = "نام والد";
            this.colSourceParentName.Name = "colSourceParentName";
            this.colSourceParentName.ReadOnly = true;

            // btnClearCodingSelection
            this.btnClearCodingSelection.Location = new Point(10, 21);
            this.btnClearCodingSelection.Name = "btnClearCodingSelection";
            this.btnClearCodingSelection.Size = new Size(150, 28);
            this.btnClearCodingSelection.TabIndex = 5;
            this.btnClearCodingSelection.Text = "پاک کردن انتخاب\u200Cها";
            this.btnClearCodingSelection.UseVisualStyleBackColor = true;
            this.btnClearCodingSelection.Click += new EventHandler(this.btnClearCodingSelection_Click);

            // btnSelectVisible
            this.btnSelectVisible.Location = new Point(170, 21);
            this.btnSelectVisible.Name = "btnSelectVisible";
            this.btnSelectVisible.Size = new Size(165, 28);
            this.btnSelectVisible.TabIndex = 6;
            this.btnSelectVisible.Text = "انتخاب همه نمایش\u200Cداده\u200Cشده";
            this.btnSelectVisible.UseVisualStyleBackColor = true;
            this.btnSelectVisible.Click += new EventHandler(this.btnSelectVisible_Click);

            // txtSourceSearch
            this.txtSourceSearch.Location = new Point(345, 24);
            this.txtSourceSearch.Name = "txtSourceSearch";
            this.txtSourceSearch.Size = new Size(195, 22);
            this.txtSourceSearch.TabIndex = 7;
            this.txtSourceSearch.TextChanged += new EventHandler(this.txtSourceSearch_TextChanged);

            // lblSourceSearch
            this.lblSourceSearch.AutoSize = true;
            this.lblSourceSearch.Location = new Point(547, 28);
            this.lblSourceSearch.Name = "lblSourceSearch";
            this.lblSourceSearch.Size = new Size(49, 14);
            this.lblSourceSearch.TabIndex = 8;
            this.lblSourceSearch.Text = "جستجو:";

            // grpDestinationData
            this.grpDestinationData.Controls.Add(this.grdDestinationCoding);
            this.grpDestinationData.Controls.Add(this.txtDestinationSearch);
            this.grpDestinationData.Controls.Add(this.lblDestinationSearch);
            this.grpDestinationData.Location = new Point(650, 286);
            this.grpDestinationData.Name = "grpDestinationData";
            this.grpDestinationData.Size = new Size(610, 304);
            this.grpDestinationData.TabIndex = 4;
            this.grpDestinationData.TabStop = false;
            this.grpDestinationData.Text = "اطلاعات مقصد";

            // grdDestinationCoding
            this.grdDestinationCoding.AllowUserToAddRows = false;
            this.grdDestinationCoding.AllowUserToDeleteRows = false;
            this.grdDestinationCoding.AllowUserToResizeRows = false;
            this.grdDestinationCoding.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grdDestinationCoding.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.grdDestinationCoding.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdDestinationCoding.Columns.AddRange(new DataGridViewColumn[]
            {
                this.colDestinationCode,
                this.colDestinationName,
                this.colDestinationLevel,
                this.colDestinationParentCode,
                this.colDestinationParentName
            });
            this.grdDestinationCoding.Location = new Point(10, 56);
            this.grdDestinationCoding.MultiSelect = false;
            this.grdDestinationCoding.Name = "grdDestinationCoding";
            this.grdDestinationCoding.ReadOnly = true;
            this.grdDestinationCoding.RowHeadersVisible = false;
            this.grdDestinationCoding.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.grdDestinationCoding.Size = new Size(590, 238);
            this.grdDestinationCoding.TabIndex = 2;

            // colDestinationCode
            this.colDestinationCode.FillWeight = 70F;
            this.colDestinationCode.HeaderText = "کد";
            this.colDestinationCode.Name = "colDestinationCode";
            this.colDestinationCode.ReadOnly = true;

            // colDestinationName
            this.colDestinationName.FillWeight = 145F;
            this.colDestinationName.HeaderText = "نام حساب";
            this.colDestinationName.Name = "colDestinationName";
            this.colDestinationName.ReadOnly = true;

            // colDestinationLevel
            this.colDestinationLevel.FillWeight = 50F;
            this.colDestinationLevel.HeaderText = "سطح";
            this.colDestinationLevel.Name = "colDestinationLevel";
            this.colDestinationLevel.ReadOnly = true;

            // colDestinationParentCode
            this.colDestinationParentCode.FillWeight = 70F;
            this.colDestinationParentCode.HeaderText = "کد والد";
            this.colDestinationParentCode.Name = "colDestinationParentCode";
            this.colDestinationParentCode.ReadOnly = true;

            // colDestinationParentName
            this.colDestinationParentName.FillWeight = 115F;
            this.colDestinationParentName.HeaderText = "نام والد";
            this.colDestinationParentName.Name = "colDestinationParentName";
            this.colDestinationParentName.ReadOnly = true;

            // txtDestinationSearch
            this.txtDestinationSearch.Location = new Point(345, 24);
            this.txtDestinationSearch.Name = "txtDestinationSearch";
            this.txtDestinationSearch.Size = new Size(195, 22);
            this.txtDestinationSearch.TabIndex = 3;
            this.txtDestinationSearch.TextChanged += new EventHandler(this.txtDestinationSearch_TextChanged);

            // lblDestinationSearch
            this.lblDestinationSearch.AutoSize = true;
            this.lblDestinationSearch.Location = new Point(547, 28);
            this.lblDestinationSearch.Name = "lblDestinationSearch";
            this.lblDestinationSearch.Size = new Size(49, 14);
            this.lblDestinationSearch.TabIndex = 4;
            this.lblDestinationSearch.Text = "جستجو:";

            // btnTransferSelected
            this.btnTransferSelected.Enabled = false;
            this.btnTransferSelected.Font = new Font("Tahoma", 9F, FontStyle.Bold, GraphicsUnit.Point);
            this.btnTransferSelected.Location = new Point(910, 594);
            this.btnTransferSelected.Name = "btnTransferSelected";
            this.btnTransferSelected.Size = new Size(350, 36);
            this.btnTransferSelected.TabIndex = 10;
            this.btnTransferSelected.Text = "انتقال موارد انتخاب\u200Cشده به مقصد";
            this.btnTransferSelected.UseVisualStyleBackColor = true;
            this.btnTransferSelected.Click += new EventHandler(this.btnTransferSelected_Click);

            // btnRefreshData
            this.btnRefreshData.Location = new Point(750, 596);
            this.btnRefreshData.Name = "btnRefreshData";
            this.btnRefreshData.Size = new Size(150, 32);
            this.btnRefreshData.TabIndex = 11;
            this.btnRefreshData.Text = "بازخوانی اطلاعات";
            this.btnRefreshData.UseVisualStyleBackColor = true;
            this.btnRefreshData.Click += new EventHandler(this.btnRefreshData_Click);

            // lblCodingSummary
            this.lblCodingSummary.Location = new Point(20, 600);
            this.lblCodingSummary.Name = "lblCodingSummary";
            this.lblCodingSummary.Size = new Size(720, 24);
            this.lblCodingSummary.TabIndex = 12;
            this.lblCodingSummary.Text = "هنوز اطلاعاتی بارگذاری نشده است.";

            // lblReadyStatus
            this.lblReadyStatus.Location = new Point(20, 630);
            this.lblReadyStatus.Name = "lblReadyStatus";
            this.lblReadyStatus.Size = new Size(1240, 22);
            this.lblReadyStatus.TabIndex = 9;
            this.lblReadyStatus.Text = "ابتدا SQL Server، شرکت و سال مالی مبدأ و مقصد را انتخاب کنید.";

            // grpLog
            this.grpLog.Controls.Add(this.txtLog);
            this.grpLog.Location = new Point(20, 654);
            this.grpLog.Name = "grpLog";
            this.grpLog.Size = new Size(1240, 64);
            this.grpLog.TabIndex = 8;
            this.grpLog.TabStop = false;
            this.grpLog.Text = "گزارش";

            // txtLog
            this.txtLog.BackColor = SystemColors.Window;
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Location = new Point(3, 18);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Vertical;
            this.txtLog.Size = new Size(1234, 43);
            this.txtLog.TabIndex = 0;

            // MainForm
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(221, 235, 251);
            this.ClientSize = new Size(1280, 730);
            this.Controls.Add(this.grpLog);
            this.Controls.Add(this.lblReadyStatus);
            this.Controls.Add(this.btnTransferSelected);
            this.Controls.Add(this.btnRefreshData);
            this.Controls.Add(this.lblCodingSummary);
            this.Controls.Add(this.grpDestinationData);
            this.Controls.Add(this.grpSourceData);
            this.Controls.Add(this.grpWorkSelection);
            this.Controls.Add(this.grpDestination);
            this.Controls.Add(this.grpSource);
            this.Font = new Font("Tahoma", 9F);
            this.MinimumSize = new Size(1120, 700);
            this.Name = "MainForm";
            this.RightToLeft = RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ابزار مستقل انتقال اطلاعات باتیز";
            this.Load += new EventHandler(this.MainForm_Load);
            this.grpSource.ResumeLayout(false);
            this.grpSource.PerformLayout();
            this.grpDestination.ResumeLayout(false);
            this.grpDestination.PerformLayout();
            this.grpWorkSelection.ResumeLayout(false);
            this.grpWorkSelection.PerformLayout();
            this.grpSourceData.ResumeLayout(false);
            this.grpSourceData.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdSourceCoding)).EndInit();
            this.grpDestinationData.ResumeLayout(false);
            this.grpDestinationData.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grdDestinationCoding)).EndInit();
            this.grpLog.ResumeLayout(false);
            this.grpLog.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
