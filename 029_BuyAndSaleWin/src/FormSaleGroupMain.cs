namespace BuyAndSale
{
    /// <summary>
    /// (210) ارسال کالا به مشتری: opened from the sales menu.
    /// </summary>
    public class FormSaleGroupMain : frmBase
    {
        public FormSaleGroupMain()
        {
            Name = "FormSaleGroupMain";
            Text = "(210) ارسال کالا به مشتری";
        }
    }
}
