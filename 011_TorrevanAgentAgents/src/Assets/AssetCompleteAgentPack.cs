/*
 * Turns fixed-asset alert rows into findings, one agent per rule code. Register creates an
 * AssetRuleAgent for each code, all sharing one repository, and gives the registry a per-code
 * interval. On each run the agent parses its JSON settings and derives a reference date, month and
 * stale cutoff from the financial year. It then queries the repository and maps every row through
 * AssetFindingBuilder, whose Meta table supplies the type, severity, entity kind, title and
 * fingerprint prefix for each code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Assets;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Assets
{
    public static class AssetCompleteAgentPack
    {
        /// <summary>
        /// Each code in the array becomes its own agent. A code added here also needs a case in
        /// Meta.For; otherwise its findings get the generic ASSET_FINDING metadata.
        /// </summary>
        public static void Register(AgentRegistry registry, IAssetAgentRepository repository)
        {
            var codes = new[]
            {
                "ASSET.DEPRECIATION.DUE","ASSET.DEPRECIATION.CONTROL","ASSET.DEPRECIATION.MISSING",
                "ASSET.TRANSFER","ASSET.DISPOSAL","ASSET.SALE","ASSET.REVALUATION","ASSET.LOCATION",
                "ASSET.CUSTODIAN","ASSET.IDLE","ASSET.AGE","ASSET.BOOK_VALUE.ANOMALY","ASSET.REGISTER.RECONCILIATION"
            };
            foreach (var code in codes) registry.Register(new AssetRuleAgent(code, repository), TimeSpan.FromMinutes(ResolveMinutes(code)));
        }

        /// <summary>
        /// Picks the interval in minutes. Any depreciation code, such as
        /// "ASSET.DEPRECIATION.MISSING", gives 180, and so do transfer, disposal and sale. Every
        /// other code, such as "ASSET.IDLE", falls through to 720.
        /// </summary>
        private static int ResolveMinutes(string code)
        {
            if (code.StartsWith("ASSET.DEPRECIATION.", StringComparison.OrdinalIgnoreCase)) return 180;
            // Unlike the prefix test above, which ignores case, these comparisons are exact and
            // case-sensitive.
            if (code == "ASSET.TRANSFER" || code == "ASSET.DISPOSAL" || code == "ASSET.SALE") return 180;
            return 720;
        }
    }

    internal sealed class AssetRuleAgent : ITorrevanAgent
    {
        private readonly IAssetAgentRepository _repository;
        public AssetRuleAgent(string code, IAssetAgentRepository repository) { AgentCode = code; _repository = repository; }
        public string AgentCode { get; private set; }

        /// <summary>
        /// Runs synchronously and returns an already completed task. The repository query finishes
        /// before any cancellation check, so a cancel only takes effect while rows are being
        /// converted.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            var cfg = AssetAgentConfig.Parse(context.ConfigJson);
            var now = AssetDateSupport.GetReferenceDate(context.FinancialYear);
            var month = AssetDateSupport.GetReferenceMonth(context.FinancialYear);
            // The stale cutoff lies StaleDays before the reference date; with the default of 180
            // it is 180 days back. Both dates reach the repository as Persian yyyy/MM/dd strings.
            var stale = now.AddDays(-cfg.StaleDays);
            var options = new AssetQueryOptions { MaxRows=cfg.MaxRows, StaleDays=cfg.StaleDays, AgeYears=cfg.AgeYears, MinimumAmount=cfg.MinimumAmount, BookValueTolerance=cfg.BookValueTolerance, DepreciationTolerance=cfg.DepreciationTolerance };
            // db times only the GetAlerts call, while total also covers building the findings;
            // they feed DatabaseTimeMs and DurationMs.
            var total=Stopwatch.StartNew(); var db=Stopwatch.StartNew();
            var rows=_repository.GetAlerts(context.DatabaseName,AgentCode,context.FinancialYear,month,AssetDateSupport.ToPersianDate(now),AssetDateSupport.ToPersianDate(stale),options); db.Stop();
            var findings=new List<AgentFinding>();
            foreach(var r in rows){cancellationToken.ThrowIfCancellationRequested();findings.Add(AssetFindingBuilder.Build(AgentCode,r));}
            total.Stop();
            // Success is true whenever this point is reached. RowsRead equals FindingsCount,
            // because each row yields exactly one finding.
            var result=new AgentResult{Success=true,Message=findings.Count+" asset finding(s)."};result.Findings.AddRange(findings);result.Metrics.RowsRead=rows.Count;result.Metrics.FindingsCount=findings.Count;result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;result.Metrics.DurationMs=total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
    }

    internal sealed class AssetAgentConfig
    {
        public int MaxRows{get;set;} public int StaleDays{get;set;} public int AgeYears{get;set;} public decimal MinimumAmount{get;set;} public decimal BookValueTolerance{get;set;} public decimal DepreciationTolerance{get;set;}
        /// <summary>
        /// Starts from fixed defaults: 500 rows, 180 stale days, 10 years, amount 0, and both
        /// tolerances 1. It overrides only keys that are present and parse, and blank JSON returns
        /// the defaults.
        /// </summary>
        public static AssetAgentConfig Parse(string json)
        {
            var c=new AssetAgentConfig{MaxRows=500,StaleDays=180,AgeYears=10,MinimumAmount=0,BookValueTolerance=1,DepreciationTolerance=1};
            if(string.IsNullOrWhiteSpace(json))return c;
            // If deserialization throws, the empty catch leaves the defaults in place, so bad
            // settings do not fail the run.
            try{var d=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);c.MaxRows=I(d,"MaxRows",c.MaxRows,1,5000);c.StaleDays=I(d,"StaleDays",c.StaleDays,1,36500);c.AgeYears=I(d,"AgeYears",c.AgeYears,1,100);c.MinimumAmount=D(d,"MinimumAmount",c.MinimumAmount);c.BookValueTolerance=D(d,"BookValueTolerance",c.BookValueTolerance);c.DepreciationTolerance=D(d,"DepreciationTolerance",c.DepreciationTolerance);}catch{}
            return c;
        }
        /// <summary>
        /// Reads an integer and clamps it to the range from min to max: MaxRows 9000 becomes 5000,
        /// and 0 becomes 1. A missing key or a non-integer such as "12.5" keeps the fallback.
        /// </summary>
        private static int I(Dictionary<string,object> d,string k,int f,int min,int max){object v;int r;if(d==null||!d.TryGetValue(k,out v)||!int.TryParse(Convert.ToString(v),out r))return f;return Math.Max(min,Math.Min(max,r));}
        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Any, so "1,000.5" becomes 1000.5.
        /// There is no range clamp, so negative values pass through.
        /// </summary>
        private static decimal D(Dictionary<string,object> d,string k,decimal f){object v;decimal r;return d!=null&&d.TryGetValue(k,out v)&&decimal.TryParse(Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out r)?r:f;}
    }

    internal static class AssetDateSupport
    {
        /// <summary>
        /// When today falls in Persian year y, the reference date is today. For any other year it
        /// is day 29 of month 12 of y, and if the calendar rejects that date the method falls back
        /// to today.
        /// </summary>
        public static DateTime GetReferenceDate(int y){var p=new System.Globalization.PersianCalendar();var n=DateTime.Today;if(p.GetYear(n)==y)return n;try{return p.ToDateTime(y,12,29,0,0,0,0);}catch{return n;}}
        /// <summary>
        /// Same split as GetReferenceDate: the current Persian month in the current year, otherwise
        /// 12.
        /// </summary>
        public static int GetReferenceMonth(int y){var p=new System.Globalization.PersianCalendar();var n=DateTime.Today;return p.GetYear(n)==y?p.GetMonth(n):12;}
        /// <summary>
        /// Zero-padded Persian year/month/day; for example, year 1403, month 1, day 5 gives
        /// "1403/01/05".
        /// </summary>
        public static string ToPersianDate(DateTime d){var p=new System.Globalization.PersianCalendar();return string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",p.GetYear(d),p.GetMonth(d),p.GetDayOfMonth(d));}
    }

    internal static class AssetFindingBuilder
    {
        public static AgentFinding Build(string code, AssetAlertItem r)
        {
            // Entity id precedence is a non-empty EntityGuid in "D" form, then EntityId, then
            // Number, then "SUMMARY". The ?? chain skips only nulls, so an empty EntityId is kept.
            var m=Meta.For(code);string id=r.EntityGuid!=Guid.Empty?r.EntityGuid.ToString("D"):r.EntityId??r.Number??"SUMMARY";var p=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Number))p.Add("شماره: "+r.Number);if(!string.IsNullOrWhiteSpace(r.AssetName))p.Add("دارایی: "+r.AssetName+(string.IsNullOrWhiteSpace(r.PlaqueNo)?"":" | پلاک: "+r.PlaqueNo));
            if(!string.IsNullOrWhiteSpace(r.AssetKindName))p.Add("گروه: "+r.AssetKindName);
            // The cost, depreciation and book-value segment appears only when the price or the
            // depreciation is non-zero. It is formatted N0 in the current culture.
            if(r.PurchasePrice!=0||r.Depreciation!=0)p.Add("بهای ثبت: "+r.PurchasePrice.ToString("N0")+" | استهلاک: "+r.Depreciation.ToString("N0")+" | ارزش دفتری: "+r.BookValue.ToString("N0"));
            if(r.AgeYears!=0)p.Add("سن: "+r.AgeYears+" سال");if(!string.IsNullOrWhiteSpace(r.Location))p.Add("محل: "+r.Location);if(!string.IsNullOrWhiteSpace(r.Custodian))p.Add("تحویل‌گیرنده: "+r.Custodian);
            if(!string.IsNullOrWhiteSpace(r.Description))p.Add(r.Description);if(!string.IsNullOrWhiteSpace(r.Extra1))p.Add(r.Extra1);if(!string.IsNullOrWhiteSpace(r.Extra2))p.Add(r.Extra2);
            // The fingerprint joins the prefix with the cleaned id and row date. For example, id
            // "A12" with date "1403/05/10" under ASSET.AGE gives "ASTAGE:A1214030510".
            return new AgentFinding{FindingType=m.Type,Severity=m.Severity,EntityType=m.Entity,EntityId=id,Title=m.Title,Description=string.Join(" | ",p.ToArray()),Fingerprint=m.Prefix+":"+Clean(id+":"+r.Date),DetectedDate=DateTime.UtcNow,DataJson=new JavaScriptSerializer().Serialize(r)};
        }
        /// <summary>
        /// Strips spaces, slashes and colons; null becomes "NA".
        /// </summary>
        private static string Clean(string s){return (s??"NA").Replace(" ","").Replace("/","").Replace(":","");}
        private sealed class Meta
        {
            public string Type,Entity,Title,Prefix;public FindingSeverity Severity;
            public static Meta For(string c)
            {
                // Matching ignores case, and a null code counts as empty. Each registered code has
                // a case, and any other code gets the generic AST entry.
                switch((c??"").ToUpperInvariant()){
                    case "ASSET.DEPRECIATION.DUE":return M("ASSET_DEPRECIATION_DUE",FindingSeverity.Warning,"FIXED_ASSET","استهلاک سررسید شده است","ASTDEPDUE");
                    case "ASSET.DEPRECIATION.CONTROL":return M("ASSET_DEPRECIATION_CONTROL",FindingSeverity.Critical,"FIXED_ASSET","مغایرت محاسبه استهلاک","ASTDEPCTL");
                    case "ASSET.DEPRECIATION.MISSING":return M("ASSET_DEPRECIATION_MISSING",FindingSeverity.Critical,"FIXED_ASSET","استهلاک ثبت نشده است","ASTDEPMISS");
                    case "ASSET.TRANSFER":return M("ASSET_TRANSFER_CONTROL",FindingSeverity.Warning,"ASSET_TRANSFER","انتقال دارایی نیازمند بررسی است","ASTTRANS");
                    case "ASSET.DISPOSAL":return M("ASSET_DISPOSAL_CONTROL",FindingSeverity.Critical,"ASSET_DISPOSAL","اسقاط دارایی نیازمند بررسی است","ASTDISP");
                    case "ASSET.SALE":return M("ASSET_SALE_CONTROL",FindingSeverity.Critical,"ASSET_SALE","فروش دارایی نیازمند بررسی است","ASTSALE");
                    case "ASSET.REVALUATION":return M("ASSET_REVALUATION_CONTROL",FindingSeverity.Warning,"ASSET_REVALUATION","تجدید ارزیابی نیازمند بررسی است","ASTREV");
                    case "ASSET.LOCATION":return M("ASSET_LOCATION_CONTROL",FindingSeverity.Warning,"FIXED_ASSET","محل دارایی ناقص است","ASTLOC");
                    case "ASSET.CUSTODIAN":return M("ASSET_CUSTODIAN_CONTROL",FindingSeverity.Warning,"FIXED_ASSET","تحویل‌گیرنده دارایی مشخص نیست","ASTCUST");
                    case "ASSET.IDLE":return M("ASSET_IDLE",FindingSeverity.Warning,"FIXED_ASSET","دارایی بلااستفاده/کم‌تحرک شناسایی شد","ASTIDLE");
                    case "ASSET.AGE":return M("ASSET_AGE",FindingSeverity.Info,"FIXED_ASSET","دارایی با سن بالا شناسایی شد","ASTAGE");
                    case "ASSET.BOOK_VALUE.ANOMALY":return M("ASSET_BOOK_VALUE_ANOMALY",FindingSeverity.Critical,"FIXED_ASSET","ارزش دفتری غیرعادی است","ASTBV");
                    case "ASSET.REGISTER.RECONCILIATION":return M("ASSET_REGISTER_RECONCILIATION",FindingSeverity.Critical,"FIXED_ASSET","مغایرت ثبت دارایی ثابت","ASTREG");
                    default:return M("ASSET_FINDING",FindingSeverity.Warning,"FIXED_ASSET","یافته دارایی ثابت","AST");
                }
            }
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p};}
        }
    }
}
