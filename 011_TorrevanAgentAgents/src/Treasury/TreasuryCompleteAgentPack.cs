/*
 * Turns one rule-agent class into 21 scheduled treasury checks: the pack registers a
 * TreasuryRuleAgent per code with its interval. On each run, an agent parses its JSON config into
 * TreasuryAgentConfig, then switches on its code to pick a repository query and date window. Row
 * lists become per-row findings (AddRows), range-filtered balance findings (AddBalances) or a
 * single total (BuildBalanceSummary), and snapshot codes produce one summary finding. All work is
 * synchronous and the result is wrapped with Task.FromResult.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Treasury
{
    /// <summary>
    /// Registers all treasury agents with their default intervals.
    /// </summary>
    public static class TreasuryCompleteAgentPack
    {
        /// <summary>
        /// Each code gets its own TreasuryRuleAgent, and all of them share the one repository. The
        /// integer is the run interval in minutes, so 360 for the daily summary is six hours. Codes
        /// are not checked here, so a code with no case in ExecuteAsync only fails when that agent
        /// runs.
        /// </summary>
        public static void Register(AgentRegistry registry, ITreasuryRepository repository)
        {
            // Both checks run before any registration, so a null argument leaves the registry
            // untouched.
            if (registry == null) throw new ArgumentNullException(nameof(registry));
            if (repository == null) throw new ArgumentNullException(nameof(repository));
            Register(registry, repository, "TREASURY.CHEQUE.OVERDUE", 30);
            Register(registry, repository, "TREASURY.CHEQUE.STATUS_ANOMALY", 60);
            Register(registry, repository, "TREASURY.CHEQUE.COLLECTION_PENDING", 30);
            Register(registry, repository, "TREASURY.CHEQUE.RETURNED", 60);
            Register(registry, repository, "TREASURY.CHEQUE.DATE_AGREEMENT", 120);
            Register(registry, repository, "TREASURY.CHEQUE.DUPLICATE", 120);
            Register(registry, repository, "TREASURY.CHEQUE.AMOUNT_ANOMALY", 120);
            Register(registry, repository, "TREASURY.PAYABLE.DUE", 30);
            Register(registry, repository, "TREASURY.PAYABLE.OVERDUE", 30);
            Register(registry, repository, "TREASURY.RECEIVABLE.DUE", 30);
            Register(registry, repository, "TREASURY.RECEIVABLE.OVERDUE", 30);
            Register(registry, repository, "TREASURY.CASH.BALANCE", 60);
            Register(registry, repository, "TREASURY.CASH.NEGATIVE", 30);
            Register(registry, repository, "TREASURY.CASH.LOW", 30);
            Register(registry, repository, "TREASURY.BANK.BALANCE", 60);
            Register(registry, repository, "TREASURY.BANK.SHORTAGE", 30);
            Register(registry, repository, "TREASURY.BANK.RECONCILIATION", 120);
            Register(registry, repository, "TREASURY.BANK.UNMATCHED_TRANSACTION", 120);
            Register(registry, repository, "TREASURY.CASHFLOW.FORECAST", 60);
            Register(registry, repository, "TREASURY.LIQUIDITY.RISK", 30);
            Register(registry, repository, "TREASURY.DAILY.SUMMARY", 360);
        }

        /// <summary>
        /// Wraps the code in a new agent and hands it to the registry with the minutes converted to
        /// a TimeSpan.
        /// </summary>
        private static void Register(AgentRegistry registry, ITreasuryRepository repository, string code, int minutes)
        {
            registry.Register(new TreasuryRuleAgent(code, repository), TimeSpan.FromMinutes(minutes));
        }
    }

    /// <summary>
    /// One class serves every registered code and AgentCode selects the behaviour, so a new check
    /// needs both a switch case and a Register call.
    /// </summary>
    internal sealed class TreasuryRuleAgent : ITorrevanAgent
    {
        private readonly ITreasuryRepository _repository;
        public TreasuryRuleAgent(string code, ITreasuryRepository repository)
        {
            AgentCode = code ?? throw new ArgumentNullException(nameof(code));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }
        public string AgentCode { get; private set; }
        /// <summary>
        /// The method is not async, so argument checks, cancellation and the unsupported-code
        /// exception are thrown directly instead of coming back as a faulted task.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));
            cancellationToken.ThrowIfCancellationRequested();
            // db starts with total and stops with it after the switch, so DatabaseTimeMs also
            // covers config parsing and finding construction, not only repository calls.
            var total = Stopwatch.StartNew(); var db = Stopwatch.StartNew();
            var cfg = TreasuryAgentConfig.Parse(context.ConfigJson);
            // today is the local calendar date passed through ToPersianDate. Every window below is
            // built the same way, from DateTime.Today plus or minus a config value.
            var today = TreasuryAgentSupport.ToPersianDate(DateTime.Today);
            var findings = new List<AgentFinding>(); var rowsRead = 0;
            // Upper-casing makes the match case-insensitive, and each case adds to findings and
            // rowsRead.
            switch (AgentCode.ToUpperInvariant())
            {
                // The window runs from today minus LookbackDays up to today; with the defaults,
                // that is the 30 days ending today.
                case "TREASURY.CHEQUE.OVERDUE": AddRows(findings, _repository.GetChequeOverdue(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), today, cfg.MinimumAmount, cfg.MaxRows), "CHEQUE_OVERDUE", FindingSeverity.Critical, "RECEIVABLE_CHEQUE", "چک دریافتی معوق است", "CHQOVERDUE", cancellationToken, ref rowsRead); break;
                // Status anomalies, duplicates, bank reconciliation issues and unmatched
                // transactions take only MaxRows, with no date window and no MinimumAmount.
                case "TREASURY.CHEQUE.STATUS_ANOMALY": AddRows(findings, _repository.GetChequeStatusAnomalies(context.DatabaseName, cfg.MaxRows), "CHEQUE_STATUS_ANOMALY", FindingSeverity.Critical, "RECEIVABLE_CHEQUE", "وضعیت چک با اطلاعات عملیاتی آن سازگار نیست", "CHQSTATUS", cancellationToken, ref rowsRead); break;
                // Looks forward: the bound is today plus LeadDays, which defaults to 7.
                case "TREASURY.CHEQUE.COLLECTION_PENDING": AddRows(findings, _repository.GetChequeCollectionPending(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.LeadDays)), cfg.MinimumAmount, cfg.MaxRows), "CHEQUE_COLLECTION_PENDING", FindingSeverity.Warning, "RECEIVABLE_CHEQUE", "چک واگذار شده به بانک در انتظار وصول است", "CHQCOLLECT", cancellationToken, ref rowsRead); break;
                case "TREASURY.CHEQUE.RETURNED": AddRows(findings, _repository.GetReturnedCheques(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), cfg.MinimumAmount, cfg.MaxRows), "CHEQUE_RETURNED", FindingSeverity.Critical, "RECEIVABLE_CHEQUE", "چک دریافتنی برگشتی/واخواست شده است", "CHQRETURNED", cancellationToken, ref rowsRead); break;
                case "TREASURY.CHEQUE.DATE_AGREEMENT": AddRows(findings, _repository.GetChequeDateAgreements(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), cfg.MaxRows), "CHEQUE_DATE_AGREEMENT", FindingSeverity.Info, "RECEIVABLE_CHEQUE", "برای چک توافق تغییر تاریخ ثبت شده است", "CHQDATEAGR", cancellationToken, ref rowsRead); break;
                case "TREASURY.CHEQUE.DUPLICATE": AddRows(findings, _repository.GetDuplicateCheques(context.DatabaseName, cfg.MaxRows), "CHEQUE_DUPLICATE", FindingSeverity.Critical, "RECEIVABLE_CHEQUE", "چک دریافتنی تکراری شناسایی شد", "CHQDUP", cancellationToken, ref rowsRead); break;
                // Parsing keeps Multiplier at 1 or more, and it goes to the query along with the
                // lookback start and the minimum amount.
                case "TREASURY.CHEQUE.AMOUNT_ANOMALY": AddRows(findings, _repository.GetChequeAmountAnomalies(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), cfg.MinimumAmount, cfg.Multiplier, cfg.MaxRows), "CHEQUE_AMOUNT_ANOMALY", FindingSeverity.Warning, "RECEIVABLE_CHEQUE", "مبلغ چک نسبت به الگوی اخیر غیرعادی است", "CHQAMT", cancellationToken, ref rowsRead); break;
                // Today and today plus LeadDays are passed as the two bounds of the due window.
                case "TREASURY.PAYABLE.DUE": AddRows(findings, _repository.GetPayableDue(context.DatabaseName, today, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.LeadDays)), cfg.MinimumAmount, cfg.MaxRows), "PAYABLE_DUE", FindingSeverity.Warning, "PAYABLE_CHEQUE", "چک پرداختنی به سررسید نزدیک است", "PAYDUE", cancellationToken, ref rowsRead); break;
                case "TREASURY.PAYABLE.OVERDUE": AddRows(findings, _repository.GetPayableOverdue(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), today, cfg.MinimumAmount, cfg.MaxRows), "PAYABLE_OVERDUE", FindingSeverity.Critical, "PAYABLE_CHEQUE", "چک پرداختنی سررسید گذشته و تعیین تکلیف نشده است", "PAYOVER", cancellationToken, ref rowsRead); break;
                case "TREASURY.RECEIVABLE.DUE": AddRows(findings, _repository.GetReceivableDue(context.DatabaseName, today, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.LeadDays)), cfg.MinimumAmount, cfg.MaxRows), "RECEIVABLE_DUE", FindingSeverity.Warning, "RECEIVABLE_CHEQUE", "دریافت مورد انتظار به سررسید نزدیک است", "RECDUE", cancellationToken, ref rowsRead); break;
                // Unlike the cheque and payable overdue cases, the upper bound here is yesterday,
                // not today.
                case "TREASURY.RECEIVABLE.OVERDUE": AddRows(findings, _repository.GetReceivableOverdue(context.DatabaseName, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)), TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-1)), cfg.MinimumAmount, cfg.MaxRows), "RECEIVABLE_OVERDUE", FindingSeverity.Critical, "RECEIVABLE_CHEQUE", "دریافت مورد انتظار معوق شده است", "RECOVER", cancellationToken, ref rowsRead); break;
                // Summary cases add exactly one finding, even when the query returns nothing.
                case "TREASURY.CASH.BALANCE": BuildBalanceSummary(findings, _repository.GetCashBalances(context.DatabaseName, cfg.MaxRows), false, ref rowsRead); break;
                // Any amount below -0.01 qualifies, so -0.01 and balances of exactly zero are not
                // reported here; CASH.LOW takes them.
                case "TREASURY.CASH.NEGATIVE": AddBalances(findings, _repository.GetCashBalances(context.DatabaseName, cfg.MaxRows), decimal.MinValue, -0.01m, "CASH_NEGATIVE", FindingSeverity.Critical, "موجودی صندوق منفی است", "CASHNEG", cancellationToken, ref rowsRead); break;
                // From -0.01 up to, not including, Threshold; balances below -0.01 are left to
                // CASH.NEGATIVE.
                case "TREASURY.CASH.LOW": AddBalances(findings, _repository.GetCashBalances(context.DatabaseName, cfg.MaxRows), -0.01m, cfg.Threshold, "CASH_LOW", FindingSeverity.Warning, "موجودی صندوق کمتر از حد تعیین‌شده است", "CASHLOW", cancellationToken, ref rowsRead); break;
                case "TREASURY.BANK.BALANCE": BuildBalanceSummary(findings, _repository.GetBankBalances(context.DatabaseName, cfg.MaxRows), true, ref rowsRead); break;
                // Bank shortage has no lower bound, so negative and low bank balances share one
                // critical finding type, unlike the split between CASH.NEGATIVE and CASH.LOW.
                case "TREASURY.BANK.SHORTAGE": AddBalances(findings, _repository.GetBankBalances(context.DatabaseName, cfg.MaxRows), decimal.MinValue, cfg.Threshold, "BANK_SHORTAGE", FindingSeverity.Critical, "موجودی حساب بانکی کمتر از حد تعیین‌شده است", "BANKSHORT", cancellationToken, ref rowsRead); break;
                case "TREASURY.BANK.RECONCILIATION": AddRows(findings, _repository.GetBankReconciliationIssues(context.DatabaseName, cfg.MaxRows), "BANK_RECONCILIATION", FindingSeverity.Warning, "BANK_RECONCILIATION", "مغایرت بانکی باز وجود دارد", "BANKREC", cancellationToken, ref rowsRead); break;
                case "TREASURY.BANK.UNMATCHED_TRANSACTION": AddRows(findings, _repository.GetUnmatchedBankTransactions(context.DatabaseName, cfg.MaxRows), "BANK_UNMATCHED_TRANSACTION", FindingSeverity.Warning, "BANK_TRANSACTION", "تراکنش بانکی بدون تطبیق وجود دارد", "BANKUNMATCH", cancellationToken, ref rowsRead); break;
                // The three snapshot cases call GetSnapshot with today, today plus HorizonDays and
                // today minus LookbackDays. They set rowsRead to 1 because they read a single
                // snapshot.
                case "TREASURY.CASHFLOW.FORECAST": {
                        var s = _repository.GetSnapshot(context.DatabaseName, today, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.HorizonDays)), TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)));
                        rowsRead = 1; BuildSnapshotFinding(findings, s, "CASHFLOW_FORECAST", FindingSeverity.Info, "پیش‌بینی جریان نقد", "CASHFLOW", cfg); break;
                    }
                case "TREASURY.LIQUIDITY.RISK": {
                        var s = _repository.GetSnapshot(context.DatabaseName, today, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.HorizonDays)), TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)));
                        rowsRead = 1;
                        // If ProjectedBalance is at or above Threshold, this case yields no
                        // finding at all; the default Threshold is 100,000,000.
                        if (s.ProjectedBalance < cfg.Threshold) BuildSnapshotFinding(findings, s, "LIQUIDITY_RISK", FindingSeverity.Critical, "ریسک کمبود نقدینگی شناسایی شد", "LIQRISK", cfg);
                        break;
                    }
                case "TREASURY.DAILY.SUMMARY": {
                        var s = _repository.GetSnapshot(context.DatabaseName, today, TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(cfg.HorizonDays)), TreasuryAgentSupport.ToPersianDate(DateTime.Today.AddDays(-cfg.LookbackDays)));
                        // Slashes are removed from today, so this fingerprint changes once per
                        // date, whereas the CASHFLOW and LIQRISK fingerprints stay fixed across
                        // runs.
                        rowsRead = 1; BuildSnapshotFinding(findings, s, "TREASURY_DAILY_SUMMARY", FindingSeverity.Info, "خلاصه روزانه خزانه", "TRDAY:" + today.Replace("/", string.Empty), cfg); break;
                    }
                // Reached for any code that has no case, and no result is returned for that run.
                default: throw new NotSupportedException("Treasury agent is not implemented: " + AgentCode);
            }
            db.Stop(); total.Stop();
            // Success is always true once the switch completes, so failures show up only as
            // exceptions.
            var result = new AgentResult { Success = true, Message = findings.Count + " treasury finding(s)." };
            result.Findings.AddRange(findings);
            // RowsRead counts every row returned, including balances that AddBalances filtered
            // out.
            result.Metrics.RowsRead = rowsRead; result.Metrics.FindingsCount = findings.Count; result.Metrics.DatabaseTimeMs = db.ElapsedMilliseconds; result.Metrics.DurationMs = total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
        /// <summary>
        /// Appends one finding per row via TreasuryAgentSupport.ToFinding with the given type,
        /// severity and fingerprint prefix. A null list counts as zero rows and adds nothing.
        /// </summary>
        private static void AddRows(List<AgentFinding> target, IReadOnlyList<TreasuryAlertItem> rows, string type, FindingSeverity severity, string entityType, string title, string fingerprintPrefix, CancellationToken token, ref int rowsRead)
        {
            rowsRead += rows == null ? 0 : rows.Count;
            if (rows == null) return;
            // Cancellation is checked before each row. When it fires, the exception leaves
            // ExecuteAsync and the partly filled findings list is dropped with it.
            foreach (var row in rows) { token.ThrowIfCancellationRequested(); target.Add(TreasuryAgentSupport.ToFinding(row, type, severity, entityType, title, fingerprintPrefix)); }
        }
        /// <summary>
        /// For CASH.LOW with a Threshold of 100,000,000, -0.01, 0 and 99,999,999 are kept and
        /// 100,000,000 is skipped. The entity type is always TREASURY_BALANCE.
        /// </summary>
        private static void AddBalances(List<AgentFinding> target, IReadOnlyList<TreasuryAlertItem> rows, decimal lowerInclusive, decimal upperExclusive, string type, FindingSeverity severity, string title, string prefix, CancellationToken token, ref int rowsRead)
        {
            rowsRead += rows == null ? 0 : rows.Count;
            if (rows == null) return;
            // Rows outside [lowerInclusive, upperExclusive) are skipped but still counted as
            // read.
            foreach (var row in rows) { token.ThrowIfCancellationRequested(); if (row.Amount < lowerInclusive || row.Amount >= upperExclusive) continue; target.Add(TreasuryAgentSupport.ToFinding(row, type, severity, "TREASURY_BALANCE", title, prefix)); }
        }
        /// <summary>
        /// Sums Amount over every row into one Info finding with EntityId TOTAL and a fixed
        /// fingerprint, so each run reports the same entity. A null list gives a total of 0 and a
        /// count of 0.
        /// </summary>
        private static void BuildBalanceSummary(List<AgentFinding> target, IReadOnlyList<TreasuryAlertItem> rows, bool bank, ref int rowsRead)
        {
            rowsRead += rows == null ? 0 : rows.Count;
            decimal total = 0m; if (rows != null) foreach (var row in rows) total += row.Amount;
            // N0 with the invariant culture rounds to whole units with comma grouping, so
            // 1234567.6 becomes 1,234,568. DataJson carries the unrounded total.
            target.Add(new AgentFinding { FindingType = bank ? "BANK_BALANCE" : "CASH_BALANCE", Severity = FindingSeverity.Info, EntityType = bank ? "BANK_BALANCE_SUMMARY" : "CASH_BALANCE_SUMMARY", EntityId = "TOTAL", Title = bank ? "خلاصه موجودی حساب‌های بانکی" : "خلاصه موجودی صندوق‌ها", Description = "مجموع موجودی: " + total.ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + " | تعداد: " + (rows == null ? 0 : rows.Count), Fingerprint = bank ? "BANKBAL:TOTAL" : "CASHBAL:TOTAL", DetectedDate = DateTime.UtcNow, DataJson = new JavaScriptSerializer().Serialize(new { Total = total, Count = rows == null ? 0 : rows.Count }) });
        }
        /// <summary>
        /// Shared by the three snapshot cases. The description shows cash plus bank, incoming and
        /// outgoing due amounts with their counts over the horizon, open payment requests and the
        /// projected balance, all as N0 in the invariant culture.
        /// </summary>
        private static void BuildSnapshotFinding(List<AgentFinding> target, TreasurySnapshot s, string type, FindingSeverity severity, string title, string fingerprint, TreasuryAgentConfig cfg)
        {
            // Set before serialisation so that DataJson records the horizon used; this changes the
            // caller's snapshot object in place.
            s.HorizonDays = cfg.HorizonDays;
            // Placeholder {1} is the horizon and appears twice, once for incoming and once for
            // outgoing amounts.
            var desc = string.Format(System.Globalization.CultureInfo.InvariantCulture, "نقد و بانک: {0:N0} | دریافت {1} روز آینده: {2:N0} ({3}) | پرداخت {1} روز آینده: {4:N0} ({5}) | درخواست پرداخت باز: {6:N0} ({7}) | مانده پیش‌بینی‌شده: {8:N0}", s.CashBalance + s.BankBalance, cfg.HorizonDays, s.IncomingDue, s.IncomingDueCount, s.OutgoingDue, s.OutgoingDueCount, s.PendingPaymentRequests, s.PendingPaymentRequestCount, s.ProjectedBalance);
            target.Add(new AgentFinding { FindingType = type, Severity = severity, EntityType = "TREASURY_SUMMARY", EntityId = "SUMMARY", Title = title, Description = desc, Fingerprint = fingerprint, DetectedDate = DateTime.UtcNow, DataJson = new JavaScriptSerializer().Serialize(s) });
        }
    }

    /// <summary>
    /// Typed view of an agent's JSON config, parsed afresh on every run. A single Threshold feeds
    /// CASH.LOW, BANK.SHORTAGE and LIQUIDITY.RISK alike.
    /// </summary>
    internal sealed class TreasuryAgentConfig
    {
        public int LeadDays { get; set; }
        public int LookbackDays { get; set; }
        public int HorizonDays { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal Threshold { get; set; }
        public decimal Multiplier { get; set; }
        public int MaxRows { get; set; }

        public static TreasuryAgentConfig Parse(string json)
        {
            // These defaults apply to blank JSON and to any key that is missing or fails to parse.
            var result = new TreasuryAgentConfig { LeadDays = 7, LookbackDays = 30, HorizonDays = 30, MinimumAmount = 0m, Threshold = 100000000m, Multiplier = 3m, MaxRows = 500 };
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                var d = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                // Integer keys are clamped, so LookbackDays 0 becomes 1 and LeadDays 5000 becomes
                // 3650; MaxRows may go up to 5000 here.
                result.LeadDays = ReadInt(d, "LeadDays", result.LeadDays, 0, 3650);
                result.LookbackDays = ReadInt(d, "LookbackDays", result.LookbackDays, 1, 3650);
                result.HorizonDays = ReadInt(d, "HorizonDays", result.HorizonDays, 1, 365);
                result.MaxRows = ReadInt(d, "MaxRows", result.MaxRows, 1, 5000);
                // Decimal keys are not clamped, so a negative Threshold or MinimumAmount is used
                // as given; only Multiplier gets a floor of 1, just below.
                result.MinimumAmount = ReadDecimal(d, "MinimumAmount", result.MinimumAmount);
                result.Threshold = ReadDecimal(d, "Threshold", result.Threshold);
                result.Multiplier = ReadDecimal(d, "Multiplier", result.Multiplier);
                if (result.Multiplier < 1m) result.Multiplier = 1m;
            }
            catch
            {
                // Invalid config keeps safe defaults.
            }
            return result;
        }
        private static int ReadInt(Dictionary<string, object> d, string k, int f, int min, int max)
        {
            // The value becomes an invariant-culture string before int.TryParse. A fractional JSON
            // number such as 7.5 therefore fails and falls back to the default rather than being
            // truncated, while a string like "10" parses.
            object o; int v; if (!(d != null && d.TryGetValue(k, out o) && int.TryParse(Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture), out v))) return f; if (v < min) v = min; if (v > max) v = max; return v;
        }
        private static decimal ReadDecimal(Dictionary<string, object> d, string k, decimal f)
        {
            // NumberStyles.Any with the invariant culture accepts group separators and a leading
            // sign, so "1,000,000" parses as 1000000. Anything that cannot be parsed returns the
            // fallback.
            object o; decimal v; return d != null && d.TryGetValue(k, out o) && decimal.TryParse(Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : f;
        }
    }
}
