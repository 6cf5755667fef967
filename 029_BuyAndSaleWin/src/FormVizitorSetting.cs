namespace BuyAndSale
{
    /// <summary>
    /// (106) تنظيمات بازاریاب: opened from the sales menu.
    /// </summary>
    public class FormVizitorSetting : frmBase
    {
        public FormVizitorSetting()
        {
            Name = "FormVizitorSetting";
            Text = "(106) تنظيمات بازاریاب";
        }
    }
}
