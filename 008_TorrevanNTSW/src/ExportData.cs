/*
 * Reads finished sale invoices or production records for one user and financial year from SQL
 * Server and turns each result row into an ExportLine. SqlSource.Load checks the options, builds
 * the connection string from ConnectionOptions, picks the sale or production query, and maps each
 * reader row through the FormatUtil converters. Money is scaled by RialFactor, and rows with one
 * fixed unit name have their quantity and price rescaled by 1000. FormatUtil converts dates
 * between Persian-calendar strings and DateTime, and folds Persian and Arabic-Indic digits to
 * ASCII. FormatUtil.Validate then returns every rule a loaded line breaks as a message list, with
 * extra rules for ExportKind.Ownership.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Janus.Data;
using Janus.Windows.GridEX;

namespace Torrevan.NTSW
{
/// <summary>
/// One exported line per sale invoice detail row or per production record. DisplayName supplies
/// column captions, and Browsable(false) hides the id and flag properties from components that
/// honor these attributes.
/// </summary>
public sealed class ExportLine
{
    [Browsable(false)]
    public Guid DocumentId { get; set; }

    [Browsable(false)]
    public Guid WarehouseId { get; set; }

    [Browsable(false)]
    public Guid ProductId { get; set; }

    [Browsable(false)]
    public Guid CustomerId { get; set; }

    /// <summary>
    /// Taken from the detail RowId for sales. Production rows leave it at 0.
    /// </summary>
    [Browsable(false)]
    public int RowNumber { get; set; }

    [DisplayName("شماره سند")]
    public string DocumentNo { get; set; }

    [DisplayName("تاریخ سند")]
    public string DocumentDate { get; set; }

    [DisplayName("نام کالا")]
    public string ProductName { get; set; }

    [DisplayName("واحد مبدأ")]
    public string OriginalUnit { get; set; }

    [DisplayName("شناسه جامع تجارت")]
    public string CommodityCode { get; set; }

    [DisplayName("مقدار")]
    public decimal Quantity { get; set; }

    [DisplayName("قیمت واحد")]
    public decimal UnitPrice { get; set; }

    [DisplayName("تخفیف")]
    public decimal Discount { get; set; }

    [DisplayName("سایر اضافات")]
    public decimal Extra { get; set; }

    [DisplayName("مالیات و عوارض")]
    public decimal Tax { get; set; }

    [DisplayName("کدپستی مبدأ / تولید")]
    public string OriginPost { get; set; }

    [DisplayName("کدپستی مقصد")]
    public string DestinationPost { get; set; }

    [DisplayName("شناسه ملی خریدار")]
    public string BuyerNationalId { get; set; }

    [DisplayName("نام خریدار")]
    public string BuyerName { get; set; }

    [DisplayName("موبایل خریدار")]
    public string BuyerMobile { get; set; }

    [DisplayName("کد نقش تجاری")]
    public string RoleCode { get; set; }

    [DisplayName("وضعیت حمل")]
    public string TransportStatus { get; set; }

    [DisplayName("شماره بارنامه")]
    public string WaybillNo { get; set; }

    [DisplayName("تاریخ بارنامه")]
    public string WaybillDate { get; set; }

    [DisplayName("سریال بارنامه")]
    public string WaybillSerial { get; set; }

    [DisplayName("قرارداد بورس")]
    public string ExchangeContractNo { get; set; }

    [DisplayName("شرح")]
    public string Description { get; set; }

    /// <summary>
    /// Set by Load when Quantity was multiplied by 1000 (and, for sales, UnitPrice divided by
    /// 1000), so the unit conversion can be detected later.
    /// </summary>
    [Browsable(false)]
    public bool TonsConverted { get; set; }

    /// <summary>
    /// Format "N" gives the document Guid as 32 hex digits with no hyphens or braces.
    /// </summary>
    public string DocumentKey
    {
        get { return DocumentId.ToString("N"); }
    }
}

public static class FormatUtil
{
    /// <summary>
    /// One shared PersianCalendar instance, used by both date conversions below.
    /// </summary>
    private static readonly PersianCalendar Calendar = new PersianCalendar();

    /// <summary>
    /// Formats a date as zero-padded Persian year/month/day. The padding keeps these strings
    /// ordered when compared as text.
    /// </summary>
    public static string PersianDate(DateTime d)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0:0000}/{1:00}/{2:00}",
            Calendar.GetYear(d), Calendar.GetMonth(d), Calendar.GetDayOfMonth(d));
    }

    /// <summary>
    /// Accepts only exactly four, two and two digits separated by slashes, after digit folding. Any
    /// other shape throws FormatException. A well-formed but impossible date, such as month 13,
    /// throws from PersianCalendar.ToDateTime instead.
    /// </summary>
    public static DateTime ParsePersian(string s)
    {
        if (!Regex.IsMatch(AsciiDigits(s ?? ""), @"^\d{4}/\d{2}/\d{2}$")) throw new FormatException("تاریخ باید مانند 1405/07/20 باشد.");
        string[] p = AsciiDigits(s).Split('/');
        return Calendar.ToDateTime(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]), 0, 0, 0, 0);
    }

    /// <summary>
    /// Trims the input, then maps each Persian (U+06F0..U+06F9) and Arabic-Indic (U+0660..U+0669)
    /// digit to ASCII by offset. For example, '۵' minus '۰' is 5, so '0' + 5 gives '5'. All other
    /// characters pass through unchanged, and null yields an empty string.
    /// </summary>
    public static string AsciiDigits(string s)
    {
        if (s == null) return "";
        StringBuilder b = new StringBuilder();
        string trimmed = s.Trim();
        for (int i = 0; i < trimmed.Length; i++)
        {
            char c = trimmed[i];
            if (c >= '۰' && c <= '۹') b.Append((char)('0' + (c - '۰')));
            else if (c >= '٠' && c <= '٩') b.Append((char)('0' + (c - '٠')));
            else b.Append(c);
        }
        return b.ToString();
    }

    /// <summary>
    /// Reader-value helpers: S, D and G turn null or DBNull into "", 0 and Guid.Empty. S converts
    /// with the invariant culture and trims. G casts directly, so the value must already be a Guid.
    /// </summary>
    public static string S(object o)
    {
        if (o == null || o == DBNull.Value) return "";
        return Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
    }

    public static decimal D(object o)
    {
        if (o == null || o == DBNull.Value) return 0;
        return Convert.ToDecimal(o, CultureInfo.InvariantCulture);
    }

    public static Guid G(object o)
    {
        return o == null || o == DBNull.Value ? Guid.Empty : (Guid)o;
    }

    public static string Text(string s)
    {
        return AsciiDigits(s ?? "").Trim();
    }

    /// <summary>
    /// Pads month and day to two digits so that "1405-7-3" becomes "1405/07/03". Input that is not
    /// three slash- or dash-separated parts with a four-character year is returned folded but
    /// otherwise unchanged. A non-numeric month or day throws from int.Parse.
    /// </summary>
    public static string NormalizeDate(string s)
    {
        s = Text(s).Replace('-', '/');
        string[] p = s.Split('/');
        if (p.Length == 3 && p[0].Length == 4 && p[1].Length <= 2 && p[2].Length <= 2)
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1:00}/{2:00}", p[0], int.Parse(p[1]), int.Parse(p[2]));
        return s;
    }

    /// <summary>
    /// Collects every failed rule instead of stopping at the first, so an empty list means the line
    /// passed. Any exception from ParsePersian counts as an invalid date. The origin postal code
    /// must be exactly ten digits after folding.
    /// </summary>
    public static List<string> Validate(ExportLine l, ExportKind type)
    {
        List<string> errors = new List<string>();
        if (l.DocumentId == Guid.Empty) errors.Add("شناسه سند نامعتبر");
        try { ParsePersian(l.DocumentDate); } catch { errors.Add("تاریخ نامعتبر"); }
        if (string.IsNullOrWhiteSpace(l.CommodityCode)) errors.Add("شناسه کالا خالی است");
        if (l.Quantity <= 0) errors.Add("مقدار باید مثبت باشد");
        if (string.IsNullOrWhiteSpace(l.OriginPost) || !Regex.IsMatch(Text(l.OriginPost), @"^\d{10}$")) errors.Add("کد پستی مبدأ معتبر نیست");
        if (l.Discount < 0 || l.Extra < 0 || l.Tax < 0 || l.UnitPrice < 0) errors.Add("مبلغ منفی");
        // Ownership lines also need a buyer national id and a transport status from the fixed
        // three-value set. The first status value also requires both waybill number and date. A
        // destination postal code is optional, but when present it must be ten digits.
        if (type == ExportKind.Ownership)
        {
            if (string.IsNullOrWhiteSpace(l.BuyerNationalId)) errors.Add("شناسه ملی خریدار اجباری است");
            if (string.IsNullOrWhiteSpace(l.TransportStatus)) errors.Add("وضعیت حمل اجباری است");
            else if (!(new[] { "دارای بارنامه", "بدون بارنامه", "صدور بارنامه" }).Contains(l.TransportStatus)) errors.Add("وضعیت حمل نامعتبر");
            if (l.TransportStatus == "دارای بارنامه" && (string.IsNullOrWhiteSpace(l.WaybillNo) || string.IsNullOrWhiteSpace(l.WaybillDate))) errors.Add("شماره/تاریخ بارنامه کامل نیست");
            if (!string.IsNullOrWhiteSpace(l.DestinationPost) && !Regex.IsMatch(Text(l.DestinationPost), @"^\d{10}$")) errors.Add("کد پستی مقصد نامعتبر");
        }
        return errors;
    }
}

/// <summary>
/// Plain settings holder filled by the caller before Load. From and To are Persian date strings,
/// and UserGuid is required.
/// </summary>
public sealed class ConnectionOptions
{
    public string Server;
    public string SalesDatabase;
    public string ProductionDatabase;
    public bool Integrated = true;
    public string Login;
    public string Password;
    public Guid UserGuid;
    public int FinancialYear;
    public string From;
    public string To;

    /// <summary>
    /// Selects ProductionDatabase only when production is requested and that name is non-blank,
    /// otherwise SalesDatabase. Login and Password are applied only when Integrated is false.
    /// </summary>
    public string ConnectionString(bool production)
    {
        SqlConnectionStringBuilder b = new SqlConnectionStringBuilder();
        b.DataSource = Server;
        b.InitialCatalog = production && !string.IsNullOrWhiteSpace(ProductionDatabase) ? ProductionDatabase : SalesDatabase;
        b.IntegratedSecurity = Integrated;
        b.ConnectTimeout = 15;
        b.ApplicationName = "Torrevan.NTSW.Test";
        b.Encrypt = false;
        if (!Integrated) { b.UserID = Login; b.Password = Password; }
        return b.ConnectionString;
    }

    /// <summary>
    /// Multiplier applied to every sale amount. Load accepts only 1 or 10, so a price of 1,250
    /// becomes 12,500 with factor 10.
    /// </summary>
    public decimal RialFactor = 1;
}

public static class SqlSource
{
    /// <summary>
    /// Takes status-2 invoices of the year that fall inside the inclusive date range, limited to
    /// warehouses and branches linked to the user. Discount sums three discount columns. Tax sums
    /// only VAT or tax element prices. Extra sums the other-cost columns and subtracts that tax.
    /// </summary>
    private const string SaleQuery = @"
SELECT m.GSaleFactorMasterID AS DocId, m.SaleFactorNo AS DocNo, m.SaleFactorDate AS DocDate,
       m.GCustomerID AS CustomerId, m.NationalID AS NationalId, m.CustName AS BuyerName, m.Mobile AS BuyerMobile,
       m.SaleFactorDesc AS Description, d.GInvID AS WarehouseId, d.GKalaID AS ProductId,
       d.RowId, k.KalaName AS ProductName, k.vahed1 AS UnitName, k.YektaIdentity, k.YektaDedicate,
       d.Quantity, d.UnitPrice, 
       ISNULL(d.Discount, 0) + ISNULL(d.Discount_Koli, 0) + ISNULL(d.Discount_Koli2, 0) AS Discount,
       ISNULL(d.OtherCostPrice,0) + ISNULL(d.OtherCost,0) + ISNULL(d.OtherCost_Koli,0) + ISNULL(d.OtherCost_Koli2,0) - ISNULL(tax.TaxPrice,0) AS Extra,
       ISNULL(tax.TaxPrice,0) AS Tax
FROM dbo.View_SaleFactorMaster AS m
INNER JOIN dbo.SaleFactorDetail AS d ON m.GSaleFactorMasterID = d.GSaleFactorMasterID
LEFT JOIN dbo.View_KalaServiceWithGroup AS k ON k.GKalaID = d.GKalaID
OUTER APPLY (
    SELECT SUM(CASE WHEN se.IsVAT = 1 OR se.IsTAX = 1 THEN ISNULL(de.ElementPrice,0) ELSE 0 END) AS TaxPrice
    FROM dbo.SaleFactorDetailElement AS de
    INNER JOIN dbo.SaleElement AS se ON se.GSaleElementsID = de.GElementID
    WHERE de.GSaleFactorDetailID = d.GSaleFactorDetailID
) AS tax
WHERE m.SaleFactorStatusCode = 2 AND m.AccYear = @Year
  AND m.SaleFactorDate >= @From AND m.SaleFactorDate <= @To
  AND EXISTS (SELECT 1 FROM dbo.InvUser AS ui WHERE ui.GInvID = d.GInvID AND ui.GuCode = @GuCode)
  AND EXISTS (SELECT 1 FROM dbo.BranchUser AS bu WHERE bu.GBranchID = m.GBranchID AND bu.GuCode = @GuCode)
ORDER BY m.SaleFactorDate, m.SaleFactorNo, m.GSaleFactorMasterID, d.RowId, d.GSaleFactorDetailID";

    /// <summary>
    /// Takes status-2 production records of the year with a positive real amount, in warehouses
    /// linked to the user. The end bound is exclusive.
    /// </summary>
    private const string ProductionQuery = @"
SELECT p.GProductionId AS DocId, p.ProductionNo AS DocNo, p.ProductionDate AS DocDate,
       p.GInvID AS WarehouseId, p.GProductId AS ProductId, p.RealAmount AS Quantity,
       k.KalaName AS ProductName, k.vahed1 AS UnitName, k.YektaIdentity, k.YektaDedicate,
       p.Atf AS Description
FROM dbo.Production p
LEFT JOIN dbo.View_KalaServiceWithGroup AS k ON k.GKalaID = p.GProductId
WHERE p.StatusCode = 2 AND p.FinancialYear = @Year
  AND p.ProductionDate >= @From AND p.ProductionDate < @AfterTo
  AND p.RealAmount > 0
  AND EXISTS (SELECT 1 FROM dbo.InvUser ui WHERE ui.GInvID = p.GInvID AND ui.GuCode = @GuCode)
ORDER BY p.ProductionDate, p.ProductionNo, p.GProductionId";

    /// <summary>
    /// Every check runs before any connection is opened, so bad options fail without touching the
    /// database.
    /// </summary>
    public static List<ExportLine> Load(ConnectionOptions o, ExportKind kind)
    {
        if (o.UserGuid == Guid.Empty) throw new InvalidOperationException("GuCode کاربر الزامی است.");
        DateTime from = FormatUtil.ParsePersian(o.From);
        DateTime to = FormatUtil.ParsePersian(o.To);
        if (to < from) throw new InvalidOperationException("تاریخ پایان قبل از شروع است.");
        if (o.RialFactor != 1 && o.RialFactor != 10) throw new InvalidOperationException("ضریب پولی نامعتبر است.");
        List<ExportLine> rows = new List<ExportLine>();
        using (SqlConnection c = new SqlConnection(o.ConnectionString(kind == ExportKind.Production)))
        using (SqlCommand cmd = new SqlCommand(kind == ExportKind.Production ? ProductionQuery : SaleQuery, c))
        {
            cmd.CommandTimeout = 120;
            cmd.Parameters.Add("@GuCode", SqlDbType.UniqueIdentifier).Value = o.UserGuid;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = o.FinancialYear;
            // Production dates are DateTime values, so To plus one day makes the whole last day
            // fall inside the exclusive bound. For example, To 1405/07/20 selects dates before
            // 1405/07/21 00:00. Sale dates are stored as text and compared with padded strings.
            if (kind == ExportKind.Production)
            {
                cmd.Parameters.Add("@From", SqlDbType.DateTime).Value = from;
                cmd.Parameters.Add("@AfterTo", SqlDbType.DateTime).Value = to.AddDays(1);
            }
            else
            {
                cmd.Parameters.Add("@From", SqlDbType.NVarChar, 10).Value = FormatUtil.NormalizeDate(o.From);
                cmd.Parameters.Add("@To", SqlDbType.NVarChar, 10).Value = FormatUtil.NormalizeDate(o.To);
            }
            // Disposing the using blocks closes the connection even when reading throws.
            c.Open();
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    ExportLine x = new ExportLine();
                    x.DocumentId = FormatUtil.G(r["DocId"]);
                    x.DocumentNo = FormatUtil.S(r["DocNo"]);
                    x.DocumentDate = kind == ExportKind.Production ? FormatUtil.PersianDate((DateTime)r["DocDate"]) : FormatUtil.NormalizeDate(FormatUtil.S(r["DocDate"]));
                    x.WarehouseId = FormatUtil.G(r["WarehouseId"]);
                    x.ProductId = FormatUtil.G(r["ProductId"]);
                    x.ProductName = FormatUtil.S(r["ProductName"]);
                    x.OriginalUnit = FormatUtil.S(r["UnitName"]);
                    x.CommodityCode = FormatUtil.S(r["YektaIdentity"]);
                    // Falls back to the second code column only when the first is empty after
                    // trimming.
                    if (string.IsNullOrEmpty(x.CommodityCode)) x.CommodityCode = FormatUtil.S(r["YektaDedicate"]);
                    x.Quantity = FormatUtil.D(r["Quantity"]);
                    x.Description = FormatUtil.S(r["Description"]);
                    // Production rows carry no buyer, row number or money, so those properties
                    // keep their default values.
                    if (kind != ExportKind.Production)
                    {
                        x.CustomerId = FormatUtil.G(r["CustomerId"]);
                        x.BuyerNationalId = FormatUtil.S(r["NationalId"]);
                        x.BuyerName = FormatUtil.S(r["BuyerName"]);
                        x.BuyerMobile = FormatUtil.S(r["BuyerMobile"]);
                        x.RowNumber = Convert.ToInt32(r["RowId"], CultureInfo.InvariantCulture);
                        x.UnitPrice = FormatUtil.D(r["UnitPrice"]) * o.RialFactor;
                        x.Discount = FormatUtil.D(r["Discount"]) * o.RialFactor;
                        x.Extra = FormatUtil.D(r["Extra"]) * o.RialFactor;
                        x.Tax = FormatUtil.D(r["Tax"]) * o.RialFactor;
                    }
                    // The unit name is compared with spaces removed. Quantity is scaled up and
                    // unit price scaled down by the same factor, so the line total stays the same.
                    // For example, 2.5 at 4,000,000 becomes 2,500 at 4,000, and both give
                    // 10,000,000.
                    if (x.OriginalUnit.Replace(" ", "") == "تن")
                    {
                        x.Quantity *= 1000;
                        if (kind != ExportKind.Production) x.UnitPrice /= 1000;
                        x.TonsConverted = true;
                    }
                    rows.Add(x);
                }
            }
        }
        return rows;
    }
}
}
