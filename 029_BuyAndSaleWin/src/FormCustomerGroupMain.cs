namespace BuyAndSale
{
    /// <summary>
    /// (102) گروه بندی مشتري: opened from the sales menu.
    /// </summary>
    public class FormCustomerGroupMain : frmBase
    {
        public FormCustomerGroupMain()
        {
            Name = "FormCustomerGroupMain";
            Text = "(102) گروه بندی مشتري";
        }
    }
}
