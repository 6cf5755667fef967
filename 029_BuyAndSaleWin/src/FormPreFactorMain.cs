using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (202) پیش فاکتور فروش: opened from the sales menu.
    /// </summary>
    public class FormPreFactorMain : frmBase
    {
        public FormPreFactorMain(Aplus aplus, FactureType factureType)
        {
            Name = "FormPreFactorMain";
            Text = "(202) پیش فاکتور فروش";
        }
    }
}
