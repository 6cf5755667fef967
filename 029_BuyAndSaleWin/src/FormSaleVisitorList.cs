using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (409) گزارش فروش بازاریاب ها: opened from the sales menu.
    /// </summary>
    public class FormSaleVisitorList : frmBase
    {
        public FormSaleVisitorList(Aplus aplus)
        {
            Name = "FormSaleVisitorList";
            Text = "(409) گزارش فروش بازاریاب ها";
        }
    }
}
