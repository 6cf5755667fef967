using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (205) صدور اعلامیه قیمت: opened from the sales menu.
    /// </summary>
    public class FormStatementPriceMain : frmBase
    {
        public FormStatementPriceMain(Aplus aplus, bool option)
        {
            Name = "FormStatementPriceMain";
            Text = "(205) صدور اعلامیه قیمت";
        }
    }
}
