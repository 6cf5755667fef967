/*
 * Holds plain tuning values for audit queries: a row cap, lookback days, an hour range, a mass
 * count and amount thresholds.
 */
namespace Torrevan.Agent.Data.Audit
{
    public sealed class AuditQueryOptions
    {
        public int MaxRows { get; set; }
        public int LookbackDays { get; set; }
        public int StartHour { get; set; }
        public int EndHour { get; set; }
        public int MassCount { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal ActivityMultiplier { get; set; }
    }
}
