namespace BuyAndSale
{
    /// <summary>
    /// (113) تعیین فرمول مقدار کالا: opened from the inventory menu.
    /// </summary>
    public class FormTakmilQuantityMain : frmBase
    {
        public FormTakmilQuantityMain()
        {
            Name = "FormTakmilQuantityMain";
            Text = "(113) تعیین فرمول مقدار کالا";
        }
    }
}
