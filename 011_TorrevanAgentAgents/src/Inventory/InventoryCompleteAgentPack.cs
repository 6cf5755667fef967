/*
 * Registers a fixed list of inventory rule agents, each with its own run interval in minutes and
 * all sharing one repository. When an agent runs, it parses its JSON settings, filling defaults
 * and clamping values, and picks a reference date from the financial year. From that date it
 * derives lookback, stale and expiry dates and formats each as a Persian-calendar string. It then
 * asks the repository for alert rows under its own code and turns each row into a finding through
 * InventoryFindingBuilder. The result reports the row count, the finding count, and the database
 * and total times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Inventory;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Agents.Inventory
{
    public static class InventoryCompleteAgentPack
    {
        /// <summary>
        /// Both arguments are checked before anything is registered, so a null argument leaves the
        /// registry untouched. Twenty-two codes follow, with intervals from 30 to 720 minutes.
        /// </summary>
        public static void Register(AgentRegistry registry,IInventoryAgentRepository repository)
        {
            if(registry==null)throw new ArgumentNullException("registry");
            if(repository==null)throw new ArgumentNullException("repository");
            Register(registry,repository,"INVENTORY.STOCK.LOW",30);
            Register(registry,repository,"INVENTORY.STOCK.OUT",30);
            Register(registry,repository,"INVENTORY.STOCK.NEGATIVE",30);
            Register(registry,repository,"INVENTORY.STOCK.OVER",180);
            Register(registry,repository,"INVENTORY.REORDER_POINT",60);
            Register(registry,repository,"INVENTORY.PURCHASE.RECOMMENDATION",180);
            Register(registry,repository,"INVENTORY.SLOW_MOVING",720);
            Register(registry,repository,"INVENTORY.DEAD_STOCK",720);
            Register(registry,repository,"INVENTORY.FAST_MOVING",360);
            Register(registry,repository,"INVENTORY.AGING",720);
            Register(registry,repository,"INVENTORY.DISCREPANCY",180);
            Register(registry,repository,"INVENTORY.TRANSFER.DELAY",120);
            Register(registry,repository,"INVENTORY.RECEIPT.DELAY",120);
            Register(registry,repository,"INVENTORY.ISSUE.DELAY",120);
            Register(registry,repository,"INVENTORY.VALUE.ANOMALY",720);
            Register(registry,repository,"INVENTORY.RECEIPT.DUPLICATE",180);
            Register(registry,repository,"INVENTORY.ISSUE.DUPLICATE",180);
            Register(registry,repository,"INVENTORY.MOVEMENT.ANOMALY",360);
            Register(registry,repository,"INVENTORY.ABC",720);
            Register(registry,repository,"INVENTORY.XYZ",720);
            Register(registry,repository,"INVENTORY.EXPIRATION",180);
            Register(registry,repository,"INVENTORY.TURNOVER",720);
        }
        /// <summary>
        /// Each call creates a separate agent for one code. The interval is turned into a TimeSpan,
        /// so 720 becomes 12 hours.
        /// </summary>
        private static void Register(AgentRegistry registry,IInventoryAgentRepository repository,string code,int minutes)
        {
            registry.Register(new InventoryRuleAgent(code,repository),TimeSpan.FromMinutes(minutes));
        }
    }

    /// <summary>
    /// The code given at construction decides both which query the repository runs and which day
    /// window ResolveStaleDays picks.
    /// </summary>
    internal sealed class InventoryRuleAgent:ITorrevanAgent
    {
        private readonly IInventoryAgentRepository _repository;
        public InventoryRuleAgent(string code,IInventoryAgentRepository repository)
        {
            AgentCode=code??throw new ArgumentNullException("code");
            _repository=repository??throw new ArgumentNullException("repository");
        }
        public string AgentCode{get;private set;}
        /// <summary>
        /// All work is done synchronously and returned through Task.FromResult. Cancellation is
        /// checked once before the query and once before each row is converted.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            if(context==null)throw new ArgumentNullException("context");
            cancellationToken.ThrowIfCancellationRequested();
            var cfg=InventoryAgentConfig.Parse(context.ConfigJson);
            var referenceDate=InventoryDateSupport.GetReferenceDate(context.FinancialYear);
            // With the default LookbackDays of 90, fromDate falls 90 days before the reference
            // date.
            var fromDate=referenceDate.AddDays(-cfg.LookbackDays);
            // The stale cutoff depends on the agent code, unlike options.StaleDays below, which
            // always carries the configured StaleDays. The resolved value reaches the repository
            // only through staleDate.
            var staleDays=ResolveStaleDays(AgentCode,cfg);
            var staleDate=referenceDate.AddDays(-staleDays);
            // Expiry looks forward rather than back: with the default of 30, it is the reference
            // date plus 30 days.
            var expiryDate=referenceDate.AddDays(cfg.ExpiryLeadDays);
            var options=new InventoryQueryOptions
            {
                LookbackDays=cfg.LookbackDays,StaleDays=cfg.StaleDays,AgingDays=cfg.AgingDays,DelayDays=cfg.DelayDays,ExpiryLeadDays=cfg.ExpiryLeadDays,
                MinMovementCount=cfg.MinMovementCount,MaxRows=cfg.MaxRows,LowStockQuantity=cfg.LowStockQuantity,OverStockQuantity=cfg.OverStockQuantity,
                OrderPointMultiplier=cfg.OrderPointMultiplier,SlowMovingQuantity=cfg.SlowMovingQuantity,FastMovingQuantity=cfg.FastMovingQuantity,
                MinimumValue=cfg.MinimumValue,DiscrepancyTolerance=cfg.DiscrepancyTolerance,MovementMultiplier=cfg.MovementMultiplier,
                AbcAPercent=cfg.AbcAPercent,AbcBPercent=cfg.AbcBPercent,XyzXPercent=cfg.XyzXPercent,XyzYPercent=cfg.XyzYPercent,
                TurnoverLow=cfg.TurnoverLow,TurnoverHigh=cfg.TurnoverHigh
            };
            // db times only the repository call, while total also covers building the findings.
            var total=Stopwatch.StartNew();var db=Stopwatch.StartNew();
            // All four dates are passed as yyyy/MM/dd strings in the Persian calendar. The raw
            // numbers travel separately in options.
            IReadOnlyList<Model.Runtime.InventoryAlertItem> rows=_repository.GetAlerts(context.DatabaseName,AgentCode,context.FinancialYear,
                InventoryDateSupport.ToPersianDate(referenceDate),InventoryDateSupport.ToPersianDate(fromDate),InventoryDateSupport.ToPersianDate(staleDate),InventoryDateSupport.ToPersianDate(expiryDate),options);
            db.Stop();
            var findings=new List<AgentFinding>();
            // A null row list is handled as empty, and each row yields exactly one finding.
            if(rows!=null)foreach(var row in rows){cancellationToken.ThrowIfCancellationRequested();findings.Add(InventoryFindingBuilder.Build(AgentCode,row));}
            total.Stop();
            // Success is true even when nothing is found, and the message then reads "0 inventory
            // finding(s)."
            var result=new AgentResult{Success=true,Message=findings.Count+" inventory finding(s)."};
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead=rows==null?0:rows.Count;
            result.Metrics.FindingsCount=findings.Count;
            result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;
            result.Metrics.DurationMs=total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
        /// <summary>
        /// The code is upper-cased first, so matching ignores case, and a null code falls through
        /// to StaleDays. INVENTORY.AGING uses AgingDays (default 180), the three DELAY codes use
        /// DelayDays (default 3), and every other code uses StaleDays.
        /// </summary>
        private static int ResolveStaleDays(string code,InventoryAgentConfig cfg)
        {
            var c=(code??string.Empty).ToUpperInvariant();
            if(c=="INVENTORY.AGING")return cfg.AgingDays;
            if(c=="INVENTORY.TRANSFER.DELAY"||c=="INVENTORY.RECEIPT.DELAY"||c=="INVENTORY.ISSUE.DELAY")return cfg.DelayDays;
            return cfg.StaleDays;
        }
    }

    /// <summary>
    /// Holds the thresholds for every inventory rule. Defaults and bounds are applied only in
    /// Parse.
    /// </summary>
    internal sealed class InventoryAgentConfig
    {
        public int LookbackDays{get;set;}public int StaleDays{get;set;}public int AgingDays{get;set;}public int DelayDays{get;set;}public int ExpiryLeadDays{get;set;}public int MinMovementCount{get;set;}public int MaxRows{get;set;}
        public decimal LowStockQuantity{get;set;}public decimal OverStockQuantity{get;set;}public decimal OrderPointMultiplier{get;set;}public decimal SlowMovingQuantity{get;set;}public decimal FastMovingQuantity{get;set;}public decimal MinimumValue{get;set;}public decimal DiscrepancyTolerance{get;set;}public decimal MovementMultiplier{get;set;}
        public decimal AbcAPercent{get;set;}public decimal AbcBPercent{get;set;}public decimal XyzXPercent{get;set;}public decimal XyzYPercent{get;set;}public decimal TurnoverLow{get;set;}public decimal TurnoverHigh{get;set;}
        /// <summary>
        /// A blank string returns the defaults unchanged. Malformed JSON throws inside the try and
        /// is swallowed, so the defaults stand and the corrections after the catch still run.
        /// </summary>
        public static InventoryAgentConfig Parse(string json)
        {
            var c=new InventoryAgentConfig{LookbackDays=90,StaleDays=180,AgingDays=180,DelayDays=3,ExpiryLeadDays=30,MinMovementCount=3,MaxRows=500,
                LowStockQuantity=0m,OverStockQuantity=0m,OrderPointMultiplier=2m,SlowMovingQuantity=5m,FastMovingQuantity=100m,MinimumValue=0m,DiscrepancyTolerance=0.0001m,
                MovementMultiplier=5m,AbcAPercent=80m,AbcBPercent=95m,XyzXPercent=25m,XyzYPercent=50m,TurnoverLow=0.5m,TurnoverHigh=5m};
            if(string.IsNullOrWhiteSpace(json))return c;
            try
            {
                // The serializer can hand back numbers as int, decimal or string. Each value is
                // turned back into invariant text and parsed again by ReadInt or ReadDecimal.
                var d=new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
                c.LookbackDays=ReadInt(d,"LookbackDays",c.LookbackDays,1,3650);c.StaleDays=ReadInt(d,"StaleDays",c.StaleDays,1,3650);
                c.AgingDays=ReadInt(d,"AgingDays",c.AgingDays,1,3650);c.DelayDays=ReadInt(d,"DelayDays",c.DelayDays,1,3650);c.ExpiryLeadDays=ReadInt(d,"ExpiryLeadDays",c.ExpiryLeadDays,0,3650);
                c.MinMovementCount=ReadInt(d,"MinMovementCount",c.MinMovementCount,1,1000000);c.MaxRows=ReadInt(d,"MaxRows",c.MaxRows,1,5000);
                c.LowStockQuantity=ReadDecimal(d,"LowStockQuantity",c.LowStockQuantity);c.OverStockQuantity=ReadDecimal(d,"OverStockQuantity",c.OverStockQuantity);
                c.OrderPointMultiplier=ReadDecimal(d,"OrderPointMultiplier",c.OrderPointMultiplier);c.SlowMovingQuantity=ReadDecimal(d,"SlowMovingQuantity",c.SlowMovingQuantity);
                c.FastMovingQuantity=ReadDecimal(d,"FastMovingQuantity",c.FastMovingQuantity);c.MinimumValue=ReadDecimal(d,"MinimumValue",c.MinimumValue);
                c.DiscrepancyTolerance=ReadDecimal(d,"DiscrepancyTolerance",c.DiscrepancyTolerance);c.MovementMultiplier=ReadDecimal(d,"MovementMultiplier",c.MovementMultiplier);
                c.AbcAPercent=ReadDecimal(d,"AbcAPercent",c.AbcAPercent);c.AbcBPercent=ReadDecimal(d,"AbcBPercent",c.AbcBPercent);
                c.XyzXPercent=ReadDecimal(d,"XyzXPercent",c.XyzXPercent);c.XyzYPercent=ReadDecimal(d,"XyzYPercent",c.XyzYPercent);
                c.TurnoverLow=ReadDecimal(d,"TurnoverLow",c.TurnoverLow);c.TurnoverHigh=ReadDecimal(d,"TurnoverHigh",c.TurnoverHigh);
            }
            catch{}
            // Both multipliers are held at a minimum of 1, so 0.5 becomes 1.
            if(c.OrderPointMultiplier<1m)c.OrderPointMultiplier=1m;if(c.MovementMultiplier<1m)c.MovementMultiplier=1m;
            // If AbcA is below 1, it resets to 80. If AbcB is below AbcA, it resets to 95, so A=90
            // with B=85 gives B=95. If XyzY is below XyzX, it resets to 50. If TurnoverHigh is
            // below TurnoverLow, it is raised to match it.
            if(c.AbcAPercent<1m)c.AbcAPercent=80m;if(c.AbcBPercent<c.AbcAPercent)c.AbcBPercent=95m;if(c.XyzYPercent<c.XyzXPercent)c.XyzYPercent=50m;if(c.TurnoverHigh<c.TurnoverLow)c.TurnoverHigh=c.TurnoverLow;
            return c;
        }
        private static int ReadInt(Dictionary<string,object> d,string key,int fallback,int min,int max)
        {
            // A missing key or text that is not a whole number keeps the fallback, so "12.5" does
            // not parse. A parsed value is then clamped: LookbackDays 5000 becomes 3650, and 0
            // becomes 1.
            object v;if(d==null||!d.TryGetValue(key,out v)||!int.TryParse(Convert.ToString(v,CultureInfo.InvariantCulture),out var x))return fallback;
            if(x<min)x=min;if(x>max)x=max;return x;
        }
        private static decimal ReadDecimal(Dictionary<string,object> d,string key,decimal fallback)
        {
            // Accepts any number style in the invariant culture, so "1,000.5" parses. No range
            // clamp is applied here.
            object v;if(d==null||!d.TryGetValue(key,out v)||!decimal.TryParse(Convert.ToString(v,CultureInfo.InvariantCulture),NumberStyles.Any,CultureInfo.InvariantCulture,out var x))return fallback;
            return x;
        }
    }

    internal static class InventoryDateSupport
    {
        /// <summary>
        /// If today falls in the requested Persian year, the result is today. Otherwise it is day
        /// 29 of month 12 of that year, and if that date cannot be built, for example for an
        /// out-of-range year, it falls back to today.
        /// </summary>
        public static DateTime GetReferenceDate(int financialYear)
        {
            var pc=new System.Globalization.PersianCalendar();var today=DateTime.Today;
            if(pc.GetYear(today)==financialYear)return today;
            try{return pc.ToDateTime(financialYear,12,29,0,0,0,0);}catch{return today;}
        }
        public static string ToPersianDate(DateTime date)
        {
            // Year, month and day are zero-padded, so year 1402, month 3, day 7 becomes
            // "1402/03/07".
            var pc=new System.Globalization.PersianCalendar();return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",pc.GetYear(date),pc.GetMonth(date),pc.GetDayOfMonth(date));
        }
    }
}
