using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// عوامل فروش: opened from the sales menu.
    /// </summary>
    public class frmSaleElementMain : frmBase
    {
        public frmSaleElementMain(Aplus aplus)
        {
            Name = "frmSaleElementMain";
            Text = "عوامل فروش";
        }
    }
}
