using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// لیست خلاصه فاکتورهای فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleFactorList : frmBase
    {
        public FormSaleFactorList(Aplus aplus)
        {
            Name = "FormSaleFactorList";
            Text = "لیست خلاصه فاکتورهای فروش";
        }
    }
}
