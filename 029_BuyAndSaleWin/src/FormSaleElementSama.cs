using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (101) عوامل فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleElementSama : frmBase
    {
        public FormSaleElementSama(Aplus aplus)
        {
            Name = "FormSaleElementSama";
            Text = "(101) عوامل فروش";
        }
    }
}
