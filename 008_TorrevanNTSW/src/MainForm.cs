/*
 * Windows form that loads export lines of the chosen kind from SQL Server, applies locally stored
 * mappings, shows them in an editable grid, validates them and writes template-based export files
 * with a manifest. A constructor stores a copy of the connection settings; loading builds per-run
 * options from those settings and the form fields, fetches lines through SqlSource, applies
 * LocalMappings and binds the result. Validation fills invalidLines, which the row-formatting
 * handler reads to tint rows. Changing the kind throws away loaded lines and mappings, so data
 * must be loaded again before mappings can be saved.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Torrevan.NTSW.Properties;

namespace Torrevan.NTSW;

public sealed partial class MainForm : frmBase
{
    /// <summary>
    /// Replaced with a new list on each load or kind change rather than cleared; the grid is
    /// re-bound to the new instance.
    /// </summary>
    private System.ComponentModel.BindingList<ExportLine> lines = new();
    /// <summary>
    /// Filled by CheckLines and read by Grid_FormattingRow; cleared whenever lines is replaced so
    /// stale rows are not tinted.
    /// </summary>
    private readonly HashSet<ExportLine> invalidLines = new();
    /// <summary>
    /// Null until a live load succeeds; SaveMaps refuses to run while it is null.
    /// </summary>
    private LocalMappings? mappings;
    /// <summary>
    /// Set by DemoData and reset by a live load; it blocks saving mappings and gives exports a
    /// fixed demo batch name.
    /// </summary>
    private bool demo;
    private readonly string templates = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
    private ConnectionOptions? connectionSettings;

    public MainForm()
    {
        InitializeComponent();
        // Assumes PersianDate returns a "yyyy/MM/dd"-style string of at least 8 characters: the
        // first 4 give the year, and the first 8 plus "01" give the first day of the month.
        var now = FormatUtil.PersianDate(DateTime.Today);
        year.Text = now.Substring(0, 4);
        from.Text = now.Substring(0, 8) + "01";
        to.Text = now;
        kind.SelectedIndex = 0;
        monetaryUnit.SelectedIndex = 0;
    }

    internal MainForm(ConnectionOptions options) : this()
    {
        if (options == null) throw new ArgumentNullException(nameof(options));
        SetConnectionOptions(options);
    }

    /// <summary>
    /// Passes a null production database, which the next constructor replaces with the sales
    /// catalog.
    /// </summary>
    public MainForm(string salesConnectionString, Guid userGuid, int financialYear) : this(salesConnectionString, null, userGuid, financialYear) { }

    public MainForm(string salesConnectionString, string? productionDatabaseName, Guid userGuid, int financialYear) : this()
    {
        if (string.IsNullOrWhiteSpace(salesConnectionString)) throw new ArgumentException("Connection string is required.", nameof(salesConnectionString));
        // Throws on a malformed connection string; DataSource becomes the server and
        // InitialCatalog the sales database.
        var b = new SqlConnectionStringBuilder(salesConnectionString);
        SetConnectionOptions(new ConnectionOptions {
            Server = b.DataSource,
            SalesDatabase = b.InitialCatalog,
            ProductionDatabase = string.IsNullOrWhiteSpace(productionDatabaseName) ? b.InitialCatalog : productionDatabaseName,
            Integrated = b.IntegratedSecurity,
            Login = b.UserID,
            Password = b.Password,
            UserGuid = userGuid,
            FinancialYear = financialYear
        });
    }

    public MainForm(string serverName, string salesDatabase, string productionDatabase, bool integratedSecurity,
        string login, string password, Guid userGuid, int financialYear) : this()
    {
        SetConnectionOptions(new ConnectionOptions {
            Server = serverName, SalesDatabase = salesDatabase, ProductionDatabase = productionDatabase,
            Integrated = integratedSecurity, Login = login, Password = password, UserGuid = userGuid,
            FinancialYear = financialYear
        });
    }

    internal void SetConnectionOptions(ConnectionOptions options)
    {
        if (options == null) throw new ArgumentNullException(nameof(options));
        // Stores a field-by-field copy, so later changes to the caller's object do not reach the
        // stored settings.
        connectionSettings = new ConnectionOptions {
            Server = options.Server, SalesDatabase = options.SalesDatabase,
            ProductionDatabase = options.ProductionDatabase, Integrated = options.Integrated,
            Login = options.Login, Password = options.Password, UserGuid = options.UserGuid,
            FinancialYear = options.FinancialYear, From = options.From, To = options.To,
            RialFactor = options.RialFactor
        };
        // Only a year in 1300–1600 overrides the year box, the same range Options() enforces.
        if (options.FinancialYear is >= 1300 and <= 1600) year.Text = options.FinancialYear.ToString();
        if (!string.IsNullOrWhiteSpace(options.From)) from.Text = options.From!;
        if (!string.IsNullOrWhiteSpace(options.To)) to.Text = options.To!;
        // A factor of exactly 10 selects index 1; any other value falls back to index 0, and
        // Options() maps the index back to 10 or 1.
        monetaryUnit.SelectedIndex = options.RialFactor == 10m ? 1 : 0;
    }

    private void Grid_FormattingRow(object sender, RowLoadEventArgs e)
    {
        // Only data rows are tinted; Color.Empty resets a row, so rows fixed since the last
        // validation lose their tint.
        if (e.Row.RowType != RowType.Record) return;
        var row = e.Row.DataRow as ExportLine;
        e.Row.RowStyle.BackColor = row != null && invalidLines.Contains(row)
            ? System.Drawing.Color.FromArgb(255, 236, 235)
            : System.Drawing.Color.Empty;
    }

    private void Kind_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Columns shown and mappings both depend on the kind, so everything loaded for the old
        // kind is discarded.
        grid.DataSource = null;
        invalidLines.Clear();
        lines = new System.ComponentModel.BindingList<ExportLine>();
        mappings = null;
        FormatGrid();
    }

    private void BtnLoad_Click(object sender, EventArgs e) => LoadDocuments();
    private void BtnValidate_Click(object sender, EventArgs e) => CheckLines(true);
    private void BtnMappings_Click(object sender, EventArgs e) => SaveMaps();
    private void BtnExport_Click(object sender, EventArgs e) => Export();
    private void BtnDemo_Click(object sender, EventArgs e) => DemoData();

    /// <summary>
    /// Index 1 is Ownership and 2 is Production; any other index, including -1, means Retail.
    /// </summary>
    private ExportKind Kind => kind.SelectedIndex == 1 ? ExportKind.Ownership : kind.SelectedIndex == 2 ? ExportKind.Production : ExportKind.Retail;
    /// <summary>
    /// Builds fresh options on every call by combining the stored connection fields with the year,
    /// date range and monetary unit currently on the form; each check throws, and callers turn the
    /// exception into an error dialog.
    /// </summary>
    private ConnectionOptions Options()
    {
        if (connectionSettings == null) throw new InvalidOperationException("اطلاعات اتصال ارسال نشده است؛ فرم را با سازنده پارامتردار باز کنید.");
        if (connectionSettings.UserGuid == Guid.Empty) throw new ArgumentException("شناسه GuCode کاربر معتبر نیست.");
        if (!(int.TryParse(FormatUtil.Text(year.Text), out var currentYear) && currentYear is >= 1300 and <= 1600)) throw new ArgumentException("سال مالی نامعتبر است.");
        if (string.IsNullOrWhiteSpace(connectionSettings.Server) || string.IsNullOrWhiteSpace(connectionSettings.SalesDatabase))
            throw new ArgumentException("نام سرور یا بانک فروش در اطلاعات اتصال خالی است.");
        if (!connectionSettings.Integrated && string.IsNullOrWhiteSpace(connectionSettings.Login))
            throw new ArgumentException("نام کاربری SQL ارسال نشده است.");
        return new ConnectionOptions {
            Server = connectionSettings.Server, SalesDatabase = connectionSettings.SalesDatabase,
            ProductionDatabase = connectionSettings.ProductionDatabase,
            Integrated = connectionSettings.Integrated, Login = connectionSettings.Login,
            Password = connectionSettings.Password, UserGuid = connectionSettings.UserGuid,
            FinancialYear = currentYear, From = from.Text.Trim(), To = to.Text.Trim(),
            RialFactor = monetaryUnit.SelectedIndex == 1 ? 10m : 1m
        };
    }

    private void LoadDocuments()
    {
        try
        {
            Cursor = Cursors.WaitCursor;
            // Lets the wait cursor appear before the blocking database calls.
            Application.DoEvents();
            var o = Options();
            var source = SqlSource.Load(o, Kind);
            // Mappings are opened with the same options and given the loaded lines before those
            // lines are bound to the grid.
            mappings = LocalMappings.Open(o);
            mappings.Apply(source, Kind);
            demo = false;
            SetLines(source);
        }
        catch (Exception ex) { ShowError(ex); }
        finally { Cursor = Cursors.Default; }
    }

    private void SetLines(IEnumerable<ExportLine> source)
    {
        lines = new System.ComponentModel.BindingList<ExportLine>(source.ToList());
        invalidLines.Clear();
        grid.DataSource = lines;
        FormatGrid();
    }

    private void FormatGrid()
    {
        // The grid has no root table until a data source is set, so there are no columns to adjust
        // yet.
        if (grid.RootTable == null) return;
        var fields = new[] { "RoleCode", "TransportStatus", "DestinationPost", "WaybillNo", "WaybillDate", "WaybillSerial", "ExchangeContractNo" };
        var pricing = new[] { "UnitPrice", "Discount", "Extra", "Tax", "BuyerName", "BuyerMobile", "BuyerNationalId" };
        foreach (GridEXColumn c in grid.RootTable.Columns)
        {
            // Waybill and role columns appear only for Ownership; Production also hides pricing
            // and buyer columns. For example, Retail hides WaybillNo but shows UnitPrice.
            var hidden = Kind != ExportKind.Ownership && fields.Contains(c.Key);
            if (Kind == ExportKind.Production && pricing.Contains(c.Key)) hidden = true;
            c.Visible = !hidden;
        }
    }

    /// <summary>
    /// Returns true only when no per-line or cross-line error is found; display decides whether the
    /// report is shown.
    /// </summary>
    private bool CheckLines(bool display)
    {
        // Commits pending grid edits first; if that fails, it returns false silently and leaves
        // invalidLines unchanged.
        try { grid.UpdateData(); } catch { return false; }
        var errors = 0; var report = new StringBuilder();
        invalidLines.Clear();
        foreach (var l in lines)
        {
            var e = FormatUtil.Validate(l, Kind);
            if (e.Count > 0)
            {
                invalidLines.Add(l);
                errors++;
                // Every error is counted, but only the first 15 are written to the report.
                if (errors <= 15) report.AppendLine($"{l.DocumentNo} / {l.ProductName} : {string.Join("؛ ", e)}");
            }
        }
        // Re-runs row formatting so the new invalidLines set is reflected.
        grid.Refresh();
        var docs = lines.ToList();
        // Each document whose lines disagree on warehouse, date, number, origin post or buyer ID,
        // or repeat a commodity code, adds one error. In the demo data, DEMO-001 passes because
        // its two lines share a warehouse and have different codes.
        foreach (var doc in docs.GroupBy(l => l.DocumentId))
        {
            if (doc.Select(l => l.WarehouseId).Distinct().Count() > 1
                || doc.GroupBy(l => FormatUtil.Text(l.CommodityCode)).Any(x => x.Count() > 1)
                || doc.Select(l => l.DocumentDate).Distinct().Count() > 1
                || doc.Select(l => l.DocumentNo).Distinct().Count() > 1
                || doc.Select(l => FormatUtil.Text(l.OriginPost)).Distinct().Count() > 1
                || doc.Select(l => FormatUtil.Text(l.BuyerNationalId)).Distinct().Count() > 1)
            {
                errors++; if (errors <= 15) report.AppendLine($"تکرار شناسه کالا یا چندانباره بودن در فاکتور {doc.First().DocumentNo}");
            }
        }
        // Across all documents, a product must keep a single normalized commodity code; lines with
        // an empty ProductId are skipped.
        foreach (var productGroups in docs.Where(l => l.ProductId != Guid.Empty).GroupBy(l => l.ProductId))
            if (productGroups.Select(l => FormatUtil.Text(l.CommodityCode)).Distinct().Count() > 1)
            { errors++; if (errors <= 15) report.AppendLine($"شناسه‌های متفاوت برای کالای {productGroups.First().ProductName}"); }
        // Across all documents, a warehouse must map to a single origin post code.
        foreach (var wh in docs.Where(l => l.WarehouseId != Guid.Empty).GroupBy(l => l.WarehouseId))
        {
            if (wh.Select(l => FormatUtil.Text(l.OriginPost)).Distinct().Count() > 1)
            { errors++; if (errors <= 15) report.AppendLine("کد پستی متفاوت برای انبار مشترک در اسناد وجود دارد."); }
        }
        if (display)
            MessageBox.Show(errors == 0
                ? "خطای الزامی شناسایی نشد. شناسه‌ها، نقش و مبالغ را با سامانه تطبیق دهید."
                : report.ToString(), "اعتبارسنجی", MessageBoxButtons.OK,
                errors == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        return errors == 0;
    }

    private void SaveMaps()
    {
        if (demo) { MessageBox.Show("اطلاعات نمایشی در نگاشت‌ها ذخیره نمی‌شوند."); return; }
        if (mappings == null || lines.Count == 0) { MessageBox.Show("ابتدا داده‌ها را دریافت کنید."); return; }
        // Grid edits are committed so the saved mappings include values typed but not yet
        // committed.
        try { grid.UpdateData(); mappings.Save(lines); }
        catch (Exception ex) { ShowError(ex); }
    }

    private void Export()
    {
        try
        {
            if (lines.Count == 0) { MessageBox.Show("داده‌ای برای خروجی موجود نیست."); return; }
            // Export stops when validation fails; the report has already been shown.
            if (!CheckLines(true)) return;
            if (!Directory.Exists(templates)) throw new DirectoryNotFoundException("قالب‌های xlsm در پوشه Templates نیستند: " + templates);
            if (folderExport.ShowDialog(this) != DialogResult.OK) return;
            // Demo exports use a fixed batch name, so a later demo export to the same folder
            // overwrites the earlier manifest.
            var batch = demo ? "DEMO_DO_NOT_UPLOAD" : "Torrevan_NTSW_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            var files = TemplateExporter.Write(templates, folderExport.SelectedPath, Kind, lines, batch);
            var manifest = Path.Combine(folderExport.SelectedPath, batch + "_Manifest.txt");
            // The manifest holds header fields and counts, then one line per written file, then
            // one line per distinct document ID and number pair.
            File.WriteAllLines(manifest, new[] {
                "Torrevan NTSW export, status=GENERATED_NOT_UPLOADED",
                "Mode=" + (demo ? "DEMO" : "LIVE"),
                "Kind=" + Kind,
                "Generated=" + DateTime.Now.ToString("s"),
                "FileCount=" + files.Count,
                "DocumentCount=" + lines.Select(l => l.DocumentId).Distinct().Count()
            }.Concat(files.Select(p => "File=" + Path.GetFileName(p)))
             .Concat(lines.Select(l => "Document=" + l.DocumentId.ToString("D") + "|" + l.DocumentNo).Distinct()), Encoding.UTF8);
            MessageBox.Show("خروجی تولید شد:\n" + string.Join("\n", files.Select(Path.GetFileName)) + "\n\nاین فایل‌ها هنوز در سامانه جامع تجارت اعتبارسنجی نشده‌اند." + (demo ? "\nنمونه نمایشی است؛ آپلود نکنید." : ""), "موفق", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex) { ShowError(ex); }
    }

    private void DemoData()
    {
        demo = true;
        var p1 = Guid.NewGuid();
        var p2 = Guid.NewGuid();
        var rows = new List<ExportLine>();
        // Three rows: rows 0 and 1 belong to document p1 and row 2 to p2, with quantities 1, 2 and
        // 3.
        for (var i = 0; i < 3; i++)
            rows.Add(new ExportLine
            {
                DocumentId = i == 2 ? p2 : p1, DocumentNo = i == 2 ? "DEMO-002" : "DEMO-001", DocumentDate = "1405/07/20",
                WarehouseId = Guid.NewGuid(), ProductId = Guid.NewGuid(), ProductName = "کالای نمایشی " + i,
                OriginalUnit = "عدد", CommodityCode = "123456789012" + i, Quantity = i + 1, UnitPrice = 100_000,
                Discount = 1_000, Extra = 0, Tax = 10_000, OriginPost = "1234567890", DestinationPost = "1234567890", BuyerNationalId = "1234567890",
                BuyerName = "مشتری نمونه", BuyerMobile = "09121234567", TransportStatus = "بدون بارنامه",
                RoleCode = "251", Description = "اطلاعات صرفاً نمایشی"
            });
        // Each row got its own warehouse, so without this shared warehouse DEMO-001 would fail the
        // single-warehouse check.
        rows[1].WarehouseId = rows[0].WarehouseId;
        SetLines(rows);
    }

    /// <summary>
    /// Shows the full exception text, including the stack trace, rather than only the message.
    /// </summary>
    private void ShowError(Exception ex) => MessageBox.Show(ex.ToString(), "خطای برنامه آزمایشی جامع تجارت", MessageBoxButtons.OK, MessageBoxIcon.Error);
}
