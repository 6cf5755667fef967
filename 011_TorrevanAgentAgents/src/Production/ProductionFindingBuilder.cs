/*
 * Builds one AgentFinding from a production alert row. Meta.For maps the agent code to a finding
 * type, severity, entity type, Persian title and fingerprint prefix. The description joins the
 * row's non-empty fields with Persian labels, and the whole row is serialized to JSON as DataJson.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Agents.Production
{
    internal static class ProductionFindingBuilder
    {
        /// <summary>
        /// The entity id is taken from the first usable value in this order: a non-empty EntityGuid
        /// in "D" format, then EntityId, then Number, and finally the literal "SUMMARY".
        /// </summary>
        public static AgentFinding Build(string code, Model.Runtime.ProductionAlertItem row)
        {
            Meta meta=Meta.For(code);
            string id=row.EntityGuid!=Guid.Empty ? row.EntityGuid.ToString("D") : (!string.IsNullOrWhiteSpace(row.EntityId) ? row.EntityId : (!string.IsNullOrWhiteSpace(row.Number) ? row.Number : "SUMMARY"));
            var f=new AgentFinding();
            f.FindingType=meta.Type; f.Severity=meta.Severity; f.EntityType=meta.EntityType; f.EntityId=id;
            f.Title=meta.Title; f.Description=BuildDescription(row);
            // With a GUID, the fingerprint is the prefix plus the 32-character "N" form. Otherwise
            // Clean strips spaces, slashes, backslashes and colons from id, a colon and Extra1,
            // including that joining colon. For example, PRODORD with id "PO 12" and Extra1 "A/1"
            // gives "PRODORD:PO12A1".
            f.Fingerprint=meta.Prefix+":"+(row.EntityGuid!=Guid.Empty ? row.EntityGuid.ToString("N") : Clean(id+":"+row.Extra1));
            // DetectedDate records when the finding is built, in UTC, not when the row was dated.
            f.DetectedDate=DateTime.UtcNow; f.DataJson=new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(row);
            return f;
        }
        /// <summary>
        /// Fields appear in a fixed order, joined with " | ". Quantities use N4, costs use N0 and
        /// the metric uses N2 with a percent sign, all in the invariant culture. A pair is shown
        /// when either value is non-zero. The product and formula lines depend only on their names,
        /// so a blank code still leaves a " - " separator.
        /// </summary>
        private static string BuildDescription(Model.Runtime.ProductionAlertItem r)
        {
            var parts=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Number))parts.Add("شماره: "+r.Number);
            if(!string.IsNullOrWhiteSpace(r.Date))parts.Add("تاریخ: "+r.Date);
            if(!string.IsNullOrWhiteSpace(r.ProductName))parts.Add("محصول: "+r.ProductCode+" - "+r.ProductName);
            if(!string.IsNullOrWhiteSpace(r.FormulaName))parts.Add("فرمول: "+r.FormulaCode+" - "+r.FormulaName);
            if(r.PlannedQuantity!=0||r.ActualQuantity!=0)parts.Add("برنامه: "+r.PlannedQuantity.ToString("N4",CultureInfo.InvariantCulture)+" | واقعی: "+r.ActualQuantity.ToString("N4",CultureInfo.InvariantCulture));
            if(r.StandardCost!=0||r.ActualCost!=0)parts.Add("استاندارد: "+r.StandardCost.ToString("N0",CultureInfo.InvariantCulture)+" | واقعی: "+r.ActualCost.ToString("N0",CultureInfo.InvariantCulture));
            if(r.MetricValue!=0)parts.Add("شاخص: "+r.MetricValue.ToString("N2",CultureInfo.InvariantCulture)+"%");
            if(!string.IsNullOrWhiteSpace(r.Status))parts.Add("وضعیت: "+r.Status);
            if(!string.IsNullOrWhiteSpace(r.Description))parts.Add(r.Description);
            if(!string.IsNullOrWhiteSpace(r.Extra1))parts.Add(r.Extra1);
            if(!string.IsNullOrWhiteSpace(r.Extra2))parts.Add(r.Extra2);
            return string.Join(" | ",parts.ToArray());
        }
        /// <summary>
        /// A null input becomes "NA".
        /// </summary>
        private static string Clean(string s){return (s ?? "NA").Replace(" ","").Replace("/","").Replace("\\","").Replace(":","");}
        private sealed class Meta
        {
            public string Type; public FindingSeverity Severity; public string EntityType; public string Title; public string Prefix;
            /// <summary>
            /// The lookup ignores case because the code is upper-cased, and a null code is treated
            /// as empty. Any code not listed gets the generic Warning entry with prefix PROD.
            /// </summary>
            public static Meta For(string code)
            {
                switch((code ?? "").ToUpperInvariant())
                {
                    case "PRODUCTION.ORDER.DELAY": return M("PRODUCTION_ORDER_DELAY",FindingSeverity.Critical,"PRODUCTION_ORDER","سفارش تولید از موعد گذشته است","PRODORD");
                    case "PRODUCTION.PLAN.DELAY": return M("PRODUCTION_PLAN_DELAY",FindingSeverity.Warning,"PRODUCTION_PLAN","برنامه تولید با تأخیر مواجه است","PRODPLAN");
                    case "PRODUCTION.MATERIAL.SHORTAGE": return M("MATERIAL_SHORTAGE",FindingSeverity.Critical,"PRODUCTION_MATERIAL","مواد موردنیاز تولید کافی نیست","PRODMATSHORT");
                    case "PRODUCTION.BOM.VALIDATION": return M("BOM_VALIDATION",FindingSeverity.Critical,"PRODUCTION_FORMULA","فرمول ساخت دارای اشکال است","PRODBOM");
                    case "PRODUCTION.FORMULA.CHANGE": return M("FORMULA_CHANGE",FindingSeverity.Info,"PRODUCTION_FORMULA","فرمول ساخت محصول تغییر/نسخه جدید دارد","PRODFORM");
                    case "PRODUCTION.MATERIAL.VARIANCE": return M("MATERIAL_VARIANCE",FindingSeverity.Warning,"PRODUCTION","انحراف بهای مواد تولید بالا است","PRODMATVAR");
                    case "PRODUCTION.WASTE": return M("PRODUCTION_WASTE",FindingSeverity.Warning,"PRODUCTION_WASTE","ضایعات تولید ثبت شده است","PRODWASTE");
                    case "PRODUCTION.WASTE.ANOMALY": return M("WASTE_ANOMALY",FindingSeverity.Critical,"PRODUCTION","ضایعات تولید غیرعادی است","PRODWASTEA");
                    case "PRODUCTION.QUANTITY.VARIANCE": return M("QUANTITY_VARIANCE",FindingSeverity.Warning,"PRODUCTION","مقدار واقعی تولید با برنامه اختلاف دارد","PRODQTY");
                    case "PRODUCTION.COST": return M("PRODUCTION_COST",FindingSeverity.Info,"PRODUCTION","تحلیل بهای تولید","PRODCOST");
                    case "PRODUCTION.STANDARD_ACTUAL_COST": return M("STANDARD_ACTUAL_COST",FindingSeverity.Warning,"PRODUCTION","بهای واقعی با بهای استاندارد انحراف دارد","PRODSTDCOST");
                    case "PRODUCTION.LABOR.VARIANCE": return M("LABOR_VARIANCE",FindingSeverity.Warning,"PRODUCTION","انحراف دستمزد/خدمات تولید بالا است","PRODLAB");
                    case "PRODUCTION.OVERHEAD.VARIANCE": return M("OVERHEAD_VARIANCE",FindingSeverity.Warning,"PRODUCTION","انحراف سربار تولید بالا است","PRODOH");
                    case "PRODUCTION.WIP": return M("WORK_IN_PROCESS",FindingSeverity.Warning,"PRODUCTION","تولید در جریان ساخت قدیمی شناسایی شد","PRODWIP");
                    case "PRODUCTION.BOTTLENECK": return M("PRODUCTION_BOTTLENECK",FindingSeverity.Warning,"WORK_STATION","ایستگاه کاری در محدوده گلوگاه قرار دارد","PRODBOT");
                    case "PRODUCTION.EFFICIENCY": return M("PRODUCTION_EFFICIENCY",FindingSeverity.Warning,"PRODUCTION","بهره\u200Cوری تولید پایین\u200Cتر از حد است","PRODEFF");
                    case "PRODUCTION.YIELD": return M("PRODUCTION_YIELD",FindingSeverity.Warning,"PRODUCTION","بازده تولید پایین\u200Cتر از حد است","PRODYIELD");
                    default: return M("PRODUCTION_FINDING",FindingSeverity.Warning,"PRODUCTION","یافته تولید","PROD");
                }
            }
            /// <summary>
            /// Short factory that fills the five fields in the order the switch cases pass them.
            /// </summary>
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,EntityType=e,Title=title,Prefix=p};}
        }
    }
}
