/*
 * Acts as a placeholder metric provider under the key "UNIMPLEMENTED": every GetEvidence call
 * throws NotSupportedException naming the requirement's metric code, so a metric bound to this key
 * fails when it is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class UnsupportedMetricProvider : IMetricProvider
    {
        public string ProviderKey { get { return "UNIMPLEMENTED"; } }
        public IReadOnlyList<InteractiveEvidenceItem> GetEvidence(InteractiveQuestionRequest request, MetricRequirement requirement, CancellationToken cancellationToken)
        { throw new NotSupportedException("Approved metric provider has not been implemented for " + requirement.MetricCode + "."); }
    }
}
