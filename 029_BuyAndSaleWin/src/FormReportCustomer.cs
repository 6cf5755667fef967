namespace BuyAndSale
{
    /// <summary>
    /// (401) گزارش وضعیت مشتری: opened from the sales menu.
    /// </summary>
    public class FormReportCustomer : frmBase
    {
        public FormReportCustomer()
        {
            Name = "FormReportCustomer";
            Text = "(401) گزارش وضعیت مشتری";
        }
    }
}
