namespace BuyAndSale
{
    /// <summary>
    /// (112) دلایل برگشت از فروش: opened from the sales menu.
    /// </summary>
    public class FormSaleRetReasonMain : frmBase
    {
        public FormSaleRetReasonMain()
        {
            Name = "FormSaleRetReasonMain";
            Text = "(112) دلایل برگشت از فروش";
        }
    }
}
