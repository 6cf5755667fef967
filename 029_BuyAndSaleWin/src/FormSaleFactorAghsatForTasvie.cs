using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (404) لیست اقساط پرداخت نشده: opened from the sales menu.
    /// </summary>
    public class FormSaleFactorAghsatForTasvie : frmBase
    {
        public FormSaleFactorAghsatForTasvie(Aplus aplus)
        {
            Name = "FormSaleFactorAghsatForTasvie";
            Text = "(404) لیست اقساط پرداخت نشده";
        }
    }
}
