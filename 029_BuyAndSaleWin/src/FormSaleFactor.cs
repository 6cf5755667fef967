using DORSANEX.CommonLibrary;
using BuyAndSale.Entity;

namespace BuyAndSale
{
    /// <summary>
    /// (204) فاکتور فروشگاهی (گیفت و لویال): opened from the sales menu.
    /// </summary>
    public class FormSaleFactor : frmBase
    {
        public FormSaleFactor(FormMode formMode, SaleFactorMasterModel model)
        {
            Name = "FormSaleFactor";
            Text = "(204) فاکتور فروشگاهی (گیفت و لویال)";
        }
    }
}
