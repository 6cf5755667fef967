namespace BuyAndSale
{
    /// <summary>
    /// فروش ماهیانه/فصلی بازاریاب: opened from the sales menu.
    /// </summary>
    public class FormSaleReportBySeason : frmBase
    {
        public FormSaleReportBySeason()
        {
            Name = "FormSaleReportBySeason";
            Text = "فروش ماهیانه/فصلی بازاریاب";
        }
    }
}
