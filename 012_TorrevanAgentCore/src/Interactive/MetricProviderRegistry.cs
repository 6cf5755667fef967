/*
 * Holds metric providers keyed by ProviderKey, case-insensitively, for the query service to look
 * up. Null providers and blank keys are dropped at construction, and when two providers share a
 * key the later one replaces the earlier. Resolve returns null for a blank or unknown key instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public sealed class MetricProviderRegistry : IMetricProviderRegistry
    {
        private readonly Dictionary<string, IMetricProvider> _providers = new Dictionary<string, IMetricProvider>(StringComparer.OrdinalIgnoreCase);

        public MetricProviderRegistry(IEnumerable<IMetricProvider> providers)
        {
            if (providers == null) return;
            foreach (var provider in providers)
            {
                if (provider == null || string.IsNullOrWhiteSpace(provider.ProviderKey)) continue;
                _providers[provider.ProviderKey] = provider;
            }
        }

        public IMetricProvider Resolve(string providerKey)
        {
            IMetricProvider provider;
            return !string.IsNullOrWhiteSpace(providerKey) && _providers.TryGetValue(providerKey, out provider) ? provider : null;
        }
    }
}
