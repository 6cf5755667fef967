namespace BuyAndSale
{
    /// <summary>
    /// (108) نحوه دریافت وجه: opened from the sales menu.
    /// </summary>
    public class FormPaymentModeMain : frmBase
    {
        public FormPaymentModeMain()
        {
            Name = "FormPaymentModeMain";
            Text = "(108) نحوه دریافت وجه";
        }
    }
}
