using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (208) تعیین نحوه تسویه فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleFactorAghsatMain : frmBase
    {
        public FormSaleFactorAghsatMain(Aplus aplus)
        {
            Name = "FormSaleFactorAghsatMain";
            Text = "(208) تعیین نحوه تسویه فروش";
        }
    }
}
