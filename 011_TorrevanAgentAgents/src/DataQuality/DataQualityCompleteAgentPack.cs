/*
 * Registers nine data-quality rule agents that turn repository alert rows into findings. Each
 * agent reads MaxRows and MinimumNameLength from its JSON config and passes them, with its rule
 * code and the financial year, to the repository. It then builds one finding per returned row
 * through DataQualityFindingBuilder and records counts and timings. No date window is computed;
 * the repository receives the financial year alone. Every registered code has its own metadata
 * case.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.DataQuality;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Agents.DataQuality
{
    public static class DataQualityCompleteAgentPack
    {
        /// <summary>
        /// Each rule is registered with a 360-minute, six-hour TimeSpan and the same repository
        /// instance.
        /// </summary>
        public static void Register(AgentRegistry registry,IDataQualityAgentRepository repository)
        {
            Register(registry,repository,"DATA_QUALITY.CUSTOMER.MISSING_DATA",360);
            Register(registry,repository,"DATA_QUALITY.CUSTOMER.DUPLICATE",360);
            Register(registry,repository,"DATA_QUALITY.SUPPLIER.DUPLICATE",360);
            Register(registry,repository,"DATA_QUALITY.PERSON.DUPLICATE",360);
            Register(registry,repository,"DATA_QUALITY.PRODUCT.DUPLICATE",360);
            Register(registry,repository,"DATA_QUALITY.ORPHAN.RECORD",360);
            Register(registry,repository,"DATA_QUALITY.BROKEN.REFERENCE",360);
            Register(registry,repository,"DATA_QUALITY.ACCOUNTING.CODING_MISSING",360);
            Register(registry,repository,"DATA_QUALITY.INVALID.FISCAL_PERIOD",360);
        }
        private static void Register(AgentRegistry registry,IDataQualityAgentRepository repository,string code,int minutes)
        {
            registry.Register(new DataQualityRuleAgent(code,repository),TimeSpan.FromMinutes(minutes));
        }
    }
    /// <summary>
    /// Keeps only its rule code and repository, so each run depends solely on the context it is
    /// given.
    /// </summary>
    internal sealed class DataQualityRuleAgent:ITorrevanAgent
    {
        private readonly IDataQualityAgentRepository _repository;
        public DataQualityRuleAgent(string code,IDataQualityAgentRepository repository){AgentCode=code;_repository=repository;}
        public string AgentCode{get;private set;}
        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            DataQualityAgentConfig config=DataQualityAgentConfig.Parse(context.ConfigJson);
            DataQualityQueryOptions q=new DataQualityQueryOptions{MaxRows=config.MaxRows,MinimumNameLength=config.MinimumNameLength};
            // DatabaseTimeMs covers only GetAlerts. DurationMs adds the per-row building but not
            // the config parsing that ran first.
            Stopwatch total=Stopwatch.StartNew();Stopwatch db=Stopwatch.StartNew();
            IReadOnlyList<ControlAlertItem> rows=_repository.GetAlerts(context.DatabaseName,AgentCode,context.FinancialYear,q);
            db.Stop();
            List<AgentFinding> findings=new List<AgentFinding>();
            foreach(ControlAlertItem r in rows)
            {
                // Cancellation is observed only here. A cancel during the repository call is not
                // seen until the first row, and an empty result never checks it.
                cancellationToken.ThrowIfCancellationRequested();
                findings.Add(DataQualityFindingBuilder.Build(AgentCode,r));
            }
            total.Stop();
            // Zero rows still gives Success with the message "0 data-quality finding(s).".
            AgentResult result=new AgentResult{Success=true,Message=findings.Count+" data-quality finding(s)."};
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead=rows.Count;result.Metrics.FindingsCount=findings.Count;
            result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;result.Metrics.DurationMs=total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
    }
    internal sealed class DataQualityAgentConfig
    {
        public int MaxRows{get;set;}
        public int MinimumNameLength{get;set;}
        public static DataQualityAgentConfig Parse(string json)
        {
            // These defaults stand for null or blank JSON, and for any key that is absent or not
            // an integer.
            DataQualityAgentConfig c=new DataQualityAgentConfig{MaxRows=500,MinimumNameLength=3};
            if(string.IsNullOrWhiteSpace(json))return c;
            try
            {
                // JSON null deserializes to a null dictionary, so the TryGetValue below throws and
                // the empty catch leaves the defaults.
                Dictionary<string,object> d=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
                object v;int p;
                // Clamped to 1..5000, so 0 becomes 1 and 8000 becomes 5000.
                if(d.TryGetValue("MaxRows",out v)&&int.TryParse(Convert.ToString(v),out p))c.MaxRows=Math.Max(1,Math.Min(5000,p));
                // Clamped to 1..100. The value is only forwarded to the repository through the
                // query options.
                if(d.TryGetValue("MinimumNameLength",out v)&&int.TryParse(Convert.ToString(v),out p))c.MinimumNameLength=Math.Max(1,Math.Min(100,p));
            }
            catch{}
            return c;
        }
    }
    /// <summary>
    /// Follows the same row-to-finding layout as the audit builder, with its own metadata table.
    /// </summary>
    internal static class DataQualityFindingBuilder
    {
        public static AgentFinding Build(string code,ControlAlertItem r)
        {
            Meta m=Meta.For(code);
            // A row with no Guid, EntityId or Number gets "SUMMARY". All such rows for one rule
            // and date therefore share one fingerprint.
            string entityId=r.EntityGuid!=Guid.Empty?r.EntityGuid.ToString("D"):(r.EntityId??r.Number??"SUMMARY");
            var parts=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Date))parts.Add("تاریخ: "+r.Date);
            if(!string.IsNullOrWhiteSpace(r.Name))parts.Add("عنوان: "+r.Name);
            if(!string.IsNullOrWhiteSpace(r.Code))parts.Add("کد: "+r.Code);
            if(!string.IsNullOrWhiteSpace(r.GroupName))parts.Add("گروه: "+r.GroupName);
            // The compare amount is printed even when it is zero, provided Amount is not.
            if(r.Amount!=0m||r.CompareAmount!=0m)parts.Add("مقدار: "+r.Amount.ToString("N2")+" | مقایسه: "+r.CompareAmount.ToString("N2"));
            if(r.Difference!=0m)parts.Add("اختلاف: "+r.Difference.ToString("N2"));
            if(r.PercentValue!=0m)parts.Add("درصد/شاخص: "+r.PercentValue.ToString("N2"));
            if(r.Count1!=0)parts.Add("تعداد: "+r.Count1.ToString());
            if(!string.IsNullOrWhiteSpace(r.Status))parts.Add("وضعیت: "+r.Status);
            if(!string.IsNullOrWhiteSpace(r.Description))parts.Add(r.Description);
            if(!string.IsNullOrWhiteSpace(r.Extra1))parts.Add(r.Extra1);
            if(!string.IsNullOrWhiteSpace(r.Extra2))parts.Add(r.Extra2);
            // Clean keeps hyphens. Prefix DQCD with Guid 3f2504e0-4f89-11d3-9a0c-0305e82c3301 and
            // date 1402/01/15 gives DQCD:3f2504e0-4f89-11d3-9a0c-0305e82c330114020115.
            return new AgentFinding { FindingType=m.Type,Severity=m.Severity,EntityType=m.Entity,EntityId=entityId,Title=m.Title,Description=string.Join(" | ",parts.ToArray()),Fingerprint=m.Prefix+":"+Clean(entityId+":"+r.Date),DetectedDate=DateTime.UtcNow,DataJson=new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(r)};
        }
        private static string Clean(string s){return(s??"NA").Replace(" ","").Replace("/","").Replace(":","").Replace("\\","");}
        private sealed class Meta
        {
            public string Type,Entity,Title,Prefix;public FindingSeverity Severity;
            public static Meta For(string c)
            {
                // Codes are upper-cased before matching. Anything unknown gets Warning severity
                // and the DAT prefix.
                switch((c??"").ToUpperInvariant())
                {
                    case "DATA_QUALITY.CUSTOMER.MISSING_DATA":return M("DQ_CUSTOMER_MISSING",FindingSeverity.Warning,"CUSTOMER","اطلاعات ناقص مشتری","DQCM");
                    case "DATA_QUALITY.CUSTOMER.DUPLICATE":return M("DQ_CUSTOMER_DUPLICATE",FindingSeverity.High,"CUSTOMER","مشتری تکراری","DQCD");
                    case "DATA_QUALITY.SUPPLIER.DUPLICATE":return M("DQ_SUPPLIER_DUPLICATE",FindingSeverity.High,"SUPPLIER","تامین‌کننده تکراری","DQSD");
                    case "DATA_QUALITY.PERSON.DUPLICATE":return M("DQ_PERSON_DUPLICATE",FindingSeverity.High,"PERSON","شخص تکراری","DQPD");
                    // Each rule has a distinct prefix (person DQPD, product DQKD). Keeping them
                    // distinct stops fingerprints from different rules coinciding for the same id
                    // and date.
                    case "DATA_QUALITY.PRODUCT.DUPLICATE":return M("DQ_PRODUCT_DUPLICATE",FindingSeverity.High,"PRODUCT","کالای تکراری","DQKD");
                    case "DATA_QUALITY.ORPHAN.RECORD":return M("DQ_ORPHAN_RECORD",FindingSeverity.High,"DATA_RECORD","رکورد بدون مرجع","DQOR");
                    case "DATA_QUALITY.BROKEN.REFERENCE":return M("DQ_BROKEN_REFERENCE",FindingSeverity.High,"DATA_RECORD","مرجع نامعتبر","DQBR");
                    case "DATA_QUALITY.ACCOUNTING.CODING_MISSING":return M("DQ_ACCOUNTING_CODING",FindingSeverity.High,"ACCOUNTING","کدینگ حسابداری ناقص","DQAC");
                    case "DATA_QUALITY.INVALID.FISCAL_PERIOD":return M("DQ_INVALID_FISCAL_PERIOD",FindingSeverity.High,"ACCOUNTING","دوره مالی نامعتبر","DQFP");
                    default:return M("DATAQUALITY_FINDING",FindingSeverity.Warning,"DATAQUALITY","یافته کنترلی","DAT");
                }
            }
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p};}
        }
    }
}
