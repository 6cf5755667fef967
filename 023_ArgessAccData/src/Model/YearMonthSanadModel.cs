using System;

namespace JalnovoAccModel
{
    /// <summary>
    /// Links a voucher posted by a periodic process to its year and month (YearMonthSanad);
    /// YearMonthSanadTypeCode names the process (1 = inventory cost voucher).
    /// </summary>
    public class YearMonthSanadModel
    {
        public int FinancialYear { get; set; }
        public byte Month { get; set; }
        public Guid GSanadID { get; set; }
        public int YearMonthSanadTypeCode { get; set; }
        public string SanadDate { get; set; }
    }
}
