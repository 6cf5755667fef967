namespace BuyAndSale
{
    /// <summary>
    /// (410) گزارش وضعیت مشتریان شعب: opened from the sales menu.
    /// </summary>
    public class FormReportBranches : frmBase
    {
        public FormReportBranches()
        {
            Name = "FormReportBranches";
            Text = "(410) گزارش وضعیت مشتریان شعب";
        }
    }
}
