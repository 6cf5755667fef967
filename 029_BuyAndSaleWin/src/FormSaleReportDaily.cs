namespace BuyAndSale
{
    /// <summary>
    /// گزارش روزانه خالص فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleReportDaily : frmBase
    {
        public FormSaleReportDaily()
        {
            Name = "FormSaleReportDaily";
            Text = "گزارش روزانه خالص فروش";
        }
    }
}
