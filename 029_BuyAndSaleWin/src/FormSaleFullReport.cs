using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// گزارش جامع فروش: opened from the inventory and sales menus.
    /// </summary>
    public class FormSaleFullReport : frmBase
    {
        public FormSaleFullReport(Aplus aplus, bool option)
        {
            Name = "FormSaleFullReport";
            Text = option ? "(309) گزارش جامع انبار" : "گزارش جامع فروش";
        }
    }
}
