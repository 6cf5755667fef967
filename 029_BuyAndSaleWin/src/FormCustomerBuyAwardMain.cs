namespace BuyAndSale
{
    /// <summary>
    /// (111) تعیین جوایز خرید مشتریان: opened from the sales menu.
    /// </summary>
    public class FormCustomerBuyAwardMain : frmBase
    {
        public FormCustomerBuyAwardMain()
        {
            Name = "FormCustomerBuyAwardMain";
            Text = "(111) تعیین جوایز خرید مشتریان";
        }
    }
}
