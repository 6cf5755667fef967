using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// فروش به تفكيك كالا: opened from the sales menu.
    /// </summary>
    public class FormSaleReportByKala : frmBase
    {
        public FormSaleReportByKala(Aplus aplus)
        {
            Name = "FormSaleReportByKala";
            Text = "فروش به تفكيك كالا";
        }
    }
}
