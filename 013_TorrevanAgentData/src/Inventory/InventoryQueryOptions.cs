/*
 * Holds a flat, mutable set of numeric settings: the day-named values are int and the other
 * thresholds and multipliers are decimal. No property has an initializer or validation, so each
 * one reads zero until a caller assigns it.
 */
namespace Torrevan.Agent.Data.Inventory {
    public sealed class InventoryQueryOptions {

        #region "Properties"

        public int LookbackDays { get; set; }
        public int StaleDays { get; set; }
        public int AgingDays { get; set; }
        public int DelayDays { get; set; }
        public int ExpiryLeadDays { get; set; }
        public decimal LowStockQuantity { get; set; }
        public decimal OverStockQuantity { get; set; }
        public decimal OrderPointMultiplier { get; set; }
        public decimal SlowMovingQuantity { get; set; }
        public decimal FastMovingQuantity { get; set; }
        public int MinMovementCount { get; set; }
        public decimal MinimumValue { get; set; }
        public decimal DiscrepancyTolerance { get; set; }
        public decimal MovementMultiplier { get; set; }
        /// <summary>
        /// The two paired percent settings are set independently, so nothing here keeps A below B
        /// or the pair within a range.
        /// </summary>
        public decimal AbcAPercent { get; set; }
        public decimal AbcBPercent { get; set; }
        public decimal XyzXPercent { get; set; }
        public decimal XyzYPercent { get; set; }
        public decimal TurnoverLow { get; set; }
        public decimal TurnoverHigh { get; set; }
        /// <summary>
        /// Defaults to zero like every other property here, and negative values are accepted.
        /// </summary>
        public int MaxRows { get; set; }

        #endregion

    }

}
