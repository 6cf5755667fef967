/*
 * Providers are told apart by ProviderKey and return evidence items for one request and one metric
 * requirement, synchronously but taking a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    /// <summary>
    /// Metric provider contract for deterministic evidence retrieval.
    /// </summary>
    public interface IMetricProvider
    {
        string ProviderKey { get; }
        IReadOnlyList<InteractiveEvidenceItem> GetEvidence(InteractiveQuestionRequest request, MetricRequirement requirement, CancellationToken cancellationToken);
    }
}
