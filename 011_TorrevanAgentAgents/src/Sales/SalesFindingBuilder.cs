/*
 * Turns one sales alert row into an AgentFinding. The rule code is looked up in a fixed table that
 * sets the finding type, severity, entity type, title and fingerprint prefix. The entity id and
 * the fingerprint come from the most specific identifier the row has. The description joins the
 * row's non-empty fields into one Persian-labelled line, and the whole row is serialized as JSON
 * data.
 */
using System;
using System.Web.Script.Serialization;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
using System.Collections.Generic;
using System.Globalization;

namespace Torrevan.Agent.Agents.Sales
{
/// <summary>
/// Has no state, so Build can be called for any number of rows in a row, from any agent code.
/// </summary>
internal static class SalesFindingBuilder
{
    /// <summary>
    /// The entity id is chosen in order: the Guid in hyphenated "D" form, then EntityId, then
    /// Number, then the literal "SUMMARY". The fingerprint uses the Guid in "N" form when there is
    /// one. Otherwise it uses the cleaned entity id plus Extra1. For example, Number "F-100" with
    /// no Guid, id or Extra1 gives "F-100:", cleaned to "F-100". Under SALES.INVOICE.DUPLICATE the
    /// fingerprint is "SALEDUP:F-100".
    /// </summary>
    public static AgentFinding Build(string code, SalesAlertItem row)
    {
        var meta = Meta.For(code, row);
        string entityId = row.EntityGuid != Guid.Empty
            ? row.EntityGuid.ToString("D")
            : (!string.IsNullOrWhiteSpace(row.EntityId)
                ? row.EntityId
                : (!string.IsNullOrWhiteSpace(row.Number) ? row.Number : "SUMMARY"));

        string fingerprintBase = row.EntityGuid != Guid.Empty ? row.EntityGuid.ToString("N") : Clean(entityId + ":" + row.Extra1);

        return new AgentFinding
        {
            FindingType = meta.Type,
            Severity = meta.Severity,
            EntityType = meta.EntityType,
            EntityId = entityId,
            Title = meta.Title,
            Description = BuildDescription(row),
            Fingerprint = meta.Prefix + ":" + fingerprintBase,
            DetectedDate = DateTime.UtcNow,
            DataJson = new JavaScriptSerializer().Serialize(row)
        };
    }

