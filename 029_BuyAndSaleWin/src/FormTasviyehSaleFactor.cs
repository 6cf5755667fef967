using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (206) تسویه فاکتور فروش: opened from the sales menu.
    /// </summary>
    public class FormTasviyehSaleFactor : frmBase
    {
        public FormTasviyehSaleFactor(Aplus aplus)
        {
            Name = "FormTasviyehSaleFactor";
            Text = "(206) تسویه فاکتور فروش";
        }
    }
}
