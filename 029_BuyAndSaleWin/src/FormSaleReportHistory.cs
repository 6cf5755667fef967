namespace BuyAndSale
{
    /// <summary>
    /// Opened from the sales menu.
    /// </summary>
    public class FormSaleReportHistory : frmBase
    {
        public FormSaleReportHistory()
        {
            Name = "FormSaleReportHistory";
        }
    }
}
