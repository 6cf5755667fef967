namespace BuyAndSale
{
    /// <summary>
    /// (404) گزارش ارزیابی خرید مشتری: opened from the sales menu.
    /// </summary>
    public class FormSaleCountReport : frmBase
    {
        public FormSaleCountReport()
        {
            Name = "FormSaleCountReport";
            Text = "(404) گزارش ارزیابی خرید مشتری";
        }
    }
}
