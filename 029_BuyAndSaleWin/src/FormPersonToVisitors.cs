namespace BuyAndSale
{
    /// <summary>
    /// (110) تعیین بازاریابهای شاغل: opened from the sales menu.
    /// </summary>
    public class FormPersonToVisitors : frmBase
    {
        public FormPersonToVisitors()
        {
            Name = "FormPersonToVisitors";
            Text = "(110) تعیین بازاریابهای شاغل";
        }
    }
}
