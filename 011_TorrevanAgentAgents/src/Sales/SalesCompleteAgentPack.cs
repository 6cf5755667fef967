/*
 * Registers one SalesRuleAgent for each sales rule code, each with its own run interval in
 * minutes. When an agent runs, it reads its settings from the context JSON into SalesAgentConfig,
 * applying defaults and clamps. It derives a reference date and several date windows through
 * SalesDateSupport, then passes them to the repository as Persian-calendar strings along with the
 * options. Every returned row becomes a finding through SalesFindingBuilder. The work runs
 * synchronously and is returned as an already completed task, and each agent keeps only its code
 * and repository.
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
using Torrevan.Agent.Data.Sales;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Sales
{
    public static class SalesCompleteAgentPack
    {
        /// <summary>
        /// Both arguments are checked before anything is registered. Then 25 codes are registered,
        /// with intervals from 30 to 720 minutes.
        /// </summary>
        public static void Register(AgentRegistry registry, ISalesAgentRepository repository)
        {
            if (registry == null) throw new ArgumentNullException("registry");
            if (repository == null) throw new ArgumentNullException("repository");

            Register(registry, repository, "SALES.CUSTOMER.CREDIT_LIMIT", 30);
            Register(registry, repository, "SALES.CUSTOMER.DEBT", 120);
            Register(registry, repository, "SALES.CUSTOMER.OVERDUE_DEBT", 120);
            Register(registry, repository, "SALES.CUSTOMER.RISK", 180);
            Register(registry, repository, "SALES.PRICE.ANOMALY", 120);
            Register(registry, repository, "SALES.BELOW_COST", 60);
            Register(registry, repository, "SALES.LOW_MARGIN", 120);
            Register(registry, repository, "SALES.HIGH_DISCOUNT", 60);
            Register(registry, repository, "SALES.INVOICE.DUPLICATE", 120);
            Register(registry, repository, "SALES.INVOICE.CANCELLED", 180);
            Register(registry, repository, "SALES.RETURN.MONITOR", 120);
            Register(registry, repository, "SALES.TREND.DROP", 360);
            Register(registry, repository, "SALES.TREND.SPIKE", 360);
            Register(registry, repository, "SALES.CUSTOMER.PURCHASE_DROP", 360);
            Register(registry, repository, "SALES.CUSTOMER.LOST", 720);
            Register(registry, repository, "SALES.CUSTOMER.INACTIVE", 720);
            Register(registry, repository, "SALES.CUSTOMER.HIGH_VALUE", 720);
            Register(registry, repository, "SALES.PRODUCT.TREND", 360);
            Register(registry, repository, "SALES.SALESPERSON.PERFORMANCE", 360);
            Register(registry, repository, "SALES.REVENUE.FORECAST", 720);
            Register(registry, repository, "SALES.ORDER.PENDING", 120);
            Register(registry, repository, "SALES.ORDER.DELAYED", 60);
            Register(registry, repository, "SALES.PROFITABILITY.CUSTOMER", 720);
            Register(registry, repository, "SALES.PROFITABILITY.PRODUCT", 720);
            Register(registry, repository, "SALES.PROFITABILITY.INVOICE", 360);
        }

        private static void Register(AgentRegistry registry, ISalesAgentRepository repository, string code, int minutes)
        {
            // The interval is given in minutes and converted to a TimeSpan for the registry.
            registry.Register(new SalesRuleAgent(code, repository), TimeSpan.FromMinutes(minutes));
        }
    }

    /// <summary>
    /// A single class serves every sales code. Per-code behaviour comes from AgentCode, which goes
    /// to the repository and selects the date windows in NeedsCompareWindow and ResolveStaleDays.
    /// </summary>
    internal sealed class SalesRuleAgent : ITorrevanAgent
    {
        private readonly ISalesAgentRepository _repository;

        public SalesRuleAgent(string code, ISalesAgentRepository repository)
        {
            AgentCode = code ?? throw new ArgumentNullException("code");
            _repository = repository ?? throw new ArgumentNullException("repository");
        }

        public string AgentCode { get; private set; }

        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            if (context == null) throw new ArgumentNullException("context");
            // Cancellation is checked once before any work and again before each row is converted.
            // It is not checked during the repository call.
            cancellationToken.ThrowIfCancellationRequested();
            var cfg = SalesAgentConfig.Parse(context.ConfigJson);
            var total = Stopwatch.StartNew();
            // The db stopwatch starts before the date and options setup and stops after GetAlerts,
            // so DatabaseTimeMs includes that setup. The total stopwatch starts after config
            // parsing, so that parsing is not counted.
            var db = Stopwatch.StartNew();
            var asOf = SalesDateSupport.GetReferenceDate(context.FinancialYear);
            // With CompareDays 30, the current window runs from asOf-29 to asOf (30 days
            // inclusive). The previous window runs from asOf-59 to asOf-30, directly before it.
            // With LookbackDays 90, longStart is asOf-90.
            var windowStart = asOf.AddDays(-cfg.CompareDays + 1);
            var previousEnd = windowStart.AddDays(-1);
            var previousStart = previousEnd.AddDays(-cfg.CompareDays + 1);
            var longStart = asOf.AddDays(-cfg.LookbackDays);
            // staleBefore is asOf minus OverdueDays for the overdue-debt code, and asOf minus
            // StaleDays for every other code.
            var staleBefore = asOf.AddDays(-ResolveStaleDays(AgentCode, cfg));
            var options = new SalesQueryOptions
            {
                LookbackDays = cfg.LookbackDays,
                CompareDays = cfg.CompareDays,
                StaleDays = cfg.StaleDays,
                OverdueDays = cfg.OverdueDays,
                ForecastDays = cfg.ForecastDays,
                MinCount = cfg.MinCount,
                MaxRows = cfg.MaxRows,
                MinimumAmount = cfg.MinimumAmount,
                CreditUsagePercent = cfg.CreditUsagePercent,
                DiscountPercent = cfg.DiscountPercent,
                MarginPercent = cfg.MarginPercent,
                ChangePercent = cfg.ChangePercent,
                PriceDeviationPercent = cfg.PriceDeviationPercent,
                RiskPercent = cfg.RiskPercent,
                Multiplier = cfg.Multiplier
            };

            // The start-date argument is the compare-window start for the four trend codes and the
            // lookback start for all others. The previous window and stale cutoff are always
            // passed, whether or not the code uses them.
            var rows = _repository.GetAlerts(
                context.DatabaseName,
                AgentCode,
                context.FinancialYear,
                SalesDateSupport.ToPersianDate(asOf),
                SalesDateSupport.ToPersianDate(NeedsCompareWindow(AgentCode) ? windowStart : longStart),
                SalesDateSupport.ToPersianDate(previousStart),
                SalesDateSupport.ToPersianDate(previousEnd),
                SalesDateSupport.ToPersianDate(staleBefore),
                options);

            db.Stop();
            var findings = new List<AgentFinding>();
            // A null result from the repository is treated as no rows, and RowsRead becomes 0.
            if (rows != null)
            {
                foreach (var row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    findings.Add(SalesFindingBuilder.Build(AgentCode, row));
                }
            }

            total.Stop();
            // A run that finishes without an exception is always reported as successful, even with
            // zero findings.
            var result = new AgentResult { Success = true, Message = findings.Count + " sales finding(s)." };
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead = rows == null ? 0 : rows.Count;
            result.Metrics.FindingsCount = findings.Count;
            result.Metrics.DatabaseTimeMs = db.ElapsedMilliseconds;
            result.Metrics.DurationMs = total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }

        /// <summary>
        /// Returns true only for the four trend-style codes, compared without regard to case.
        /// </summary>
        private static bool NeedsCompareWindow(string code)
        {
            var normalized = (code ?? string.Empty).ToUpperInvariant();
            return normalized == "SALES.TREND.DROP" ||
                   normalized == "SALES.TREND.SPIKE" ||
                   normalized == "SALES.CUSTOMER.PURCHASE_DROP" ||
                   normalized == "SALES.PRODUCT.TREND";
        }

        private static int ResolveStaleDays(string code, SalesAgentConfig cfg)
        {
            var normalized = (code ?? string.Empty).ToUpperInvariant();
            if (normalized == "SALES.CUSTOMER.OVERDUE_DEBT") return cfg.OverdueDays;
            return cfg.StaleDays;
        }
    }

    /// <summary>
    /// Holds the per-run settings. Parse fills them with defaults first and then overrides them
    /// from the JSON.
    /// </summary>
    internal sealed class SalesAgentConfig
    {
        public int LookbackDays { get; set; }
        public int CompareDays { get; set; }
        public int StaleDays { get; set; }
        public int OverdueDays { get; set; }
        public int ForecastDays { get; set; }
        public int MinCount { get; set; }
        public int MaxRows { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal CreditUsagePercent { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal MarginPercent { get; set; }
        public decimal ChangePercent { get; set; }
        public decimal PriceDeviationPercent { get; set; }
        public decimal RiskPercent { get; set; }
        public decimal Multiplier { get; set; }

        /// <summary>
        /// Blank JSON returns the defaults. Any exception is swallowed, so malformed JSON keeps all
        /// defaults, and a failure partway through keeps the values already assigned.
        /// </summary>
        public static SalesAgentConfig Parse(string json)
        {
            var cfg = new SalesAgentConfig
            {
                LookbackDays = 90,
                CompareDays = 30,
                StaleDays = 90,
                OverdueDays = 30,
                ForecastDays = 30,
                MinCount = 1,
                MaxRows = 500,
                MinimumAmount = 0,
                CreditUsagePercent = 100,
                DiscountPercent = 20,
                MarginPercent = 10,
                ChangePercent = 30,
                PriceDeviationPercent = 30,
                RiskPercent = 80,
                Multiplier = 3
            };
            if (string.IsNullOrWhiteSpace(json)) return cfg;
            try
            {
                var d = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                // Integer settings are clamped to their ranges: CompareDays 0 becomes 1 and 1000
                // becomes 365. Decimal settings are not clamped.
                cfg.LookbackDays = ReadInt(d, "LookbackDays", cfg.LookbackDays, 1, 3650);
                cfg.CompareDays = ReadInt(d, "CompareDays", cfg.CompareDays, 1, 365);
                cfg.StaleDays = ReadInt(d, "StaleDays", cfg.StaleDays, 1, 3650);
                cfg.OverdueDays = ReadInt(d, "OverdueDays", cfg.OverdueDays, 1, 3650);
                cfg.ForecastDays = ReadInt(d, "ForecastDays", cfg.ForecastDays, 1, 365);
                cfg.MinCount = ReadInt(d, "MinCount", cfg.MinCount, 1, 1000000);
                cfg.MaxRows = ReadInt(d, "MaxRows", cfg.MaxRows, 1, 5000);
                cfg.MinimumAmount = ReadDecimal(d, "MinimumAmount", cfg.MinimumAmount);
                cfg.CreditUsagePercent = ReadDecimal(d, "CreditUsagePercent", cfg.CreditUsagePercent);
                cfg.DiscountPercent = ReadDecimal(d, "DiscountPercent", cfg.DiscountPercent);
                cfg.MarginPercent = ReadDecimal(d, "MarginPercent", cfg.MarginPercent);
                cfg.ChangePercent = ReadDecimal(d, "ChangePercent", cfg.ChangePercent);
                cfg.PriceDeviationPercent = ReadDecimal(d, "PriceDeviationPercent", cfg.PriceDeviationPercent);
                cfg.RiskPercent = ReadDecimal(d, "RiskPercent", cfg.RiskPercent);
                cfg.Multiplier = ReadDecimal(d, "Multiplier", cfg.Multiplier);
            }
            catch { }
            return cfg;
        }

        /// <summary>
        /// Returns the fallback when the dictionary is null, the key is missing or the text is not
        /// an integer. For example, a JSON value 12.5 fails to parse and keeps the fallback. A
        /// parsed value is then clamped into [min, max].
        /// </summary>
        private static int ReadInt(Dictionary<string, object> d, string key, int fallback, int min, int max)
        {
            object value;
            if (d == null || !d.TryGetValue(key, out value)) return fallback;
            int parsed;
            if (!Int32.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out parsed)) return fallback;
            if (parsed < min) parsed = min;
            if (parsed > max) parsed = max;
            return parsed;
        }

        /// <summary>
        /// Returns the fallback when the key is missing or the value does not parse. Because it
        /// uses NumberStyles.Any with invariant culture, thousands separators are accepted, so
        /// "1,000" parses as 1000.
        /// </summary>
        private static decimal ReadDecimal(Dictionary<string, object> d, string key, decimal fallback)
        {
            object value;
            if (d == null || !d.TryGetValue(key, out value)) return fallback;
            decimal parsed;
            if (!decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out parsed)) return fallback;
            return parsed;
        }
    }

    internal static class SalesDateSupport
    {
        /// <summary>
        /// Uses today when the current Persian year equals financialYear. Otherwise it uses day 29
        /// of month 12 of that year, and falls back to today if the calendar rejects that year.
        /// </summary>
        public static DateTime GetReferenceDate(int financialYear)
        {
            var pc = new System.Globalization.PersianCalendar();
            var today = DateTime.Today;
            if (pc.GetYear(today) == financialYear) return today;
            try { return pc.ToDateTime(financialYear, 12, 29, 0, 0, 0, 0); }
            catch { return today; }
        }

        /// <summary>
        /// Formats the date in the Persian calendar as a zero-padded, slash-separated
        /// year/month/day. For example, month 3, day 7 becomes "yyyy/03/07", with invariant digits.
        /// </summary>
        public static string ToPersianDate(DateTime date)
        {
            var pc = new System.Globalization.PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}/{1:00}/{2:00}", pc.GetYear(date), pc.GetMonth(date), pc.GetDayOfMonth(date));
        }
    }
}
