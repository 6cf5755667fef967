namespace BuyAndSale
{
    /// <summary>
    /// (407) گزارش عوامل فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleElementReport : frmBase
    {
        public FormSaleElementReport()
        {
            Name = "FormSaleElementReport";
            Text = "(407) گزارش عوامل فروش";
        }
    }
}
