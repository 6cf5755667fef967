namespace Torrevan.Agent.Data.DataQuality
{
    /// <summary>Production guardrails for data-quality Agent queries.</summary>
    public sealed class DataQualityQueryOptions
    {
        /// <summary>Maximum rows requested by one Agent execution.</summary>
        public int MaxRows { get; set; }

        /// <summary>
        /// Lower bound on name length used by data-quality checks.
        /// </summary>
        public int MinimumNameLength { get; set; }

        public DataQualityQueryOptions() { }
    }
}
