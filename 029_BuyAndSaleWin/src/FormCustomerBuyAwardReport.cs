namespace BuyAndSale
{
    /// <summary>
    /// (411) گزارش جوایز خرید مشتریان: opened from the sales menu.
    /// </summary>
    public class FormCustomerBuyAwardReport : frmBase
    {
        public FormCustomerBuyAwardReport()
        {
            Name = "FormCustomerBuyAwardReport";
            Text = "(411) گزارش جوایز خرید مشتریان";
        }
    }
}
