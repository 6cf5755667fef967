/*
 * Hosts the transfer workspace that copies data from a source SQL Server database into a
 * destination database, one subsystem at a time. The form keeps one service object per subsystem
 * and, for each kind of data, a source item list, a destination item list and a set of selected
 * row ids. The constructor parses an optional host connection string first, then builds the
 * designer controls and collapses each endpoint panel to company and year combos plus a settings
 * button. The settings dialog result feeds the stored profile, the discovered company catalog and
 * the ready state. Group transfer opens only when both sides are valid, distinct and fully
 * selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GalleLio.Core;
using GalleLio.Data;

namespace GalleLio.Win
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// One service instance per subsystem. Each is created with the form and, being readonly,
        /// is never replaced, so all loads and transfers for the form's lifetime go through the
        /// same object.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        private readonly TorrevanCatalogService catalogService = new TorrevanCatalogService();
        private readonly AccountingCodingTransferService codingTransferService = new AccountingCodingTransferService();
        private readonly AccountingMasterDataService accountingMasterDataService = new AccountingMasterDataService();
        private readonly ManualAccountingDocumentService manualDocumentService = new ManualAccountingDocumentService();
        private readonly InventoryMasterDataService inventoryMasterDataService = new InventoryMasterDataService();
        private readonly InventoryReceiptTransferService inventoryReceiptTransferService = new InventoryReceiptTransferService();
        private readonly InventoryIssueTransferService inventoryIssueTransferService = new InventoryIssueTransferService();
        private readonly InventoryOperationTransferService inventoryOperationTransferService = new InventoryOperationTransferService();
        private readonly SalesMasterDataService salesMasterDataService = new SalesMasterDataService();
        private readonly SalesOperationTransferService salesOperationTransferService = new SalesOperationTransferService();
        /// <summary>
        /// Profile parsed from the connection string given to the constructor. It is null when the
        /// form was built without one, for example through the parameterless constructor.
        /// </summary>
        private readonly ConnectionProfile hostFallbackProfile;
        private readonly ConnectionProfileStore profileStore = new ConnectionProfileStore();
        /// <summary>
        /// Starts as an empty container rather than null, so btnSourceSettings_Click can read
        /// loadedProfiles.Source directly. Source itself may still be null, and that case is
        /// checked where it is read.
        /// </summary>
        private SavedConnectionProfiles loadedProfiles = new SavedConnectionProfiles();

        private bool initializingConnections;
        /// <summary>
        /// Set to true once the user accepts the source settings dialog.
        /// </summary>
        private bool persistSourceProfile;
        private bool persistDestinationProfile;
        /// <summary>
        /// These two flags are part of the gate in btnOpenRangeTransfer_Click: group transfer is
        /// refused unless both are true.
        /// </summary>
        private bool sourceConnectionIsValid;
        private bool destinationConnectionIsValid;
        private bool suppressSelectionEvents;
        private bool suppressGridEvents;
        /// <summary>
        /// Company and financial-year catalog for each side. The source catalog is replaced by
        /// whatever the settings dialog discovered. It may be null, which the log message and the
        /// range transfer guard both allow for.
        /// </summary>
        private TorrevanCatalogDiscoveryResult sourceCatalog;
        private TorrevanCatalogDiscoveryResult destinationCatalog;
        /// <summary>
        /// These two buttons are not built by the designer. ConfigureCompactEndpointUi creates them
        /// and adds them to the source and destination groups.
        /// </summary>
        private Button btnSourceSettings;
        private Button btnDestinationSettings;
        private GroupBox grpSource;
        private GroupBox grpDestination;
        private Label lblSourceServer;
        private Label lblSourceAuth;
        private Label lblSourceUser;
        private Label lblSourcePassword;
        private TextBox txtSourceServer;
        private ComboBox cmbSourceAuth;
        private TextBox txtSourceUser;
        private TextBox txtSourcePassword;
        private Button btnTestSource;
        private Label lblSourceStatus;
        private Label lblSourceCompany;
        private ComboBox cmbSourceCompany;
        private Label lblSourceYear;
        private ComboBox cmbSourceYear;
        private Label lblSourceDatabaseCaption;
        private Label lblSourceDatabaseValue;
        private Label lblDestinationServer;
        private Label lblDestinationAuth;
        private Label lblDestinationUser;
        private Label lblDestinationPassword;
        private TextBox txtDestinationServer;
        private ComboBox cmbDestinationAuth;
        private TextBox txtDestinationUser;
        private TextBox txtDestinationPassword;
        private Button btnTestDestination;
        private Label lblDestinationStatus;
        private Label lblDestinationCompany;
        private ComboBox cmbDestinationCompany;
        private Label lblDestinationYear;
        private ComboBox cmbDestinationYear;
        private Label lblDestinationDatabaseCaption;
        private Label lblDestinationDatabaseValue;
        private Button btnOpenRangeTransfer;
        private GroupBox grpWorkSelection;
        private Label lblSubsystem;
        private ComboBox cmbSubsystem;
        private Label lblInformation;
        private ComboBox cmbInformation;
        private Label lblDetailGroup;
        private ComboBox cmbDetailGroup;
        private Button btnLoadData;
        private Label lblWorkStatus;
        private GroupBox grpSourceData;
        private TextBox txtSourceSearch;
        private Label lblSourceSearch;
        private Button btnSelectVisible;
        private Button btnClearCodingSelection;
        private DataGridView grdSourceCoding;
        private DataGridViewCheckBoxColumn colSourceSelect;
        private DataGridViewTextBoxColumn colSourceStatus;
        private DataGridViewTextBoxColumn colSourceCode;
        private DataGridViewTextBoxColumn colSourceName;
        private DataGridViewTextBoxColumn colSourceLevel;
        private DataGridViewTextBoxColumn colSourceParentCode;
        private DataGridViewTextBoxColumn colSourceParentName;
        private GroupBox grpDestinationData;
        private TextBox txtDestinationSearch;
        private Label lblDestinationSearch;
        private DataGridView grdDestinationCoding;
        private DataGridViewTextBoxColumn colDestinationCode;
        private DataGridViewTextBoxColumn colDestinationName;
        private DataGridViewTextBoxColumn colDestinationLevel;
        private DataGridViewTextBoxColumn colDestinationParentCode;
        private DataGridViewTextBoxColumn colDestinationParentName;
        private Button btnTransferSelected;
        private Button btnRefreshData;
        private Label lblCodingSummary;
        private Label lblReadyStatus;
        private GroupBox grpLog;
        private TextBox txtLog;
        /// <summary>
        /// Each data kind follows the same pattern: a source list, a destination list and a HashSet
        /// of selected Guids. Because it is a set, marking the same row twice still stores its id
        /// once.
        /// </summary>
        private List<CodingAccountItem> sourceCodingItems = new List<CodingAccountItem>();
        private List<CodingAccountItem> destinationCodingItems = new List<CodingAccountItem>();
        private readonly HashSet<Guid> selectedCodingIds = new HashSet<Guid>();
        private List<DetailGroupItem> sourceDetailGroupItems = new List<DetailGroupItem>();
        private List<DetailGroupItem> destinationDetailGroupItems = new List<DetailGroupItem>();
        private List<SubDetailItem> sourceSubDetailItems = new List<SubDetailItem>();
        private List<SubDetailItem> destinationSubDetailItems = new List<SubDetailItem>();
        private readonly HashSet<Guid> selectedDetailGroupIds = new HashSet<Guid>();
        private readonly HashSet<Guid> selectedSubDetailIds = new HashSet<Guid>();
        private List<ManualAccountingDocumentItem> sourceManualDocumentItems = new List<ManualAccountingDocumentItem>();
        private List<ManualAccountingDocumentItem> destinationManualDocumentItems = new List<ManualAccountingDocumentItem>();
        private readonly HashSet<Guid> selectedManualDocumentIds = new HashSet<Guid>();
        private List<InventoryMasterItem> sourceInventoryItems = new List<InventoryMasterItem>();
        private List<InventoryMasterItem> destinationInventoryItems = new List<InventoryMasterItem>();
        private readonly HashSet<Guid> selectedInventoryIds = new HashSet<Guid>();
        private List<InventoryReceiptItem> sourceInventoryReceiptItems = new List<InventoryReceiptItem>();
        private List<InventoryReceiptItem> destinationInventoryReceiptItems = new List<InventoryReceiptItem>();
        private readonly HashSet<Guid> selectedInventoryReceiptIds = new HashSet<Guid>();
        private List<InventoryIssueItem> sourceInventoryIssueItems = new List<InventoryIssueItem>();
        private List<InventoryIssueItem> destinationInventoryIssueItems = new List<InventoryIssueItem>();
        private readonly HashSet<Guid> selectedInventoryIssueIds = new HashSet<Guid>();
        private List<InventoryOperationItem> sourceInventoryOperationItems = new List<InventoryOperationItem>();
        private List<InventoryOperationItem> destinationInventoryOperationItems = new List<InventoryOperationItem>();
        private readonly HashSet<Guid> selectedInventoryOperationIds = new HashSet<Guid>();
        /// <summary>
        /// These fields record which kind is active within a subsystem. The initializers are only
        /// the starting values before the user picks another kind.
        /// </summary>
        private InventoryOperationKind currentInventoryOperationKind = InventoryOperationKind.WarehouseTransfer;
        private InventoryMasterKind currentInventoryKind = InventoryMasterKind.Kala;
        private List<SalesMasterItem> sourceSalesMasterItems = new List<SalesMasterItem>();
        private List<SalesMasterItem> destinationSalesMasterItems = new List<SalesMasterItem>();
        private readonly HashSet<Guid> selectedSalesMasterIds = new HashSet<Guid>();
        private SalesMasterKind currentSalesMasterKind = SalesMasterKind.Service;
        private List<SalesOperationItem> sourceSalesOperationItems = new List<SalesOperationItem>();
        private List<SalesOperationItem> destinationSalesOperationItems = new List<SalesOperationItem>();
        private readonly HashSet<Guid> selectedSalesOperationIds = new HashSet<Guid>();
        private SalesOperationKind currentSalesOperationKind = SalesOperationKind.SaleFactor;
        private readonly TreasuryMasterDataService treasuryMasterDataService = new TreasuryMasterDataService();
        private readonly TreasuryOperationTransferService treasuryOperationTransferService = new TreasuryOperationTransferService();
        private List<TreasuryMasterItem> sourceTreasuryMasterItems = new List<TreasuryMasterItem>();
        private List<TreasuryMasterItem> destinationTreasuryMasterItems = new List<TreasuryMasterItem>();
        private readonly HashSet<Guid> selectedTreasuryMasterIds = new HashSet<Guid>();
        private TreasuryMasterKind currentTreasuryMasterKind = TreasuryMasterKind.CurrentAccount;
        private List<TreasuryOperationItem> sourceTreasuryOperationItems = new List<TreasuryOperationItem>();
        private List<TreasuryOperationItem> destinationTreasuryOperationItems = new List<TreasuryOperationItem>();
        private readonly HashSet<Guid> selectedTreasuryOperationIds = new HashSet<Guid>();
        private TreasuryOperationKind currentTreasuryOperationKind = TreasuryOperationKind.Payment;
        private readonly FixedAssetTransferService fixedAssetTransferService = new FixedAssetTransferService();
        private List<FixedAssetMasterItem> sourceFixedAssetMasterItems = new List<FixedAssetMasterItem>();
        private List<FixedAssetMasterItem> destinationFixedAssetMasterItems = new List<FixedAssetMasterItem>();
        private readonly HashSet<Guid> selectedFixedAssetMasterIds = new HashSet<Guid>();
        private FixedAssetMasterKind currentFixedAssetMasterKind = FixedAssetMasterKind.ChattelsInfo;
        private List<FixedAssetOperationItem> sourceFixedAssetOperationItems = new List<FixedAssetOperationItem>();
        private List<FixedAssetOperationItem> destinationFixedAssetOperationItems = new List<FixedAssetOperationItem>();
        private readonly HashSet<Guid> selectedFixedAssetOperationIds = new HashSet<Guid>();
        private FixedAssetOperationKind currentFixedAssetOperationKind = FixedAssetOperationKind.Receipt;
        private readonly PayrollTransferService payrollTransferService = new PayrollTransferService();
        private List<PayrollMasterItem> sourcePayrollMasterItems = new List<PayrollMasterItem>();
        private List<PayrollMasterItem> destinationPayrollMasterItems = new List<PayrollMasterItem>();
        private readonly HashSet<Guid> selectedPayrollMasterIds = new HashSet<Guid>();
        private PayrollMasterKind currentPayrollMasterKind = PayrollMasterKind.Employee;
        private List<PayrollOperationItem> sourcePayrollOperationItems = new List<PayrollOperationItem>();
        private List<PayrollOperationItem> destinationPayrollOperationItems = new List<PayrollOperationItem>();
        private readonly HashSet<Guid> selectedPayrollOperationIds = new HashSet<Guid>();
        private PayrollOperationKind currentPayrollOperationKind = PayrollOperationKind.MonthlyFunction;
        private readonly ProductionTransferService productionTransferService = new ProductionTransferService();
        private List<ProductionMasterItem> sourceProductionMasterItems = new List<ProductionMasterItem>();
        private List<ProductionMasterItem> destinationProductionMasterItems = new List<ProductionMasterItem>();
        private readonly HashSet<Guid> selectedProductionMasterIds = new HashSet<Guid>();
        private ProductionMasterKind currentProductionMasterKind = ProductionMasterKind.WorkStation;
        private List<ProductionOperationItem> sourceProductionOperationItems = new List<ProductionOperationItem>();
        private List<ProductionOperationItem> destinationProductionOperationItems = new List<ProductionOperationItem>();
        private readonly HashSet<Guid> selectedProductionOperationIds = new HashSet<Guid>();
        private ProductionOperationKind currentProductionOperationKind = ProductionOperationKind.OrderPlanning;
        private readonly ForeignPurchaseTransferService foreignPurchaseTransferService =
            new ForeignPurchaseTransferService();
        private List<ForeignPurchaseMasterItem> sourceForeignPurchaseMasterItems = new List<ForeignPurchaseMasterItem>();
        private List<ForeignPurchaseMasterItem> destinationForeignPurchaseMasterItems = new List<ForeignPurchaseMasterItem>();
        private readonly HashSet<Guid> selectedForeignPurchaseMasterIds = new HashSet<Guid>();
        private ForeignPurchaseMasterKind currentForeignPurchaseMasterKind = ForeignPurchaseMasterKind.Cost;
        private List<ForeignPurchaseOperationItem> sourceForeignPurchaseOperationItems = new List<ForeignPurchaseOperationItem>();
        private List<ForeignPurchaseOperationItem> destinationForeignPurchaseOperationItems = new List<ForeignPurchaseOperationItem>();
        private readonly HashSet<Guid> selectedForeignPurchaseOperationIds = new HashSet<Guid>();
        private ForeignPurchaseOperationKind currentForeignPurchaseOperationKind = ForeignPurchaseOperationKind.Proforma;
        private readonly DestinationCleanupService destinationCleanupService = new DestinationCleanupService();
        private IContainer components = null;

        /// <summary>
        /// The order matters here. The host string is parsed before any control exists, so a
        /// malformed string throws an ArgumentException before the UI is built.
        /// ConfigureCompactEndpointUi must follow InitializeComponent because it hides and moves
        /// designer-created controls. Runtime state is initialized last, after the closing handler
        /// is attached.
        /// </summary>
        public MainForm(string connectionString)
        {
            hostFallbackProfile = ParseHostConnectionString(connectionString);
            InitializeComponent();
            ConfigureCompactEndpointUi();
            InitializeBatchCleanupUi();
            FormClosing += MainForm_FormClosing;
            InitializeRuntimeState();
        }

        /// <summary>
        /// Passing null makes ParseHostConnectionString return null, so the form runs without a
        /// host fallback profile.
        /// </summary>
        public MainForm() : this(null)
        {
        }

        /// <summary>
        /// Turns a connection string into a ConnectionProfile. A null or blank string returns null
        /// instead of failing. A string the builder cannot parse, a missing data source, or a
        /// SQL-login string without a user id each throws ArgumentException naming the
        /// connectionString parameter. Example: "Server=srv;User ID=u;Password=p" gives server srv,
        /// SqlServer mode, user u, password p and an empty database name, because the builder
        /// reports an unset Initial Catalog as an empty string.
        /// </summary>
        internal static ConnectionProfile ParseHostConnectionString(string connectionString)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) return null;
            SqlConnectionStringBuilder builder;
            // The builder's own ArgumentException is rethrown with a localized message and the
            // parameter name, and the original is kept as the inner exception.
            try { builder = new SqlConnectionStringBuilder(connectionString); }
            catch (ArgumentException ex) { throw new ArgumentException("Connection String ارسالی به فرم انتقال معتبر نیست: " + ex.Message, "connectionString", ex); }
            if (string.IsNullOrWhiteSpace(builder.DataSource)) throw new ArgumentException("Connection String ارسالی، نام SQL Server ندارد.", "connectionString");
            // The user id is required only for SQL Server authentication, and only the user id is
            // checked; an empty password is accepted.
            if (!builder.IntegratedSecurity && string.IsNullOrWhiteSpace(builder.UserID)) throw new ArgumentException("Connection String ارسالی، نام کاربری SQL Server ندارد.", "connectionString");
            // With integrated security, the user name and password are forced to empty even if the
            // string carried them, so a Windows-mode profile never holds SQL credentials.
            return new ConnectionProfile
            {
                ServerName = builder.DataSource,
                DatabaseName = builder.InitialCatalog,
                AuthenticationMode = builder.IntegratedSecurity ? SqlAuthenticationMode.Windows : SqlAuthenticationMode.SqlServer,
                UserName = builder.IntegratedSecurity ? string.Empty : builder.UserID,
                Password = builder.IntegratedSecurity ? string.Empty : builder.Password
            };
        }

        /// <summary>
        /// Shrinks each endpoint group to one row. The per-field server, authentication, user,
        /// password, test, status and database controls are hidden, not removed. They stay on the
        /// form, and ApplyProfile still writes the accepted settings into those hidden fields.
        /// </summary>
        private void ConfigureCompactEndpointUi()
        {
            Control[] oldSource = {
                lblSourceServer, txtSourceServer, lblSourceAuth, cmbSourceAuth, lblSourceUser,
                txtSourceUser, lblSourcePassword, txtSourcePassword, btnTestSource, lblSourceStatus,
                lblSourceDatabaseCaption, lblSourceDatabaseValue
            };
            Control[] oldDestination = {
                lblDestinationServer, txtDestinationServer, lblDestinationAuth, cmbDestinationAuth, lblDestinationUser,
                txtDestinationUser, lblDestinationPassword, txtDestinationPassword, btnTestDestination, lblDestinationStatus,
                lblDestinationDatabaseCaption, lblDestinationDatabaseValue
            };
            foreach (Control control in oldSource) control.Visible = false;
            foreach (Control control in oldDestination) control.Visible = false;

            // Each group is cut to 78 pixels high, and the company and year controls are laid out
            // right to left along one row: company label at x=540, company combo at 330, year
            // label at 258, and the year combo spanning 105 to 245. This leaves x=20 to 95 free
            // for the settings button.
            grpSource.Height = 78;
            grpDestination.Height = 78;
            lblSourceCompany.Location = new Point(540, 32);
            cmbSourceCompany.Location = new Point(330, 27);
            lblSourceYear.Location = new Point(258, 32);
            cmbSourceYear.Location = new Point(105, 27);
            cmbSourceYear.Size = new Size(140, 22);
            lblDestinationCompany.Location = new Point(540, 32);
            cmbDestinationCompany.Location = new Point(330, 27);
            lblDestinationYear.Location = new Point(258, 32);
            cmbDestinationYear.Location = new Point(105, 27);
            cmbDestinationYear.Size = new Size(140, 22);

            // Two separate Button instances with identical layout, because one control can belong
            // to only one parent group.
            btnSourceSettings = new Button
            {
                Text = "تنظیمات",
                Location = new Point(20, 24),
                Size = new Size(75, 28)
            };
            btnDestinationSettings = new Button
            {
                Text = "تنظیمات",
                Location = new Point(20, 24),
                Size = new Size(75, 28)
            };
            btnSourceSettings.Click += btnSourceSettings_Click;
            btnDestinationSettings.Click += btnDestinationSettings_Click;
            grpSource.Controls.Add(btnSourceSettings);
            grpDestination.Controls.Add(btnDestinationSettings);

            // Restacks the lower panels to fit the shorter endpoint groups. The data grids start
            // at y=194 and are 300 high, so they end at 494. The summary, refresh and transfer
            // controls sit around 500, the ready label at 540, and the 66-high log group at 562,
            // which ends at 628 inside the 642-high client area.
            grpWorkSelection.Location = new Point(grpWorkSelection.Left, 96);
            grpSourceData.Location = new Point(grpSourceData.Left, 194);
            grpDestinationData.Location = new Point(grpDestinationData.Left, 194);
            grpSourceData.Height = 300;
            grpDestinationData.Height = 300;
            lblCodingSummary.Location = new Point(lblCodingSummary.Left, 504);
            btnRefreshData.Location = new Point(btnRefreshData.Left, 500);
            btnTransferSelected.Location = new Point(btnTransferSelected.Left, 498);
            lblReadyStatus.Location = new Point(lblReadyStatus.Left, 540);
            grpLog.Location = new Point(grpLog.Left, 562);
            grpLog.Height = 66;
            MinimumSize = new Size(1120, 660);
            ClientSize = new Size(1280, 642);
        }

        /// <summary>
        /// Opens the source connection dialog. On cancel, nothing changes. On OK, the accepted
        /// profile is copied into the hidden source fields and marked for saving, and the dialog's
        /// discovery result becomes the source catalog. Companies are then repopulated, the
        /// selection is validated, profiles are saved, readiness is recomputed and a log line is
        /// written, in that order.
        /// </summary>
        private void btnSourceSettings_Click(object sender, EventArgs e)
        {
            // The database to preselect comes from the selected year option. If no year option is
            // selected, or its database name is null, the saved source profile's database is used
            // instead, and an empty string if there is no saved source profile either.
            string selectedSourceDatabase = (cmbSourceYear.SelectedItem as TorrevanFinancialYearOption)?.DatabaseName
                ?? (loadedProfiles.Source == null ? string.Empty : loadedProfiles.Source.DatabaseName);
            using (var settingsForm = new ConnectionSettingsForm("تنظیمات اتصال مبدأ", BuildSourceServerProfile(), selectedSourceDatabase))
            {
                if (settingsForm.ShowDialog(this) != DialogResult.OK) return;
                ApplyProfile(settingsForm.ServerProfile, txtSourceServer, cmbSourceAuth, txtSourceUser, txtSourcePassword);
                persistSourceProfile = true;
                sourceCatalog = settingsForm.DiscoveryResult;
                // The previously chosen database is passed back in, so the repopulated company and
                // year combos can try to keep the same selection after the catalog changes.
                PopulateSourceCompanies(selectedSourceDatabase);
                ValidateSourceSelection(true);
                SaveConnectionProfilesSafe();
                UpdateReadyState();
                // The company count falls back to 0 when the dialog returned no discovery result.
                // It is formatted with N0, so 1234 companies log as "1,234" under an en-US
                // culture.
                AppendLog("مبدأ: تنظیمات اتصال تأیید شد و " + (sourceCatalog == null ? 0 : sourceCatalog.Companies.Count).ToString("N0") + " شرکت دریافت شد.");
            }
        }

        /// <summary>
        /// Opens the group (range) transfer dialog, but only after two guards. The first requires
        /// both connections to be valid, the two sides to be different databases and both catalogs
        /// to be loaded. The second requires a company and a financial year to be selected on both
        /// sides. Either failure shows a warning and returns.
        /// </summary>
        private void btnOpenRangeTransfer_Click(object sender, EventArgs e)
        {
            if (!sourceConnectionIsValid || !destinationConnectionIsValid || IsSameDatabase() || sourceCatalog == null || destinationCatalog == null)
            {
                MessageBox.Show(this, "ابتدا اتصالات SQL Server، شرکت و سال مالی معتبر و متفاوت را در همین فرم انتخاب کنید.", "انتقال گروهی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            var sourceCompany = cmbSourceCompany.SelectedItem as TorrevanCompanyOption;
            var destinationCompany = cmbDestinationCompany.SelectedItem as TorrevanCompanyOption;
            var sourceYear = cmbSourceYear.SelectedItem as TorrevanFinancialYearOption;
            var destinationYear = cmbDestinationYear.SelectedItem as TorrevanFinancialYearOption;
            if (sourceCompany == null || destinationCompany == null || sourceYear == null || destinationYear == null)
            {
                MessageBox.Show(this, "شرکت و سال مالی هر دو طرف باید انتخاب شده باشند.", "انتقال گروهی", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The dialog receives both catalogs' company lists, both server profiles, and the
            // chosen company ids and financial years. Its result is ignored, and the using block
            // disposes the dialog once it closes.
            using (var rangeForm = new RangeTransferForm(sourceCatalog.Companies, destinationCatalog.Companies, BuildSourceServerProfile(), BuildDestinationServerProfile(), sourceCompany.CompanyId, destinationCompany.CompanyId, sourceYear.FinancialYear, destinationYear.FinancialYear))
            {
                rangeForm.ShowDialog(this);
            }
        }
    }
}
