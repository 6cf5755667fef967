/*
 * Holds six settable numeric options with no defaults or validation, so any option left unset
 * stays zero.
 */
namespace Torrevan.Agent.Data.Assets
{
    public sealed class AssetQueryOptions
    {
        public int MaxRows { get; set; }

        public int StaleDays { get; set; }

        public int AgeYears { get; set; }

        public decimal MinimumAmount { get; set; }

        public decimal BookValueTolerance { get; set; }

        public decimal DepreciationTolerance { get; set; }
    }
}
