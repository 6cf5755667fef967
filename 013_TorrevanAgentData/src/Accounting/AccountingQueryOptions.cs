/*
 * Holds plain settable numeric parameters with no validation or defaults, so each one is zero
 * until a caller sets it.
 */
namespace Torrevan.Agent.Data.Accounting
{
    /// <summary>
    /// Shared filters for all accounting anomaly queries.
    /// </summary>
    public sealed class AccountingQueryOptions
    {
        public int AgingDays { get; set; }

        public int LookbackDays { get; set; }

        public int RecentDays { get; set; }

        public int BaselineDays { get; set; }

        public int StaleDays { get; set; }

        public int MinCount { get; set; }

        public int MinDescriptionLength { get; set; }

        /// <summary>
        /// The amount, threshold and multiplier settings are decimal rather than int, so fractional
        /// values such as 0.5 are kept exactly.
        /// </summary>
        public decimal MinimumAmount { get; set; }

        public decimal Threshold { get; set; }

        public decimal Multiplier { get; set; }

        public int MaxRows { get; set; }
    }
}
