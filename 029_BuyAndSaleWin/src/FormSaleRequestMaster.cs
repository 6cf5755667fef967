using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (201) درخواست فروش/سفارش کالا: opened from the sales menu.
    /// </summary>
    public class FormSaleRequestMaster : frmBase
    {
        public FormSaleRequestMaster(Aplus aplus)
        {
            Name = "FormSaleRequestMaster";
            Text = "(201) درخواست فروش/سفارش کالا";
        }
    }
}
