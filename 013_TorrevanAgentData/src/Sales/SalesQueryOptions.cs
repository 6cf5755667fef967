/*
 * Holds integer day spans and limits plus decimal amounts, percentages and a multiplier as freely
 * settable properties, with no defaults or checks, so each value is zero until a caller sets it.
 */
namespace Torrevan.Agent.Data.Sales
{
    public sealed class SalesQueryOptions
    {
        /// <summary>
        /// Day counts accept any int, including zero or negatives.
        /// </summary>
        public int LookbackDays { get; set; }
        public int CompareDays { get; set; }
        public int StaleDays { get; set; }
        public int OverdueDays { get; set; }
        public int ForecastDays { get; set; }
        public int MinCount { get; set; }
        public int MaxRows { get; set; }
        /// <summary>
        /// Decimal values keep exact base-10 amounts.
        /// </summary>
        public decimal MinimumAmount { get; set; }
        public decimal CreditUsagePercent { get; set; }
        public decimal DiscountPercent { get; set; }
        public decimal MarginPercent { get; set; }
        public decimal ChangePercent { get; set; }
        public decimal PriceDeviationPercent { get; set; }
        public decimal RiskPercent { get; set; }
        public decimal Multiplier { get; set; }
    }
}