    /// <summary>
    /// Only non-blank strings and non-zero numbers add a part, and parts are joined with " | ". A
    /// row with nothing set gives an empty string. The customer and product parts depend only on
    /// the name, so a blank code still prints before the " - ".
    /// </summary>
    private static string BuildDescription(SalesAlertItem r)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(r.Number)) parts.Add("شماره: " + r.Number);
        if (!string.IsNullOrWhiteSpace(r.Date)) parts.Add("تاریخ: " + r.Date);
        if (!string.IsNullOrWhiteSpace(r.CustomerName)) parts.Add("مشتری: " + r.CustomerCode + " - " + r.CustomerName);
        if (!string.IsNullOrWhiteSpace(r.ProductName)) parts.Add("کالا: " + r.ProductCode + " - " + r.ProductName);
        // N0 with the invariant culture rounds to whole units and uses comma grouping, so
        // 1234567.4 prints as "1,234,567". The percent, quantity and amount fields use N2 and keep
        // two decimals.
        if (r.Amount != 0) parts.Add("مبلغ: " + r.Amount.ToString("N0", CultureInfo.InvariantCulture));
        if (r.CompareAmount != 0) parts.Add("مبلغ مقایسه: " + r.CompareAmount.ToString("N0", CultureInfo.InvariantCulture));
        if (r.PercentValue != 0) parts.Add("درصد: " + r.PercentValue.ToString("N2", CultureInfo.InvariantCulture));
        if (r.Quantity != 0) parts.Add("تعداد: " + r.Quantity.ToString("N2", CultureInfo.InvariantCulture));
        if (r.UnitPrice != 0) parts.Add("قیمت فروش: " + r.UnitPrice.ToString("N0", CultureInfo.InvariantCulture));
        if (r.CostPrice != 0) parts.Add("بهای مبنا: " + r.CostPrice.ToString("N0", CultureInfo.InvariantCulture));
        if (!string.IsNullOrWhiteSpace(r.Description)) parts.Add(r.Description);
        if (!string.IsNullOrWhiteSpace(r.Extra1)) parts.Add(r.Extra1);
        if (!string.IsNullOrWhiteSpace(r.Extra2)) parts.Add(r.Extra2);
        return string.Join(" | ", parts.ToArray());
    }

    /// <summary>
    /// Removes spaces, slashes, backslashes and colons. The colon that Build puts between the
    /// entity id and Extra1 is therefore removed from the fingerprint, so "A:B" and "AB:" both give
    /// "AB".
    /// </summary>
    private static string Clean(string s)
    {
        return (s ?? "NA").Replace(" ", "").Replace("/", "").Replace("\\", "").Replace(":", "");
    }

    /// <summary>
    /// A plain holder for the fixed values that one rule code maps to. It is created only through
    /// M.
    /// </summary>
    private sealed class Meta
    {
        public string Type;
        public FindingSeverity Severity;
        public string EntityType;
        public string Title;
        public string Prefix;

        /// <summary>
        /// The code is upper-cased first, so matching ignores case. A null or unknown code maps to
        /// the generic SALES_FINDING entry with Warning severity and prefix "SALES".
        /// </summary>
        public static Meta For(string code, SalesAlertItem r)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "SALES.CUSTOMER.CREDIT_LIMIT": return M("CUSTOMER_CREDIT_LIMIT", FindingSeverity.Critical, "CUSTOMER", "سقف اعتبار مشتری در معرض عبور یا عبور کرده است", "SALECR");
                case "SALES.CUSTOMER.DEBT": return M("CUSTOMER_DEBT", FindingSeverity.Warning, "CUSTOMER", "مشتری دارای مانده بدهکار است", "SALEDEBT");
                case "SALES.CUSTOMER.OVERDUE_DEBT": return M("CUSTOMER_OVERDUE_DEBT", FindingSeverity.Critical, "CUSTOMER", "بدهی مشتری همراه با سابقه فاکتور سررسیدگذشته", "SALEOD");
                case "SALES.CUSTOMER.RISK": return M("CUSTOMER_RISK", FindingSeverity.Warning, "CUSTOMER", "ریسک اعتباری مشتری بالا است", "SALERISK");
                case "SALES.PRICE.ANOMALY": return M("SALE_PRICE_ANOMALY", FindingSeverity.Warning, "SALE_FACTOR_DETAIL", "قیمت فروش غیرعادی است", "SALEPRICE");
                case "SALES.BELOW_COST": return M("SALE_BELOW_COST", FindingSeverity.Critical, "SALE_FACTOR_DETAIL", "فروش زیر بهای مبنا شناسایی شد", "SALECOST");
                case "SALES.LOW_MARGIN": return M("SALE_LOW_MARGIN", FindingSeverity.Warning, "SALE_FACTOR_DETAIL", "حاشیه سود فروش پایین است", "SALEMARGIN");
                case "SALES.HIGH_DISCOUNT": return M("SALE_HIGH_DISCOUNT", FindingSeverity.Warning, "SALE_FACTOR_DETAIL", "تخفیف فروش بالاتر از حد مجاز است", "SALEDISC");
                case "SALES.INVOICE.DUPLICATE": return M("SALE_INVOICE_DUPLICATE", FindingSeverity.Critical, "SALE_FACTOR", "فاکتور فروش مشابه/تکراری شناسایی شد", "SALEDUP");
                case "SALES.INVOICE.CANCELLED": return M("SALE_INVOICE_CANCELLED", FindingSeverity.Info, "SALE_FACTOR", "فاکتور فروش ابطال/حذف شده است", "SALECANCEL");
                case "SALES.RETURN.MONITOR": return M("SALE_RETURN_MONITOR", FindingSeverity.Warning, "SALE_RETURN", "برگشت از فروش ثبت شده است", "SALERET");
                case "SALES.TREND.DROP": return M("SALE_TREND_DROP", FindingSeverity.Warning, "SALE_SUMMARY", "افت فروش نسبت به دوره قبل", "SALEDROP");
                case "SALES.TREND.SPIKE": return M("SALE_TREND_SPIKE", FindingSeverity.Info, "SALE_SUMMARY", "جهش فروش نسبت به دوره قبل", "SALESPIKE");
                case "SALES.CUSTOMER.PURCHASE_DROP": return M("CUSTOMER_PURCHASE_DROP", FindingSeverity.Warning, "CUSTOMER", "خرید مشتری کاهش معنی\u200Cدار داشته است", "SALECPD");
                case "SALES.CUSTOMER.LOST": return M("CUSTOMER_LOST", FindingSeverity.Critical, "CUSTOMER", "مشتری باارزش برای مدت طولانی خرید نکرده است", "SALELOST");
                case "SALES.CUSTOMER.INACTIVE": return M("CUSTOMER_INACTIVE", FindingSeverity.Info, "CUSTOMER", "مشتری غیرفعال در خرید شناسایی شد", "SALEINACT");
                case "SALES.CUSTOMER.HIGH_VALUE": return M("CUSTOMER_HIGH_VALUE", FindingSeverity.Info, "CUSTOMER", "مشتری با ارزش بالا شناسایی شد", "SALEHV");
                case "SALES.PRODUCT.TREND": return M("PRODUCT_SALE_TREND", FindingSeverity.Info, "PRODUCT", "تغییر معنی\u200Cدار روند فروش کالا", "SALEPROD");
                case "SALES.SALESPERSON.PERFORMANCE": return M("SALESPERSON_PERFORMANCE", FindingSeverity.Info, "SALESPERSON", "خلاصه عملکرد فروشنده", "SALEPERSON");
                case "SALES.REVENUE.FORECAST": return M("REVENUE_FORECAST", FindingSeverity.Info, "SALE_SUMMARY", "پیش\u200Cبینی فروش دوره آینده", "SALEFORE");
                case "SALES.ORDER.PENDING": return M("SALE_ORDER_PENDING", FindingSeverity.Warning, "SALE_REQUEST", "سفارش فروش باز است", "SALEPEND");
                case "SALES.ORDER.DELAYED": return M("SALE_ORDER_DELAYED", FindingSeverity.Critical, "SALE_REQUEST", "سفارش فروش از موعد تحویل گذشته است", "SALEDELAY");
                case "SALES.PROFITABILITY.CUSTOMER": return M("CUSTOMER_PROFITABILITY", FindingSeverity.Info, "CUSTOMER", "تحلیل سودآوری مشتری", "SALEPC");
                case "SALES.PROFITABILITY.PRODUCT": return M("PRODUCT_PROFITABILITY", FindingSeverity.Info, "PRODUCT", "تحلیل سودآوری کالا", "SALEPP");
                case "SALES.PROFITABILITY.INVOICE": return M("INVOICE_PROFITABILITY", FindingSeverity.Info, "SALE_FACTOR", "تحلیل سودآوری فاکتور", "SALEPI");
                default: return M("SALES_FINDING", FindingSeverity.Warning, "SALES", "یافته فروش", "SALES");
            }
        }

        private static Meta M(string type, FindingSeverity sev, string entity, string title, string prefix)
        {
            return new Meta { Type = type, Severity = sev, EntityType = entity, Title = title, Prefix = prefix };
        }
    }
}
}
