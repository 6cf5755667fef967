namespace BuyAndSale
{
    /// <summary>
    /// (107) تعریف مسیر ها: opened from the sales menu.
    /// </summary>
    public class FormRouteMain : frmBase
    {
        public FormRouteMain()
        {
            Name = "FormRouteMain";
            Text = "(107) تعریف مسیر ها";
        }
    }
}
