/*
 * Registers ten audit rule agents that turn alert rows from one shared repository into findings.
 * Register builds one AuditRuleAgent per rule code and passes it to the registry with a 180-minute
 * TimeSpan. On each run the agent parses its JSON config and picks a reference date from the
 * financial year. It asks the repository for rows in a Persian-calendar date window and hands each
 * row to AuditFindingBuilder, which gets type, severity, entity type, title and fingerprint prefix
 * from the rule code. Row counts and timings go into the result metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Audit;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Agents.Audit
{
    public static class AuditCompleteAgentPack
    {
        /// <summary>
        /// Every code registered here has its own case in AuditFindingBuilder.Meta.For, so none of
        /// them falls to the generic default metadata. 180 minutes becomes a three-hour TimeSpan.
        /// </summary>
        public static void Register(AgentRegistry registry,IAuditAgentRepository repository)
        {
            Register(registry,repository,"AUDIT.DUPLICATE.TRANSACTION",180);
            Register(registry,repository,"AUDIT.USER.UNUSUAL_ACTIVITY",180);
            Register(registry,repository,"AUDIT.AFTER_HOURS.TRANSACTION",180);
            Register(registry,repository,"AUDIT.MASS.DELETION",180);
            Register(registry,repository,"AUDIT.MASS.MODIFICATION",180);
            Register(registry,repository,"AUDIT.BACKDATED.TRANSACTION",180);
            Register(registry,repository,"AUDIT.HIGH_VALUE.TRANSACTION",180);
            Register(registry,repository,"AUDIT.REPEATED.CANCEL_RECREATE",180);
            Register(registry,repository,"AUDIT.PERMISSION.ABUSE",180);
            Register(registry,repository,"AUDIT.MASTER_DATA.CHANGE",180);
        }
        private static void Register(AgentRegistry registry,IAuditAgentRepository repository,string code,int minutes)
        {
            registry.Register(new AuditRuleAgent(code,repository),TimeSpan.FromMinutes(minutes));
        }
    }
    /// <summary>
    /// Holds only its rule code and the shared repository, so nothing carries over between runs.
    /// AgentCode is passed both to the repository and to the finding builder.
    /// </summary>
    internal sealed class AuditRuleAgent:ITorrevanAgent
    {
        private readonly IAuditAgentRepository _repository;
        public AuditRuleAgent(string code,IAuditAgentRepository repository){AgentCode=code;_repository=repository;}
        public string AgentCode{get;private set;}
        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            // Config is parsed on every run, so a changed ConfigJson applies from the next
            // execution. The parsed values are copied unchanged into AuditQueryOptions for the
            // repository.
            AuditAgentConfig config=AuditAgentConfig.Parse(context.ConfigJson);DateTime reference=AuditDateSupport.Ref(context.FinancialYear);
            AuditQueryOptions q=new AuditQueryOptions{MaxRows=config.MaxRows,LookbackDays=config.LookbackDays,StartHour=config.StartHour,EndHour=config.EndHour,MassCount=config.MassCount,MinimumAmount=config.MinimumAmount,ActivityMultiplier=config.ActivityMultiplier};
            // Both watches start together. db stops right after GetAlerts, so DatabaseTimeMs
            // covers only the repository call, while DurationMs also counts building the findings.
            // Neither counts the config parsing that ran before.
            Stopwatch total=Stopwatch.StartNew();Stopwatch db=Stopwatch.StartNew();
            // The reference date goes first and the date LookbackDays earlier goes second. With
            // the default 30 days and reference 1401/12/29, the second string is 1401/11/29.
            IReadOnlyList<ControlAlertItem> rows=_repository.GetAlerts(context.DatabaseName,AgentCode,context.FinancialYear,AuditDateSupport.P(reference),AuditDateSupport.P(reference.AddDays(-config.LookbackDays)),q);
            db.Stop();
            List<AgentFinding> findings=new List<AgentFinding>();
            foreach(ControlAlertItem r in rows)
            {
                // Checked once per row, before that row is built. An OperationCanceledException
                // ends the run, and no partial result is returned.
                cancellationToken.ThrowIfCancellationRequested();
                findings.Add(AuditFindingBuilder.Build(AgentCode,r));
            }
            total.Stop();
            // Success is set whenever the loop finishes, including for zero rows ("0 audit
            // finding(s)."). Each row yields exactly one finding, so RowsRead equals
            // FindingsCount.
            AgentResult result=new AgentResult{Success=true,Message=findings.Count+" audit finding(s)."};
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead=rows.Count;result.Metrics.FindingsCount=findings.Count;
            result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;result.Metrics.DurationMs=total.ElapsedMilliseconds;
            // All work runs synchronously, and the returned task is already complete.
            return Task.FromResult(result);
        }
    }
    internal sealed class AuditAgentConfig
    {
        public int MaxRows{get;set;}
        public int LookbackDays{get;set;}
        public int StartHour{get;set;}
        public int EndHour{get;set;}
        public int MassCount{get;set;}
        public decimal MinimumAmount{get;set;}
        public decimal ActivityMultiplier{get;set;}
        public static AuditAgentConfig Parse(string json)
        {
            // These defaults stand when ConfigJson is null, empty or whitespace, and for any key
            // the JSON leaves out.
            AuditAgentConfig c=new AuditAgentConfig{MaxRows=500,LookbackDays=30,StartHour=7,EndHour=22,MassCount=10,MinimumAmount=100000000m,ActivityMultiplier=3m};
            if(string.IsNullOrWhiteSpace(json))return c;
            try
            {
                // If deserialization throws, the empty catch returns c with its defaults.
                Dictionary<string,object> d=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
                // Out-of-range integers are clamped, not rejected. MaxRows 9000 becomes 5000,
                // StartHour -2 becomes 0, and MassCount 1 becomes 2.
                c.MaxRows=I(d,"MaxRows",500,1,5000);c.LookbackDays=I(d,"LookbackDays",30,1,3650);c.StartHour=I(d,"StartHour",7,0,23);
                // The two decimal keys have no range limit; any value that parses is used as is.
                c.EndHour=I(d,"EndHour",22,0,23);c.MassCount=I(d,"MassCount",10,2,1000000);c.MinimumAmount=D(d,"MinimumAmount",c.MinimumAmount);
                c.ActivityMultiplier=D(d,"ActivityMultiplier",3m);
            }
            catch{}
            return c;
        }
        /// <summary>
        /// Returns the fallback f when d is null, the key is absent or the value's text is not an
        /// integer. A fractional value such as 2.5 fails int.TryParse and also gets f. Otherwise
        /// the value is clamped to min..max.
        /// </summary>
        private static int I(Dictionary<string,object> d,string k,int f,int min,int max){object v;int x;if(d==null||!d.TryGetValue(k,out v)||!int.TryParse(Convert.ToString(v),out x))return f;if(x<min)x=min;if(x>max)x=max;return x;}
        /// <summary>
        /// Uses the invariant culture with NumberStyles.Any. A string value such as "1e8" or
        /// "100,000,000" therefore yields 100000000; anything unparseable yields f.
        /// </summary>
        private static decimal D(Dictionary<string,object> d,string k,decimal f){object v;decimal x;return d!=null&&d.TryGetValue(k,out v)&&decimal.TryParse(Convert.ToString(v,CultureInfo.InvariantCulture),NumberStyles.Any,CultureInfo.InvariantCulture,out x)?x:f;}
    }
    internal static class AuditDateSupport
    {
        /// <summary>
        /// Returns today when today's Persian year equals y. Otherwise it returns the 29th of month
        /// 12 of year y, e.g. y = 1401 run during 1402 gives 1401/12/29. If PersianCalendar cannot
        /// convert the year, the catch falls back to today.
        /// </summary>
        public static DateTime Ref(int y){var p=new PersianCalendar();DateTime t=DateTime.Today;if(p.GetYear(t)==y)return t;try{return p.ToDateTime(y,12,29,0,0,0,0);}catch{return t;}}
        /// <summary>
        /// Zero-padded year/month/day such as "1402/05/07". The invariant culture keeps ASCII
        /// digits whatever the thread culture.
        /// </summary>
        public static string P(DateTime d){var p=new PersianCalendar();return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",p.GetYear(d),p.GetMonth(d),p.GetDayOfMonth(d));}
    }
    internal static class AuditFindingBuilder
    {
        public static AgentFinding Build(string code,ControlAlertItem r)
        {
            Meta m=Meta.For(code);
            // Fallback chain: a non-empty Guid in "D" form, else EntityId, else Number, else
            // "SUMMARY". ?? skips only null, so an empty EntityId string is kept as the id.
            string entityId=r.EntityGuid!=Guid.Empty?r.EntityGuid.ToString("D"):(r.EntityId??r.Number??"SUMMARY");
            var parts=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Date))parts.Add("تاریخ: "+r.Date);
            if(!string.IsNullOrWhiteSpace(r.Name))parts.Add("عنوان: "+r.Name);
            if(!string.IsNullOrWhiteSpace(r.Code))parts.Add("کد: "+r.Code);
            if(!string.IsNullOrWhiteSpace(r.GroupName))parts.Add("گروه: "+r.GroupName);
            // Both amounts are shown together when either one is non-zero, so a zero partner still
            // appears. N2 uses the current culture: 1234.5 prints as 1,234.50 under en-US.
            if(r.Amount!=0m||r.CompareAmount!=0m)parts.Add("مقدار: "+r.Amount.ToString("N2")+" | مقایسه: "+r.CompareAmount.ToString("N2"));
            if(r.Difference!=0m)parts.Add("اختلاف: "+r.Difference.ToString("N2"));
            if(r.PercentValue!=0m)parts.Add("درصد/شاخص: "+r.PercentValue.ToString("N2"));
            if(r.Count1!=0)parts.Add("تعداد: "+r.Count1.ToString());
            if(!string.IsNullOrWhiteSpace(r.Status))parts.Add("وضعیت: "+r.Status);
            // Description, Extra1 and Extra2 are appended unlabelled, after all the labelled
            // entries.
            if(!string.IsNullOrWhiteSpace(r.Description))parts.Add(r.Description);
            if(!string.IsNullOrWhiteSpace(r.Extra1))parts.Add(r.Extra1);
            if(!string.IsNullOrWhiteSpace(r.Extra2))parts.Add(r.Extra2);
            // The fingerprint leaves out DetectedDate, so it repeats across runs for the same
            // entity and date. Prefix AUDDUP, id INV-17 and date 1402/05/07 give
            // AUDDUP:INV-1714020507; a null Date gives AUDDUP:INV-17.
            return new AgentFinding { FindingType=m.Type,Severity=m.Severity,EntityType=m.Entity,EntityId=entityId,Title=m.Title,Description=string.Join(" | ",parts.ToArray()),Fingerprint=m.Prefix+":"+Clean(entityId+":"+r.Date),DetectedDate=DateTime.UtcNow,DataJson=new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(r)};
        }
        /// <summary>
        /// Strips spaces, slashes, colons and backslashes, leaving the colon after the prefix as
        /// the only separator.
        /// </summary>
        private static string Clean(string s){return(s??"NA").Replace(" ","").Replace("/","").Replace(":","").Replace("\\","");}
        private sealed class Meta
        {
            /// <summary>
            /// The field order here differs from M's parameter order (type, severity, entity,
            /// title, prefix), and swapping two string arguments in a case still compiles.
            /// </summary>
            public string Type,Entity,Title,Prefix;public FindingSeverity Severity;
            public static Meta For(string c)
            {
                // Matching ignores case. A null code becomes empty and gets the generic AUD
                // metadata.
                switch((c??"").ToUpperInvariant())
                {
                    case "AUDIT.DUPLICATE.TRANSACTION":return M("AUDIT_DUPLICATE_TRANSACTION",FindingSeverity.High,"AUDIT_TRANSACTION","تراکنش تکراری شناسایی شد","AUDDUP");
                    case "AUDIT.USER.UNUSUAL_ACTIVITY":return M("AUDIT_USER_UNUSUAL_ACTIVITY",FindingSeverity.Warning,"USER_ACTIVITY","فعالیت غیرعادی کاربر","AUDUSR");
                    case "AUDIT.AFTER_HOURS.TRANSACTION":return M("AUDIT_AFTER_HOURS",FindingSeverity.Warning,"AUDIT_TRANSACTION","ثبت خارج از ساعات معمول","AUDHOUR");
                    case "AUDIT.MASS.DELETION":return M("AUDIT_MASS_DELETION",FindingSeverity.High,"USER_ACTIVITY","حذف گروهی مشکوک","AUDDEL");
                    case "AUDIT.MASS.MODIFICATION":return M("AUDIT_MASS_MODIFICATION",FindingSeverity.Warning,"USER_ACTIVITY","ویرایش گروهی مشکوک","AUDMOD");
                    case "AUDIT.BACKDATED.TRANSACTION":return M("AUDIT_BACKDATED",FindingSeverity.Warning,"AUDIT_TRANSACTION","ثبت با تاریخ گذشته","AUDBACK");
                    case "AUDIT.HIGH_VALUE.TRANSACTION":return M("AUDIT_HIGH_VALUE",FindingSeverity.Warning,"AUDIT_TRANSACTION","تراکنش با مبلغ بالا","AUDHIGH");
                    case "AUDIT.REPEATED.CANCEL_RECREATE":return M("AUDIT_CANCEL_RECREATE",FindingSeverity.Warning,"SALE_FACTOR","ابطال و ثبت مجدد مکرر","AUDCAN");
                    case "AUDIT.PERMISSION.ABUSE":return M("AUDIT_PERMISSION_ABUSE",FindingSeverity.High,"USER_ACTIVITY","الگوی استفاده مشکوک از دسترسی","AUDPERM");
                    case "AUDIT.MASTER_DATA.CHANGE":return M("AUDIT_MASTER_DATA_CHANGE",FindingSeverity.Information,"MASTER_DATA","تغییر اطلاعات پایه","AUDMD");
                    default:return M("AUDIT_FINDING",FindingSeverity.Warning,"AUDIT","یافته کنترلی","AUD");
                }
            }
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p};}
        }
    }
}
