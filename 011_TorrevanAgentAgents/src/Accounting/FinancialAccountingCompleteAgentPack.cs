/*
 * Registers one rule-driven accounting agent per rule code, each paired with a TimeSpan built from
 * that code's minute count. All agents share one repository and one agent class; only the code
 * string differs between them. When an agent runs, it reads its settings from the context's JSON,
 * works out date bounds from the financial year's reference date, and passes the code, dates and
 * limits to the repository. Each returned row becomes one finding. Missing or malformed settings
 * fall back to built-in defaults, so a bad configuration still lets the agent run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Accounting;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Accounting
{
    public static class FinancialAccountingCompleteAgentPack
    {
        /// <summary>
        /// Both arguments are checked before anything is registered, so a null repository cannot
        /// leave the registry half-filled. The second argument of each call is the code the
        /// repository receives; the third is the interval in minutes.
        /// </summary>
        public static void Register(AgentRegistry registry, IFinancialAccountingRepository repository)
        {
            if (registry == null) throw new ArgumentNullException("registry");
            if (repository == null) throw new ArgumentNullException("repository");

            Register(registry, repository, "ACCOUNTING.VOUCHER.UNBALANCED", 30);
            Register(registry, repository, "ACCOUNTING.VOUCHER.DRAFT_AGING", 120);
            Register(registry, repository, "ACCOUNTING.VOUCHER.DUPLICATE", 180);
            Register(registry, repository, "ACCOUNTING.VOUCHER.MISSING_NUMBER", 180);
            Register(registry, repository, "ACCOUNTING.VOUCHER.DATE_ANOMALY", 180);
            Register(registry, repository, "ACCOUNTING.VOUCHER.ACCOUNT_ANOMALY", 60);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.UNUSUAL_USAGE", 360);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.UNEXPECTED_DEBIT", 180);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.UNEXPECTED_CREDIT", 180);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.TEMP_BALANCE", 360);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.SUSPENSE", 180);
            Register(registry, repository, "ACCOUNTING.ACCOUNT.OPEN_BALANCE", 360);
            Register(registry, repository, "ACCOUNTING.CLOSING.MONTH", 360);
            Register(registry, repository, "ACCOUNTING.CLOSING.YEAR", 720);
            Register(registry, repository, "ACCOUNTING.CODING.VALIDATION", 360);
            Register(registry, repository, "ACCOUNTING.COSTCENTER.VALIDATION", 180);
            Register(registry, repository, "ACCOUNTING.SUBLEDGER.VALIDATION", 180);
            Register(registry, repository, "ACCOUNTING.DESCRIPTION.QUALITY", 360);
            Register(registry, repository, "ACCOUNTING.AMOUNT.ANOMALY", 360);
            Register(registry, repository, "ACCOUNTING.TRIAL_BALANCE.ANALYSIS", 360);
            Register(registry, repository, "ACCOUNTING.LEDGER.CONTROL", 120);
        }

        /// <summary>
        /// Every code gets its own FinancialAccountingRuleAgent instance over the same repository.
        /// </summary>
        private static void Register(AgentRegistry registry, IFinancialAccountingRepository repository, string code, int minutes)
        {
            registry.Register(new FinancialAccountingRuleAgent(code, repository), TimeSpan.FromMinutes(minutes));
        }
    }

    /// <summary>
    /// One class serves every accounting rule. AgentCode chooses which date window is used and what
    /// the repository is asked for.
    /// </summary>
    internal sealed class FinancialAccountingRuleAgent : ITorrevanAgent
    {
        private readonly IFinancialAccountingRepository _repository;

        /// <summary>
        /// A null code or repository throws here, so ExecuteAsync can use both without checks.
        /// </summary>
        public FinancialAccountingRuleAgent(string code, IFinancialAccountingRepository repository)
        {
            AgentCode = code ?? throw new ArgumentNullException("code");
            _repository = repository ?? throw new ArgumentNullException("repository");
        }

        public string AgentCode { get; private set; }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Cancellation is checked once
        /// before any work and again for each row, but not during the repository call.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            if (context == null) throw new ArgumentNullException("context");
            cancellationToken.ThrowIfCancellationRequested();
            Stopwatch sw = Stopwatch.StartNew();
            // dbSw is started before the config is parsed and stopped after GetAlerts, so
            // DatabaseTimeMs also includes parsing and date setup.
            Stopwatch dbSw = Stopwatch.StartNew();

            AccountingAgentConfig cfg = AccountingAgentConfig.Parse(context.ConfigJson);
            DateTime ref0 = AccountingAgentSupport.GetReferenceDate(context.FinancialYear);
            DateTime from = ref0.AddDays(-cfg.LookbackDays);
            // Most codes use LookbackDays here, which makes before equal to from. DRAFT_AGING and
            // OPEN_BALANCE use AgingDays or StaleDays instead. With defaults, DRAFT_AGING gets
            // from = ref0 - 90 and before = ref0 - 7.
            DateTime before = ref0.AddDays(-ResolveBeforeDays(AgentCode, cfg));

            AccountingQueryOptions opt = new AccountingQueryOptions
            {
                AgingDays = cfg.AgingDays,
                LookbackDays = cfg.LookbackDays,
                RecentDays = cfg.RecentDays,
                BaselineDays = cfg.BaselineDays,
                StaleDays = cfg.StaleDays,
                MinCount = cfg.MinCount,
                MinDescriptionLength = cfg.MinDescriptionLength,
                MinimumAmount = cfg.MinimumAmount,
                Threshold = cfg.Threshold,
                Multiplier = cfg.Multiplier,
                MaxRows = cfg.MaxRows
            };

            string fromAlias;
            string toAlias;
            // UNUSUAL_USAGE takes both bounds from RecentDays and BaselineDays instead of from and
            // before. With defaults (7 and 90), fromAlias is ref0 - 7 and toAlias is ref0 - 97, so
            // fromAlias is the later of the two dates.
            if (AgentCode.Equals("ACCOUNTING.ACCOUNT.UNUSUAL_USAGE", StringComparison.OrdinalIgnoreCase))
            {
                fromAlias = AccountingAgentSupport.ToPersianDate(ref0.AddDays(-cfg.RecentDays));
                toAlias = AccountingAgentSupport.ToPersianDate(ref0.AddDays(-(cfg.RecentDays + cfg.BaselineDays)));
            }
            else
            {
                fromAlias = AccountingAgentSupport.ToPersianDate(from);
                toAlias = AccountingAgentSupport.ToPersianDate(before);
            }

            IReadOnlyList<AccountingAlertItem> rows = _repository.GetAlerts(
                context.DatabaseName,
                AgentCode,
                context.FinancialYear,
                AccountingAgentSupport.ToPersianDate(ref0),
                fromAlias,
                toAlias,
                opt);

            dbSw.Stop();

            List<AgentFinding> findings = new List<AgentFinding>();
            // A null result is treated like an empty one: no findings, RowsRead of 0, and Success
            // still true.
            if (rows != null)
            {
                foreach (AccountingAlertItem row in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    findings.Add(AccountingAgentSupport.ToFinding(AgentCode, row, cfg));
                }
            }

            sw.Stop();
            AgentResult result = new AgentResult
            {
                Success = true,
                Message = findings.Count + " accounting finding(s).",
            };
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead = rows == null ? 0 : rows.Count;
            result.Metrics.FindingsCount = findings.Count;
            result.Metrics.DatabaseTimeMs = dbSw.ElapsedMilliseconds;
            result.Metrics.DurationMs = sw.ElapsedMilliseconds;
            return Task.FromResult(result);
        }

        /// <summary>
        /// The comparison ignores case because the code is upper-cased first, and a null code falls
        /// through to LookbackDays.
        /// </summary>
        private static int ResolveBeforeDays(string code, AccountingAgentConfig cfg)
        {
            var upper = (code ?? string.Empty).ToUpperInvariant();
            if (upper == "ACCOUNTING.VOUCHER.DRAFT_AGING") return cfg.AgingDays;
            if (upper == "ACCOUNTING.ACCOUNT.OPEN_BALANCE") return cfg.StaleDays;
            return cfg.LookbackDays;
        }
    }

    /// <summary>
    /// Holds the tuning values for one run. Each run parses a fresh instance from the context JSON,
    /// and it is used only to fill the query options and to build findings.
    /// </summary>
    internal sealed class AccountingAgentConfig
    {
        public int AgingDays { get; set; }
        public int LookbackDays { get; set; }
        public int RecentDays { get; set; }
        public int BaselineDays { get; set; }
        public int StaleDays { get; set; }
        public int MinCount { get; set; }
        public int MinDescriptionLength { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal Threshold { get; set; }
        public decimal Multiplier { get; set; }
        public int MaxRows { get; set; }

        /// <summary>
        /// The defaults are set first and then overwritten key by key. If deserialization throws,
        /// every default stays. If a later read throws, the values already read are kept.
        /// </summary>
        public static AccountingAgentConfig Parse(string json)
        {
            AccountingAgentConfig cfg = new AccountingAgentConfig
            {
                AgingDays = 7,
                LookbackDays = 90,
                RecentDays = 7,
                BaselineDays = 90,
                StaleDays = 90,
                MinCount = 5,
                MinDescriptionLength = 3,
                MinimumAmount = 0,
                Threshold = 0,
                Multiplier = 3,
                MaxRows = 500
            };

            // Null, empty or whitespace-only JSON returns the defaults without calling the
            // serializer.
            if (string.IsNullOrWhiteSpace(json)) return cfg;
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                // JSON "null" gives a null dictionary here, and ReadInt and ReadDecimal then
                // return their fallbacks.
                Dictionary<string, object> d = js.Deserialize<Dictionary<string, object>>(json);
                cfg.AgingDays = ReadInt(d, "AgingDays", cfg.AgingDays, 1, 3650);
                cfg.LookbackDays = ReadInt(d, "LookbackDays", cfg.LookbackDays, 1, 3650);
                cfg.RecentDays = ReadInt(d, "RecentDays", cfg.RecentDays, 1, 365);
                cfg.BaselineDays = ReadInt(d, "BaselineDays", cfg.BaselineDays, 7, 3650);
                cfg.StaleDays = ReadInt(d, "StaleDays", cfg.StaleDays, 1, 3650);
                cfg.MinCount = ReadInt(d, "MinCount", cfg.MinCount, 1, 1000000);
                cfg.MinDescriptionLength = ReadInt(d, "MinDescriptionLength", cfg.MinDescriptionLength, 0, 1000);
                cfg.MaxRows = ReadInt(d, "MaxRows", cfg.MaxRows, 1, 5000);
                cfg.MinimumAmount = ReadDecimal(d, "MinimumAmount", cfg.MinimumAmount);
                cfg.Threshold = ReadDecimal(d, "Threshold", cfg.Threshold);
                cfg.Multiplier = ReadDecimal(d, "Multiplier", cfg.Multiplier);
                // Multiplier is the only decimal with a bound, and only a lower one: 0.5 becomes
                // 1. MinimumAmount and Threshold accept any value, including negatives.
                if (cfg.Multiplier < 1M) cfg.Multiplier = 1M;
            }
            catch
            {
                // Keep defaults. Invalid JSON must not stop the whole agent.
            }
            return cfg;
        }

        /// <summary>
        /// Out-of-range values are clamped, not rejected. For AgingDays, 0 becomes 1 and 5000
        /// becomes 3650. A value that is not an integer, such as "7.5" or 7.5, fails int.TryParse
        /// and returns the fallback.
        /// </summary>
        private static int ReadInt(Dictionary<string, object> d, string key, int fallback, int min, int max)
        {
            object o; int value;
            if (d == null || !d.TryGetValue(key, out o) || !int.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out value)) return fallback;
            if (value < min) value = min;
            if (value > max) value = max;
            return value;
        }

        private static decimal ReadDecimal(Dictionary<string, object> d, string key, decimal fallback)
        {
            object o; decimal value;
            // The value is converted to an invariant-culture string and parsed with
            // NumberStyles.Any, so strings with thousands separators, such as "1,000.5", are
            // accepted as well as JSON numbers.
            if (d == null || !d.TryGetValue(key, out o) || !decimal.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out value)) return fallback;
            return value;
        }
    }
}
