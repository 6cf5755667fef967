using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// گزارش فروش كالا: opened from the sales menu.
    /// </summary>
    public class FormSaleReport : frmBase
    {
        public FormSaleReport(Aplus aplus)
        {
            Name = "FormSaleReport";
            Text = "گزارش فروش كالا";
        }
    }
}
