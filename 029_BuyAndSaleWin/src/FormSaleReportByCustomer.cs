using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// فروش به تفكيك مشتري: opened from the sales menu.
    /// </summary>
    public class FormSaleReportByCustomer : frmBase
    {
        public FormSaleReportByCustomer(Aplus aplus)
        {
            Name = "FormSaleReportByCustomer";
            Text = "فروش به تفكيك مشتري";
        }
    }
}
