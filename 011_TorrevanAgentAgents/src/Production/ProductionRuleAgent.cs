/*
 * Runs one production rule code against the repository and turns each returned row into a finding.
 * ExecuteAsync reads settings through ProductionAgentConfig and picks a reference date with
 * ProductionDateSupport. From that date it derives a lookback date and a staleness cut-off, and
 * sends all three to the repository as Persian yyyy/MM/dd strings together with the thresholds.
 * Rows are mapped through ProductionFindingBuilder, and the repository time and the total time are
 * recorded in the result metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Production;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Agents.Production
{
    /// <summary>
    /// One instance per rule code; the code selects both the stale-day rule below and the query the
    /// repository is asked for.
    /// </summary>
    internal sealed class ProductionRuleAgent : ITorrevanAgent
    {
        private readonly IProductionAgentRepository _repository;
        /// <summary>
        /// A null code or repository is rejected at construction, so ExecuteAsync can rely on both.
        /// </summary>
        public ProductionRuleAgent(string code, IProductionAgentRepository repository){ AgentCode=code ?? throw new ArgumentNullException("code"); _repository=repository ?? throw new ArgumentNullException("repository"); }
        public string AgentCode { get; private set; }
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            // A token cancelled before start throws before any parsing or database work.
            if (context==null) throw new ArgumentNullException("context"); cancellationToken.ThrowIfCancellationRequested();
            ProductionAgentConfig cfg=ProductionAgentConfig.Parse(context.ConfigJson);
            DateTime reference=ProductionDateSupport.GetReferenceDate(context.FinancialYear);
            // With the defaults and reference date R, from is R minus 90 days; stale is R minus 3
            // days for the two delay codes and R minus 30 days for all others.
            DateTime from=reference.AddDays(-cfg.LookbackDays), stale=reference.AddDays(-ResolveStaleDays(AgentCode,cfg));
            // The options carry the raw StaleDays setting, not the per-code value used to compute
            // the stale date above.
            var options=new ProductionQueryOptions{LookbackDays=cfg.LookbackDays,DelayDays=cfg.DelayDays,StaleDays=cfg.StaleDays,MinCount=cfg.MinCount,MaxRows=cfg.MaxRows,
                MinimumAmount=cfg.MinimumAmount,QuantityVariancePercent=cfg.QuantityVariancePercent,MaterialVariancePercent=cfg.MaterialVariancePercent,WastePercent=cfg.WastePercent,WasteAnomalyMultiplier=cfg.WasteAnomalyMultiplier,
                CostVariancePercent=cfg.CostVariancePercent,LaborVariancePercent=cfg.LaborVariancePercent,OverheadVariancePercent=cfg.OverheadVariancePercent,EfficiencyPercent=cfg.EfficiencyPercent,
                YieldPercent=cfg.YieldPercent,BottleneckPercent=cfg.BottleneckPercent,MaterialSafetyPercent=cfg.MaterialSafetyPercent};
            Stopwatch total=Stopwatch.StartNew(); Stopwatch db=Stopwatch.StartNew();
            // All three dates go out as fixed-width Persian strings, so their string order matches
            // date order.
            IReadOnlyList<ProductionAlertItem> rows=_repository.GetAlerts(context.DatabaseName,AgentCode,context.FinancialYear,ProductionDateSupport.ToPersianDate(reference),ProductionDateSupport.ToPersianDate(from),ProductionDateSupport.ToPersianDate(stale),options);
            db.Stop();
            var findings=new List<AgentFinding>();
            // A null result from the repository is treated as no rows, and RowsRead then reports
            // 0.
            if (rows!=null) foreach(var row in rows){ cancellationToken.ThrowIfCancellationRequested(); findings.Add(ProductionFindingBuilder.Build(AgentCode,row)); }
            total.Stop();
            var result=new AgentResult{Success=true,Message=findings.Count.ToString()+" production finding(s)."};
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead=rows==null?0:rows.Count; result.Metrics.FindingsCount=findings.Count; result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds; result.Metrics.DurationMs=total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
        private static int ResolveStaleDays(string code, ProductionAgentConfig cfg)
        { var c=(code??string.Empty).ToUpperInvariant(); return c=="PRODUCTION.ORDER.DELAY" || c=="PRODUCTION.PLAN.DELAY" ? cfg.DelayDays : cfg.StaleDays; }
    }
    /// <summary>
    /// Thresholds passed to the repository; the integer settings are range-limited and the decimals
    /// are not, except WasteAnomalyMultiplier.
    /// </summary>
    internal sealed class ProductionAgentConfig
    {
        public int LookbackDays { get; set; } public int DelayDays { get; set; } public int StaleDays { get; set; } public int MinCount { get; set; } public int MaxRows { get; set; }
        public decimal MinimumAmount { get; set; } public decimal QuantityVariancePercent { get; set; } public decimal MaterialVariancePercent { get; set; }
        public decimal WastePercent { get; set; } public decimal WasteAnomalyMultiplier { get; set; } public decimal CostVariancePercent { get; set; }
        public decimal LaborVariancePercent { get; set; } public decimal OverheadVariancePercent { get; set; } public decimal EfficiencyPercent { get; set; }
        public decimal YieldPercent { get; set; } public decimal BottleneckPercent { get; set; } public decimal MaterialSafetyPercent { get; set; }
        public static ProductionAgentConfig Parse(string json)
        {
            // Defaults apply to any key the JSON omits or cannot parse.
            var cfg=new ProductionAgentConfig{LookbackDays=90,DelayDays=3,StaleDays=30,MinCount=1,MaxRows=500,MinimumAmount=0m,QuantityVariancePercent=10m,MaterialVariancePercent=10m,
                WastePercent=5m,WasteAnomalyMultiplier=2m,CostVariancePercent=10m,LaborVariancePercent=10m,OverheadVariancePercent=10m,EfficiencyPercent=90m,YieldPercent=95m,BottleneckPercent=120m,MaterialSafetyPercent=0m};
            if (string.IsNullOrWhiteSpace(json)) return cfg;
            // Malformed JSON makes Deserialize throw; the exception is swallowed and the defaults
            // remain.
            try{var d=new JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
                cfg.LookbackDays=ReadInt(d,"LookbackDays",cfg.LookbackDays,1,3650); cfg.DelayDays=ReadInt(d,"DelayDays",cfg.DelayDays,1,3650);
                cfg.StaleDays=ReadInt(d,"StaleDays",cfg.StaleDays,1,3650); cfg.MinCount=ReadInt(d,"MinCount",cfg.MinCount,1,1000000); cfg.MaxRows=ReadInt(d,"MaxRows",cfg.MaxRows,1,5000);
                cfg.MinimumAmount=ReadDecimal(d,"MinimumAmount",cfg.MinimumAmount); cfg.QuantityVariancePercent=ReadDecimal(d,"QuantityVariancePercent",cfg.QuantityVariancePercent);
                cfg.MaterialVariancePercent=ReadDecimal(d,"MaterialVariancePercent",cfg.MaterialVariancePercent); cfg.WastePercent=ReadDecimal(d,"WastePercent",cfg.WastePercent);
                cfg.WasteAnomalyMultiplier=ReadDecimal(d,"WasteAnomalyMultiplier",cfg.WasteAnomalyMultiplier); cfg.CostVariancePercent=ReadDecimal(d,"CostVariancePercent",cfg.CostVariancePercent);
                cfg.LaborVariancePercent=ReadDecimal(d,"LaborVariancePercent",cfg.LaborVariancePercent); cfg.OverheadVariancePercent=ReadDecimal(d,"OverheadVariancePercent",cfg.OverheadVariancePercent);
                cfg.EfficiencyPercent=ReadDecimal(d,"EfficiencyPercent",cfg.EfficiencyPercent); cfg.YieldPercent=ReadDecimal(d,"YieldPercent",cfg.YieldPercent);
                cfg.BottleneckPercent=ReadDecimal(d,"BottleneckPercent",cfg.BottleneckPercent); cfg.MaterialSafetyPercent=ReadDecimal(d,"MaterialSafetyPercent",cfg.MaterialSafetyPercent);
            }catch{}
            // Runs after parsing whether or not it succeeded, so a configured 0.5 becomes 1 and
            // the multiplier never goes below 1.
            if(cfg.WasteAnomalyMultiplier<1m)cfg.WasteAnomalyMultiplier=1m;
            return cfg;
        }
        /// <summary>
        /// Uses the invariant culture; out-of-range values are clamped, so LookbackDays 0 becomes 1
        /// and MaxRows 9000 becomes 5000.
        /// </summary>
        private static int ReadInt(Dictionary<string,object> d,string key,int fallback,int min,int max){object v;int parsed;if(!(d!=null&&d.TryGetValue(key,out v))||!int.TryParse(Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture),out parsed))return fallback;if(parsed<min)parsed=min;if(parsed>max)parsed=max;return parsed;}
        /// <summary>
        /// Invariant culture with NumberStyles.Any, so grouped values like "1,500" parse; no bounds
        /// are applied.
        /// </summary>
        private static decimal ReadDecimal(Dictionary<string,object> d,string key,decimal fallback){object v;decimal parsed;if(!(d!=null&&d.TryGetValue(key,out v))||!decimal.TryParse(Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out parsed))return fallback;return parsed;}
    }
    internal static class ProductionDateSupport
    {
        /// <summary>
        /// Uses today when today's Persian year matches the financial year; otherwise day 29 of
        /// month 12 of that year. If PersianCalendar rejects the year and throws, today is used
        /// instead.
        /// </summary>
        public static DateTime GetReferenceDate(int financialYear) { var pc=new System.Globalization.PersianCalendar(); var today=DateTime.Today; if(pc.GetYear(today)==financialYear)return today; try{return pc.ToDateTime(financialYear,12,29,0,0,0,0);}catch{return today;} }
        /// <summary>
        /// Gives a zero-padded Persian date, so month 3 day 7 appears as "03" and "07" after a
        /// four-digit year.
        /// </summary>
        public static string ToPersianDate(DateTime date) { var pc=new System.Globalization.PersianCalendar(); return string.Format(System.Globalization.CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",pc.GetYear(date),pc.GetMonth(date),pc.GetDayOfMonth(date)); }
    }
}
