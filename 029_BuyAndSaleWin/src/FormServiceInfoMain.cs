namespace BuyAndSale
{
    /// <summary>
    /// (103) تعریف خدمات: opened from the sales menu.
    /// </summary>
    public class FormServiceInfoMain : frmBase
    {
        public FormServiceInfoMain()
        {
            Name = "FormServiceInfoMain";
            Text = "(103) تعریف خدمات";
        }
    }
}
