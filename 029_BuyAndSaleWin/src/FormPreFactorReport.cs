namespace BuyAndSale
{
    /// <summary>
    /// گزارش پیش فاکتورها: opened from the sales menu.
    /// </summary>
    public class FormPreFactorReport : frmBase
    {
        public FormPreFactorReport()
        {
            Name = "FormPreFactorReport";
            Text = "گزارش پیش فاکتورها";
        }
    }
}
