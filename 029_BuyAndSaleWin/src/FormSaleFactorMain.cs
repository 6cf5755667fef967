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
            Text = "(204) فاكتور فروش معمولی";
        }
    }
}
