namespace BuyAndSale
{
    /// <summary>
    /// گزارش مشتریان: opened from the sales menu.
    /// </summary>
    public class FormCustomerReport : frmBase
    {
        public FormCustomerReport()
        {
            Name = "FormCustomerReport";
            Text = "گزارش مشتریان";
        }
    }
}
