/*
 * Turns a routed question into an evidence plan and derives computed results from the evidence
 * gathered for it. EvidencePlanner copies the intent's metric requirements from the catalog into a
 * plan that carries the route's intent code and engine key. DeterministicEvidenceEngine later
 * reads the collected evidence and, for one cash-gap intent, adds a calculated item. Neither class
 * keeps state between calls beyond the catalog reference.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public sealed class EvidencePlanner : IEvidencePlanner
    {
        private readonly IInteractiveCatalogRepository _catalog;

        public EvidencePlanner(IInteractiveCatalogRepository catalog)
        {
            _catalog = catalog ?? throw new ArgumentNullException("catalog");
        }

        public EvidencePlan Build(InteractiveRoute route)
        {
            if (route == null) throw new ArgumentNullException("route");
            // The requirements are copied into a new List, so the plan does not share the list
            // instance the catalog returned; a null list makes the List constructor throw.
            IReadOnlyList<MetricRequirement> requirements = _catalog.GetIntentMetrics(route.IntentCode);
            return new EvidencePlan
            {
                IntentCode = route.IntentCode,
                EngineKey = route.EngineKey,
                Metrics = new List<MetricRequirement>(requirements)
            };
        }
    }

    public sealed class DeterministicEvidenceEngine : IDeterministicEvidenceEngine
    {
        public IReadOnlyList<InteractiveEvidenceItem> Execute(InteractiveQuestionRequest request, InteractiveRoute route, EvidencePlan plan, IReadOnlyList<InteractiveEvidenceItem> evidence)
        {
            // Null or empty evidence yields an empty array rather than null, so callers can
            // enumerate the result directly.
            if (evidence == null || evidence.Count == 0) return new InteractiveEvidenceItem[0];
            var result = new List<InteractiveEvidenceItem>();
            // Only the cash-gap intent is computed, matched case-insensitively. Any other route,
            // or a null one, returns the empty list.
            if (route != null && string.Equals(route.IntentCode, "TREASURY.CASH_GAP.30D", StringComparison.OrdinalIgnoreCase))
            {
                var cash = FindNumeric(evidence, "TREASURY.CASH.CURRENT");
                var payments = FindNumeric(evidence, "TREASURY.PAYMENTS.COMMITTED_30D");
                var receipts = FindNumeric(evidence, "TREASURY.RECEIPTS.COMMITTED_30D");
                // All three inputs must be present. If any one is missing, no result item is
                // added; it is not treated as zero.
                if (cash.HasValue && payments.HasValue && receipts.HasValue)
                {
                    // Example: cash 1,000, receipts 300 and payments 1,500 give a gap of -200,
                    // which selects the first message. A gap of exactly 0 takes the second
                    // message.
                    var gap = cash.Value + receipts.Value - payments.Value;
                    result.Add(new InteractiveEvidenceItem
                    {
                        EvidenceCode = "TREASURY.CASH_GAP.30D.RESULT",
                        MetricCode = "TREASURY.CASH_GAP.30D.RESULT",
                        NumericValue = gap,
                        TextValue = gap < 0 ? "در افق 30 روزه شکاف نقدینگی پیش\u200Cبینی می\u200Cشود." : "در افق 30 روزه بر اساس Evidence فعلی شکاف نقدینگی منفی مشاهده نمی\u200Cشود.",
                        Unit = "ریال",
                        AsOfUtc = DateTime.UtcNow,
                        Source = "DeterministicCalculationEngine"
                    });
                }
            }
            return result;
        }

        private static decimal? FindNumeric(IEnumerable<InteractiveEvidenceItem> evidence, string metricCode)
        {
            // Takes the first item whose MetricCode matches case-insensitively and that has a
            // numeric value. Items with the same code but no number are skipped, and later
            // duplicates are ignored.
            var item = System.Linq.Enumerable.FirstOrDefault(evidence, x => string.Equals(x.MetricCode, metricCode, StringComparison.OrdinalIgnoreCase) && x.NumericValue.HasValue);
            return item == null ? null : item.NumericValue;
        }
    }
}
