using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (204) فاكتور فروش معمولی: opened from the sales menu.
    /// </summary>
    public class FormSaleFactorMain : frmBase
    {
        public FormSaleFactorMain(Aplus aplus, FactureType factureType, string menuCode, bool option)
        {
            Name = "FormSaleFactorMain";
            Text = factureType == FactureType.پیش_فاکتوردر_فروشگاه ? "(203) فاكتور فروش فروشگاهی" : "(204) فاكتور فروش معمولی";
        }
    }
}
