/*
 * Plain data holder keyed by OperDate, with decimal amount and count properties for sales,
 * returned sales and four Daryaft categories; it has no behavior of its own.
 */
using System.Data.SqlClient;

namespace QuaraVo.ChartModel
{
    public class ChDimSaleDaryaft
    {
        public string OperDate { get; set; }
        public decimal SalePrice { get; set; }
        public decimal RetSalePrice { get; set; }
        public decimal SaleFactCount { get; set; }
        public decimal RetSaleFactCount { get; set; }
        public decimal DaryaftCashPrice { get; set; }
        public decimal DaryaftBankPrice { get; set; }
        public decimal DaryaftCheckPrice { get; set; }
        public decimal DaryaftOtherPrice { get; set; }   
    }
}
