/*
 * Holds settable numeric limits and tolerances for a payroll query, with no validation or logic of
 * its own.
 */
namespace Torrevan.Agent.Data.Payroll
{
    /// <summary>급여 조회 옵션입니다.</summary>
    public sealed class PayrollQueryOptions
    {
        /// <summary>
        /// No property has an initializer, so each starts at zero until a caller sets it.
        /// </summary>
        public int MaxRows { get; set; }
        public int LookbackMonths { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal ChangePercent { get; set; }
        public decimal MaxOvertimeHours { get; set; }
        public decimal MaxAbsenceAmount { get; set; }
        public decimal TaxTolerance { get; set; }
        public decimal InsuranceTolerance { get; set; }
        public decimal PaymentTolerance { get; set; }
        public decimal LoanTolerance { get; set; }
    }
}
