namespace BuyAndSale
{
    /// <summary>
    /// Opened from the sales menu.
    /// </summary>
    public class FormCustomerBedehkar : frmBase
    {
        public FormCustomerBedehkar()
        {
            Name = "FormCustomerBedehkar";
        }
    }
}
