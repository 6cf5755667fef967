/*
 * Runs one management rule by comparing a current period with the equally long period just before
 * it. The agent parses JSON settings and takes a reference date from the Persian financial year.
 * It derives both date windows, passes them as yyyy/MM/dd strings to the repository, and maps each
 * returned row to a finding through ManagementFindingBuilder. The per-code Meta table sets the
 * finding type, severity, entity kind, title and fingerprint prefix, and nothing is kept between
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Management;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Management
{
    internal sealed class ManagementRuleAgent : ITorrevanAgent
    {
        private readonly IManagementAgentRepository _repository;

        public ManagementRuleAgent(string code, IManagementAgentRepository repository)
        {
            AgentCode = code;
            _repository = repository;
        }

        public string AgentCode { get; private set; }

        /// <summary>
        /// Synchronous work wrapped in a completed task. Cancellation is checked only per row,
        /// after the query returns.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            var cfg = ManagementAgentConfig.Parse(context.ConfigJson);
            var now = ManagementDateSupport.Ref(context.FinancialYear);
            // Both windows are inclusive and PeriodDays long. With the default of 30 and reference
            // day D, the current window is D-29 to D and the previous one is D-59 to D-30. With
            // PeriodDays 1, the current window is D alone and the previous one is D-1 alone.
            var currentFrom = now.AddDays(-cfg.PeriodDays + 1);
            var previousTo = currentFrom.AddDays(-1);
            var previousFrom = previousTo.AddDays(-cfg.PeriodDays + 1);
            var options = new ManagementQueryOptions { MaxRows=cfg.MaxRows, PeriodDays=cfg.PeriodDays, MinimumAmount=cfg.MinimumAmount, ChangePercent=cfg.ChangePercent, ConcentrationPercent=cfg.ConcentrationPercent, MarginDropPercent=cfg.MarginDropPercent };
            var total = Stopwatch.StartNew(); var db = Stopwatch.StartNew();
            var rows = _repository.GetAlerts(context.DatabaseName, AgentCode, context.FinancialYear, ManagementDateSupport.P(now), ManagementDateSupport.P(currentFrom), ManagementDateSupport.P(previousFrom), ManagementDateSupport.P(previousTo), options);
            // db stops right after the query, so DatabaseTimeMs excludes finding construction;
            // total keeps running until the loop ends.
            db.Stop();
            var findings=new List<AgentFinding>(); foreach(var r in rows){ cancellationToken.ThrowIfCancellationRequested(); findings.Add(ManagementFindingBuilder.Build(AgentCode,r)); } total.Stop();
            // Success is true whenever no exception escapes; RowsRead and FindingsCount match
            // one-to-one.
            var result=new AgentResult{Success=true,Message=findings.Count+" management finding(s)."};result.Findings.AddRange(findings);result.Metrics.RowsRead=rows.Count;result.Metrics.FindingsCount=findings.Count;result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;result.Metrics.DurationMs=total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
    }

    internal sealed class ManagementAgentConfig
    {
        public int MaxRows{get;set;} public int PeriodDays{get;set;} public decimal MinimumAmount{get;set;} public decimal ChangePercent{get;set;} public decimal ConcentrationPercent{get;set;} public decimal MarginDropPercent{get;set;}
        /// <summary>
        /// The defaults are 500 rows, a 30-day period, amount 0, change 20, concentration 30 and
        /// margin drop 5. Blank JSON keeps them, and any exception from deserializing is swallowed,
        /// leaving them in place.
        /// </summary>
        public static ManagementAgentConfig Parse(string json){var c=new ManagementAgentConfig{MaxRows=500,PeriodDays=30,MinimumAmount=0,ChangePercent=20,ConcentrationPercent=30,MarginDropPercent=5};if(string.IsNullOrWhiteSpace(json))return c;try{var d=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);c.MaxRows=I(d,"MaxRows",c.MaxRows,1,5000);c.PeriodDays=I(d,"PeriodDays",c.PeriodDays,1,365);c.MinimumAmount=D(d,"MinimumAmount",c.MinimumAmount);c.ChangePercent=D(d,"ChangePercent",c.ChangePercent);c.ConcentrationPercent=D(d,"ConcentrationPercent",c.ConcentrationPercent);c.MarginDropPercent=D(d,"MarginDropPercent",c.MarginDropPercent);}catch{}return c;}
        /// <summary>
        /// Clamps to the range from min to max, so PeriodDays 400 becomes 365 and 0 becomes 1. A
        /// missing key or a non-integer text keeps the fallback.
        /// </summary>
        private static int I(Dictionary<string,object> d,string k,int f,int min,int max){object v;int r;if(d==null||!d.TryGetValue(k,out v)||!int.TryParse(Convert.ToString(v),out r))return f;if(r<min)r=min;if(r>max)r=max;return r;}
        /// <summary>
        /// Invariant-culture decimal parse with NumberStyles.Any. No clamping is applied, so the
        /// percentages can be negative or above 100.
        /// </summary>
        private static decimal D(Dictionary<string,object> d,string k,decimal f){object v;decimal r;return d!=null&&d.TryGetValue(k,out v)&&decimal.TryParse(Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out r)?r:f;}
    }

    internal static class ManagementDateSupport
    {
        /// <summary>
        /// Today if it lies in Persian year y. Otherwise it is day 29 of month 12 of y, and today
        /// again if the calendar cannot build that date.
        /// </summary>
        public static DateTime Ref(int y){var p=new System.Globalization.PersianCalendar();var n=DateTime.Today;if(p.GetYear(n)==y)return n;try{return p.ToDateTime(y,12,29,0,0,0,0);}catch{return n;}}
        /// <summary>
        /// Persian date as zero-padded year/month/day, for example "1403/01/05".
        /// </summary>
        public static string P(DateTime d){var p=new System.Globalization.PersianCalendar();return string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",p.GetYear(d),p.GetMonth(d),p.GetDayOfMonth(d));}
    }

    internal static class ManagementFindingBuilder
    {
        public static AgentFinding Build(string code,ControlAlertItem r)
        {
            // The id comes from a non-empty GUID, then EntityId, then Number, then "SUMMARY"; only
            // nulls are skipped.
            var m=Meta.For(code);string id=r.EntityGuid!=Guid.Empty?r.EntityGuid.ToString("D"):r.EntityId??r.Number??"SUMMARY";var p=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Date))p.Add("تاریخ: "+r.Date);if(!string.IsNullOrWhiteSpace(r.Name))p.Add("عنوان: "+r.Name);if(!string.IsNullOrWhiteSpace(r.Code))p.Add("کد: "+r.Code);
            // The amount pair is shown when either value is non-zero. Formatting uses two decimals
            // in the current culture.
            if(!string.IsNullOrWhiteSpace(r.GroupName))p.Add("گروه: "+r.GroupName);if(r.Amount!=0||r.CompareAmount!=0)p.Add("مقدار: "+r.Amount.ToString("N2")+" | مقایسه: "+r.CompareAmount.ToString("N2"));
            if(r.Difference!=0)p.Add("اختلاف: "+r.Difference.ToString("N2"));if(r.PercentValue!=0)p.Add("درصد/شاخص: "+r.PercentValue.ToString("N2"));if(r.Count1!=0)p.Add("تعداد: "+r.Count1);
            if(!string.IsNullOrWhiteSpace(r.Status))p.Add("وضعیت: "+r.Status);if(!string.IsNullOrWhiteSpace(r.Description))p.Add(r.Description);if(!string.IsNullOrWhiteSpace(r.Extra1))p.Add(r.Extra1);if(!string.IsNullOrWhiteSpace(r.Extra2))p.Add(r.Extra2);
            // The fingerprint is the prefix plus the cleaned id and date; id "C7" with date
            // "1403/02/01" under MANAGEMENT.CASH.TREND gives "MCASH:C714030201".
            return new AgentFinding{FindingType=m.Type,Severity=m.Severity,EntityType=m.Entity,EntityId=id,Title=m.Title,Description=string.Join(" | ",p.ToArray()),Fingerprint=m.Prefix+":"+Clean(id+":"+r.Date),DetectedDate=DateTime.UtcNow,DataJson=new JavaScriptSerializer().Serialize(r)};
        }
        /// <summary>
        /// Removes spaces, slashes, colons and backslashes so the fingerprint is one unbroken
        /// token.
        /// </summary>
        private static string Clean(string s){ return (s ?? "NA").Replace(" ", "").Replace("/", "").Replace(":", "").Replace("\\", ""); }
        private sealed class Meta
        {
            public string Type,Entity,Title,Prefix;public FindingSeverity Severity;
            /// <summary>
            /// Matching ignores case, and null is treated as empty; all twelve registered codes
            /// have a case, and others fall to MAN.
            /// </summary>
            public static Meta For(string c){switch((c??"").ToUpperInvariant()){
                case "MANAGEMENT.CEO.DAILY_BRIEF":return M("CEO_DAILY_BRIEF",FindingSeverity.Info,"MANAGEMENT_SUMMARY","گزارش روزانه مدیرعامل","MCEO");
                case "MANAGEMENT.CFO.DAILY_BRIEF":return M("CFO_DAILY_BRIEF",FindingSeverity.Info,"MANAGEMENT_SUMMARY","گزارش روزانه مدیر مالی","MCFO");
                case "MANAGEMENT.WEEKLY_BRIEF":return M("WEEKLY_BRIEF",FindingSeverity.Info,"MANAGEMENT_SUMMARY","گزارش هفتگی مدیریت","MWEEK");
                case "MANAGEMENT.MONTHLY_FINANCIAL_BRIEF":return M("MONTHLY_FINANCIAL_BRIEF",FindingSeverity.Info,"MANAGEMENT_SUMMARY","گزارش ماهانه مالی","MMONTH");
                case "MANAGEMENT.REVENUE.TREND":return M("REVENUE_TREND",FindingSeverity.Info,"MANAGEMENT_SUMMARY","روند درآمد","MREV");
                case "MANAGEMENT.PROFIT.TREND":return M("PROFIT_TREND",FindingSeverity.Info,"MANAGEMENT_SUMMARY","روند سود","MPROFIT");
                case "MANAGEMENT.CASH.TREND":return M("CASH_TREND",FindingSeverity.Info,"MANAGEMENT_SUMMARY","روند نقدینگی","MCASH");
                case "MANAGEMENT.WORKING_CAPITAL":return M("WORKING_CAPITAL",FindingSeverity.Info,"MANAGEMENT_SUMMARY","سرمایه در گردش","MWC");
                case "MANAGEMENT.CUSTOMER.CONCENTRATION":return M("CUSTOMER_CONCENTRATION",FindingSeverity.Warning,"CUSTOMER","ریسک تمرکز مشتری","MCUST");
                case "MANAGEMENT.SUPPLIER.CONCENTRATION":return M("SUPPLIER_CONCENTRATION",FindingSeverity.Warning,"SUPPLIER","ریسک تمرکز تامین‌کننده","MSUP");
                case "MANAGEMENT.EXPENSE.GROWTH":return M("EXPENSE_GROWTH",FindingSeverity.Warning,"MANAGEMENT_SUMMARY","رشد هزینه‌ها","MEXP");
                case "MANAGEMENT.MARGIN.EROSION":return M("MARGIN_EROSION",FindingSeverity.Warning,"MANAGEMENT_SUMMARY","افت حاشیه سود","MMARGIN");
                default:return M("MANAGEMENT_FINDING",FindingSeverity.Warning,"MANAGEMENT","یافته کنترلی","MAN");
            }}
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p};}
        }
    }
}
