/*
 * Plain settable thresholds for management queries, all zero until set: row limit, period in days,
 * amount and percentage limits.
 */
namespace Torrevan.Agent.Data.Management
{
    public sealed class ManagementQueryOptions
    {
        public int MaxRows{get;set;}
        public int PeriodDays{get;set;}
        public decimal MinimumAmount{get;set;}
        public decimal ChangePercent{get;set;}
        public decimal ConcentrationPercent{get;set;}
        public decimal MarginDropPercent{get;set;}
    }
}
