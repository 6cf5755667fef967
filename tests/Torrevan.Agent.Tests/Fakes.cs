/*
 * In-memory test doubles for the interactive agent's catalogue, answer-scope resolver, treasury,
 * cheque-due and sales repositories. Tests fill the public fields (intents, metrics, denied
 * categories, canned rows, a snapshot) before running the code under test. Afterwards they read
 * back what the fakes recorded: completed query statuses, the date range asked for due cheques, or
 * the agent code asked for sales alerts. Nothing touches a database, and the treasury, cheque-due
 * and sales fakes ignore their filter arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Data.Sales;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model.Interactive;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Tests
{
    /// <summary>
    /// In-memory catalogue shaped like the rows migration 008 seeds.
    /// </summary>
    internal sealed class FakeCatalog : IInteractiveCatalogRepository
    {
        public readonly List<InteractiveIntentAlias> Aliases = new List<InteractiveIntentAlias>();
        public readonly Dictionary<string, InteractiveIntentDefinition> Intents = new Dictionary<string, InteractiveIntentDefinition>();
        public readonly List<MetricRequirement> Metrics = new List<MetricRequirement>();
        public readonly List<InteractiveAcceptanceQuestion> Acceptance = new List<InteractiveAcceptanceQuestion>();
        /// <summary>
        /// Maps each query id to the last status passed to CompleteQuery, so a test can assert how
        /// a query ended.
        /// </summary>
        public readonly Dictionary<Guid, InteractiveQueryStatus> Completed = new Dictionary<Guid, InteractiveQueryStatus>();

        /// <summary>
        /// Registers an enabled intent, one alias in the fa-IR locale at priority 100, and one
        /// required EVIDENCE metric per entry. Each entry is "metric|provider" or
        /// "metric|provider|argument", so "M1|P|X" yields MetricCode M1, ProviderKey P,
        /// ProviderArgument X and Ordinal 1. An entry without a '|' throws at p[1]. Calling it
        /// again with the same code replaces the definition but appends another alias and more
        /// metrics.
        /// </summary>
        public void AddIntent(string code, string category, InteractiveQuestionClass cls, string alias, params string[] metricAndProvider)
        {
            Intents[code] = new InteractiveIntentDefinition { IntentCode = code, IntentName = alias, CategoryCode = category, QuestionClass = cls, IsEnabled = true };
            Aliases.Add(new InteractiveIntentAlias { IntentCode = code, Locale = "fa-IR", AliasText = alias, Priority = 100 });
            for (int i = 0; i < metricAndProvider.Length; i++)
            {
                var p = metricAndProvider[i].Split('|');
                Metrics.Add(new MetricRequirement
                {
                    IntentCode = code, MetricCode = p[0], Ordinal = i + 1, IsRequired = true, RoleCode = "EVIDENCE",
                    Definition = new MetricDefinition { MetricCode = p[0], CategoryCode = category, Unit = "ریال", ProviderKey = p[1], ProviderArgument = p.Length > 2 ? p[2] : null, IsEnabled = true }
                });
            }
        }

        /// <summary>
        /// Filters on an exact locale match, and AddIntent only writes fa-IR, so aliases appear
        /// under any other locale only if a test adds them to Aliases directly.
        /// </summary>
        public IReadOnlyList<InteractiveIntentAlias> GetAliases(string locale) { return Aliases.Where(x => x.Locale == locale).ToList(); }
        /// <summary>
        /// An unknown intent code gives null rather than an exception.
        /// </summary>
        public InteractiveIntentDefinition GetIntent(string intentCode) { InteractiveIntentDefinition d; return Intents.TryGetValue(intentCode, out d) ? d : null; }
        public IReadOnlyList<MetricRequirement> GetIntentMetrics(string intentCode) { return Metrics.Where(x => x.IntentCode == intentCode).ToList(); }
        /// <summary>
        /// Returns the live list, so questions a test adds later are visible to earlier callers.
        /// </summary>
        public IReadOnlyList<InteractiveAcceptanceQuestion> GetAcceptanceQuestions() { return Acceptance; }
        /// <summary>
        /// Nothing is stored. Each call returns a fresh id, which is the id later passed to
        /// CompleteQuery.
        /// </summary>
        public Guid StartQuery(InteractiveQuestionRequest request, InteractiveRoute route) { return Guid.NewGuid(); }
        public void CompleteQuery(Guid queryId, InteractiveQueryStatus status, string answerText, string error, long durationMs) { Completed[queryId] = status; }
        /// <summary>
        /// Evidence is discarded, so tests cannot inspect it through this fake.
        /// </summary>
        public void AddEvidence(Guid queryId, InteractiveEvidenceItem evidence) { }
        /// <summary>
        /// Builds a gap with a new id and returns it without keeping it. Reading
        /// request.QuestionText means a null request throws.
        /// </summary>
        public CoverageGapItem AddGap(Guid queryId, InteractiveQuestionRequest request, string intentCode, string metricCode, string missingCapability)
        {
            return new CoverageGapItem { GapId = Guid.NewGuid(), QuestionText = request.QuestionText, IntentCode = intentCode, MetricCode = metricCode, MissingCapability = missingCapability };
        }
    }

    internal sealed class FakeScope : IAnswerScopeResolver
    {
        public readonly HashSet<string> Denied = new HashSet<string>();
        public AnswerScope Resolve(InteractiveQuestionRequest request, InteractiveRoute route)
        {
            // A route is allowed unless its category is in Denied. DenyReason is "denied" even
            // when access is allowed, so callers must check IsAllowed.
            return new AnswerScope { IsAllowed = !Denied.Contains(route.CategoryCode), DenyReason = "denied", GuCode = request.GuCode, CategoryCode = route.CategoryCode };
        }
    }

    internal sealed class FakeTreasury : ITreasuryRepository
    {
        public TreasurySnapshot Snapshot = new TreasurySnapshot();
        public IReadOnlyList<TreasuryAlertItem> Payables = new TreasuryAlertItem[0];
        public IReadOnlyList<TreasuryAlertItem> Cash = new TreasuryAlertItem[0];
        /// <summary>
        /// Shared empty result for every treasury query a test cannot configure.
        /// </summary>
        private static readonly TreasuryAlertItem[] None = new TreasuryAlertItem[0];
        public IReadOnlyList<TreasuryAlertItem> GetChequeOverdue(string d, string f, string t, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetChequeStatusAnomalies(string d, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetChequeCollectionPending(string d, string t, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetReturnedCheques(string d, string f, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetChequeDateAgreements(string d, string f, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetDuplicateCheques(string d, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetChequeAmountAnomalies(string d, string f, decimal m, decimal x, int r) { return None; }
        /// <summary>
        /// Only GetPayableDue, GetCashBalances and GetSnapshot hand back test-supplied data. Every
        /// other query returns the shared empty array.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetPayableDue(string d, string f, string t, decimal m, int r) { return Payables; }
        public IReadOnlyList<TreasuryAlertItem> GetPayableOverdue(string d, string f, string t, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetReceivableDue(string d, string f, string t, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetReceivableOverdue(string d, string f, string t, decimal m, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetCashBalances(string d, int r) { return Cash; }
        public IReadOnlyList<TreasuryAlertItem> GetBankBalances(string d, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetBankReconciliationIssues(string d, int r) { return None; }
        public IReadOnlyList<TreasuryAlertItem> GetUnmatchedBankTransactions(string d, int r) { return None; }
        public TreasurySnapshot GetSnapshot(string d, string today, string horizon, string overdueFrom) { return Snapshot; }
    }

    internal sealed class FakeChequeDue : IChequeDueRepository
    {
        public IReadOnlyList<ChequeDueItem> Rows = new ChequeDueItem[0];
        public string From, To;
        public IReadOnlyList<ChequeDueItem> GetDueCheques(string databaseName, string fromPersianDate, string toPersianDate, decimal minimumAmount, int maxRows)
        {
            // Keeps the most recent date range so a test can check which window the caller
            // computed. The canned Rows are returned unfiltered.
            From = fromPersianDate; To = toPersianDate; return Rows;
        }
    }

    internal sealed class FakeSales : ISalesAgentRepository
    {
        public IReadOnlyList<SalesAlertItem> Rows = new SalesAlertItem[0];
        public string AgentCode;
        public IReadOnlyList<SalesAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, string referenceDate, string fromDate, string previousFromDate, string previousToDate, string staleDate, SalesQueryOptions options)
        {
            // Only the agent code is recorded. The dates, year and options are ignored, and Rows
            // is returned as set.
            AgentCode = agentCode; return Rows;
        }
    }
}
