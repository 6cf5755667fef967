using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// گزارش پورسانت بازاریابها: opened from the sales menu.
    /// </summary>
    public class FormPorsantReport : frmBase
    {
        public FormPorsantReport(Aplus aplus)
        {
            Name = "FormPorsantReport";
            Text = "گزارش پورسانت بازاریابها";
        }
    }
}
