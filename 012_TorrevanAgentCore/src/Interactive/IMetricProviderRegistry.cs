/*
 * Maps a provider key string to an IMetricProvider.
 */
namespace Torrevan.Agent.Core.Interactive
{
    public interface IMetricProviderRegistry
    {
        IMetricProvider Resolve(string providerKey);
    }
}
