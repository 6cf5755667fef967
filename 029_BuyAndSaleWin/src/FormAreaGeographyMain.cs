namespace BuyAndSale
{
    /// <summary>
    /// (106) تعریف مناطق: opened from the sales menu.
    /// </summary>
    public class FormAreaGeographyMain : frmBase
    {
        public FormAreaGeographyMain()
        {
            Name = "FormAreaGeographyMain";
            Text = "(106) تعریف مناطق";
        }
    }
}
