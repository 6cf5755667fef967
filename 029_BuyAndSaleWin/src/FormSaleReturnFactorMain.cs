using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (207) فاكتور برگشت از فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleReturnFactorMain : frmBase
    {
        public FormSaleReturnFactorMain(Aplus aplus)
        {
            Name = "FormSaleReturnFactorMain";
            Text = "(207) فاكتور برگشت از فروش";
        }
    }
}
