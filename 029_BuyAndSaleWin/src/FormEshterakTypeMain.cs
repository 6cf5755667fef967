namespace BuyAndSale
{
    /// <summary>
    /// (104) تعریف نوع اشتراک: opened from the sales menu.
    /// </summary>
    public class FormEshterakTypeMain : frmBase
    {
        public FormEshterakTypeMain()
        {
            Name = "FormEshterakTypeMain";
            Text = "(104) تعریف نوع اشتراک";
        }
    }
}
