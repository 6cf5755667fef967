namespace BuyAndSale
{
    /// <summary>
    /// (406) فاکتور برگشت از فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleReturnReport : frmBase
    {
        public FormSaleReturnReport()
        {
            Name = "FormSaleReturnReport";
            Text = "(406) فاکتور برگشت از فروش";
        }
    }
}
