#pragma warning disable 612,618
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;

using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Inventory
{
    internal static class InventoryFindingBuilder
    {
        public static AgentFinding Build(string code, InventoryAlertItem row)
        {
            var m = Meta.For(code, row);
            // The entity id falls back in order: a non-empty EntityGuid in hyphenated "D" form,
            // then EntityId, then Number, then the literal "SUMMARY". For example, a row with no
            // GUID, a blank EntityId and Number "R-7" gets "R-7".
            var entityId = row.EntityGuid != Guid.Empty ? row.EntityGuid.ToString("D") :
                (!string.IsNullOrWhiteSpace(row.EntityId) ? row.EntityId :
                (!string.IsNullOrWhiteSpace(row.Number) ? row.Number : "SUMMARY"));

            return new AgentFinding
            {
                FindingType = m.Type,
                Severity = m.Severity,
                EntityType = m.EntityType,
                EntityId = entityId,
                Title = m.Title,
                Description = BuildDescription(row),
                Fingerprint = m.Prefix + ":" + (row.EntityGuid != Guid.Empty ? row.EntityGuid.ToString("N") : Clean(entityId + ":" + row.Extra1)),
                DetectedDate = DateTime.UtcNow,
                DataJson = new JavaScriptSerializer().Serialize(row)
            };
        }

        /// <summary>
        /// Builds the description from labelled parts joined with " | ", skipping blank text
        /// fields. The current quantity is always included, but the threshold, suggested quantity,
        /// value and metric parts appear only when nonzero.
        /// </summary>
        private static string BuildDescription(InventoryAlertItem r)
        {
            var p = new List<string>();
            if (!string.IsNullOrWhiteSpace(r.Number)) p.Add("شماره: " + r.Number);
            if (!string.IsNullOrWhiteSpace(r.Date)) p.Add("تاریخ: " + r.Date);
            // The warehouse part depends only on InventoryName, so a blank InventoryCode still
            // yields " - name". The product part on the next line behaves the same way.
            if (!string.IsNullOrWhiteSpace(r.InventoryName)) p.Add("انبار: " + r.InventoryCode + " - " + r.InventoryName);
            if (!string.IsNullOrWhiteSpace(r.ProductName)) p.Add("کالا: " + r.ProductCode + " - " + r.ProductName);
            // Quantities use "N4" with invariant culture, so 1234.5 prints as "1,234.5000". Value
            // uses "N0" and is rounded to a whole number.
            p.Add("موجودی/مقدار: " + r.CurrentQuantity.ToString("N4", CultureInfo.InvariantCulture));
            if (r.ThresholdQuantity != 0) p.Add("حد: " + r.ThresholdQuantity.ToString("N4", CultureInfo.InvariantCulture));
            if (r.SuggestedQuantity != 0) p.Add("پیشنهاد: " + r.SuggestedQuantity.ToString("N4", CultureInfo.InvariantCulture));
            if (r.Value != 0) p.Add("ارزش: " + r.Value.ToString("N0", CultureInfo.InvariantCulture));
            if (r.MetricValue != 0) p.Add("شاخص: " + r.MetricValue.ToString("N4", CultureInfo.InvariantCulture));
            if (!string.IsNullOrWhiteSpace(r.Status)) p.Add("وضعیت: " + r.Status);
            if (!string.IsNullOrWhiteSpace(r.Description)) p.Add(r.Description);
            if (!string.IsNullOrWhiteSpace(r.Extra1)) p.Add(r.Extra1);
            if (!string.IsNullOrWhiteSpace(r.Extra2)) p.Add(r.Extra2);
            return string.Join(" | ", p.ToArray());
        }

        /// <summary>
        /// Removes spaces, forward slashes, backslashes and colons, and turns a null input into
        /// "NA".
        /// </summary>
        private static string Clean(string s)
        {
            return (s ?? "NA").Replace(" ", "").Replace("/", "").Replace("\\", "").Replace(":", "");
        }

        /// <summary>
        /// Holds the fixed attributes chosen for one rule code. It is filled only through M.
        /// </summary>
        private sealed class Meta
        {
            public string Type;
            public FindingSeverity Severity;
            public string EntityType;
            public string Title;
            public string Prefix;

            public static Meta For(string code, InventoryAlertItem r)
            {
                // The code is upper-cased with the invariant culture, so matching ignores case. A
                // null code becomes empty and falls to the default case.
                switch ((code ?? "").ToUpperInvariant())
                {
                    case "INVENTORY.STOCK.LOW": return M("LOW_STOCK", FindingSeverity.Warning, "INVENTORY_ITEM", "موجودی کالا پایین است", "INVLOW");
                    case "INVENTORY.STOCK.OUT": return M("OUT_OF_STOCK", FindingSeverity.Critical, "INVENTORY_ITEM", "موجودی کالا صفر شده است", "INVOUT");
                    case "INVENTORY.STOCK.NEGATIVE": return M("NEGATIVE_STOCK", FindingSeverity.Critical, "INVENTORY_ITEM", "موجودی کالا منفی است", "INVNEG");
                    case "INVENTORY.STOCK.OVER": return M("OVER_STOCK", FindingSeverity.Warning, "INVENTORY_ITEM", "موجودی کالا بیش از حد است", "INVOVER");
                    case "INVENTORY.REORDER_POINT": return M("REORDER_POINT", FindingSeverity.Warning, "INVENTORY_ITEM", "کالا به نقطه سفارش رسیده است", "INVROP");
                    case "INVENTORY.PURCHASE.RECOMMENDATION": return M("PURCHASE_RECOMMENDATION", FindingSeverity.Info, "INVENTORY_ITEM", "پیشنهاد خرید کالا", "INVBUY");
                    case "INVENTORY.SLOW_MOVING": return M("SLOW_MOVING", FindingSeverity.Warning, "INVENTORY_ITEM", "کالای کم‌گردش شناسایی شد", "INVSLOW");
                    case "INVENTORY.DEAD_STOCK": return M("DEAD_STOCK", FindingSeverity.Critical, "INVENTORY_ITEM", "کالای راکد شناسایی شد", "INVDEAD");
                    case "INVENTORY.FAST_MOVING": return M("FAST_MOVING", FindingSeverity.Info, "INVENTORY_ITEM", "کالای پرگردش شناسایی شد", "INVFAST");
                    case "INVENTORY.AGING": return M("INVENTORY_AGING", FindingSeverity.Warning, "INVENTORY_ITEM", "موجودی با عمر بالا شناسایی شد", "INVAGE");
                    case "INVENTORY.DISCREPANCY": return M("INVENTORY_DISCREPANCY", FindingSeverity.Critical, "INVENTORY_ITEM", "مغایرت موجودی شناسایی شد", "INVDIFF");
                    case "INVENTORY.TRANSFER.DELAY": return M("TRANSFER_DELAY", FindingSeverity.Warning, "INVENTORY_TRANSFER", "انتقال بین انبارها معطل مانده است", "INVTRANS");
                    case "INVENTORY.RECEIPT.DELAY": return M("RECEIPT_DELAY", FindingSeverity.Warning, "INVENTORY_RECEIPT", "رسید انبار قدیمی و نهایی‌نشده است", "INVRECDELAY");
                    case "INVENTORY.ISSUE.DELAY": return M("ISSUE_DELAY", FindingSeverity.Warning, "INVENTORY_ISSUE", "حواله انبار قدیمی و نهایی‌نشده است", "INVISSDELAY");
                    case "INVENTORY.VALUE.ANOMALY": return M("VALUE_ANOMALY", FindingSeverity.Warning, "INVENTORY_ITEM", "ارزش موجودی این کالا غیرعادی است", "INVVALUE");
                    case "INVENTORY.RECEIPT.DUPLICATE": return M("RECEIPT_DUPLICATE", FindingSeverity.Critical, "INVENTORY_RECEIPT", "رسید انبار مشابه/تکراری شناسایی شد", "INVRECDUP");
                    case "INVENTORY.ISSUE.DUPLICATE": return M("ISSUE_DUPLICATE", FindingSeverity.Critical, "INVENTORY_ISSUE", "حواله انبار مشابه/تکراری شناسایی شد", "INVISSDUP");
                    case "INVENTORY.MOVEMENT.ANOMALY": return M("MOVEMENT_ANOMALY", FindingSeverity.Warning, "INVENTORY_MOVEMENT", "گردش غیرعادی کالا شناسایی شد", "INVMOVE");
                    case "INVENTORY.ABC": return M("ABC_CLASSIFICATION", FindingSeverity.Info, "INVENTORY_ITEM", "طبقه‌بندی ABC موجودی", "INVABC");
                    case "INVENTORY.XYZ": return M("XYZ_CLASSIFICATION", FindingSeverity.Info, "INVENTORY_ITEM", "طبقه‌بندی XYZ موجودی", "INVXYZ");
                    // Severity and title depend on Status being exactly "EXPIRED", and this check
                    // is case-sensitive, unlike the code match. Any other status gives Warning and
                    // the near-expiry title.
                    case "INVENTORY.EXPIRATION": return M("EXPIRATION", r.Status == "EXPIRED" ? FindingSeverity.Critical : FindingSeverity.Warning, "INVENTORY_SERIAL", r.Status == "EXPIRED" ? "کالای منقضی‌شده در موجودی" : "کالا نزدیک تاریخ انقضا است", "INVEXP");
                    case "INVENTORY.TURNOVER": return M("INVENTORY_TURNOVER", FindingSeverity.Info, "INVENTORY_ITEM", "تحلیل گردش موجودی", "INVTURN");
                    // Unrecognised codes still produce a finding: generic type INVENTORY_FINDING,
                    // Warning severity, entity type INVENTORY and prefix "INV".
                    default: return M("INVENTORY_FINDING", FindingSeverity.Warning, "INVENTORY", "یافته انبار", "INV");
                }
            }

            private static Meta M(string type, FindingSeverity sev, string entity, string title, string prefix)
            {
                return new Meta { Type = type, Severity = sev, EntityType = entity, Title = title, Prefix = prefix };
            }
        }
    }
}
