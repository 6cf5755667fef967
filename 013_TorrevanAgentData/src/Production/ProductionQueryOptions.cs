/*
 * Holds a set of integer and decimal settings as plain mutable auto-properties, with no
 * validation, constructor or computed values.
 */
namespace Torrevan.Agent.Data.Production
{
    public sealed class ProductionQueryOptions
    {
        /// <summary>
        /// The integer settings have no initializer, so any left unset read as zero; range checks
        /// must happen wherever they are consumed.
        /// </summary>
        public int LookbackDays { get; set; }

        public int DelayDays { get; set; }

        public int StaleDays { get; set; }

        public int MinCount { get; set; }

        public int MaxRows { get; set; }

        /// <summary>
        /// The decimal settings likewise start at 0m, and nothing here enforces a scale or range on
        /// them.
        /// </summary>
        public decimal MinimumAmount { get; set; }

        public decimal QuantityVariancePercent { get; set; }

        public decimal MaterialVariancePercent { get; set; }

        public decimal WastePercent { get; set; }

        public decimal WasteAnomalyMultiplier { get; set; }

        public decimal CostVariancePercent { get; set; }

        public decimal LaborVariancePercent { get; set; }

        public decimal OverheadVariancePercent { get; set; }

        public decimal EfficiencyPercent { get; set; }

        public decimal YieldPercent { get; set; }

        public decimal BottleneckPercent { get; set; }

        public decimal MaterialSafetyPercent { get; set; }
    }
}
