using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (408) لیست پیش فاکتورها: opened from the sales menu.
    /// </summary>
    public class FormPreFactorList : frmBase
    {
        public FormPreFactorList(Aplus aplus)
        {
            Name = "FormPreFactorList";
            Text = "(408) لیست پیش فاکتورها";
        }
    }
}
