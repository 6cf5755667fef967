namespace BuyAndSale
{
    /// <summary>
    /// (108) الگوی پورسانت: opened from the sales menu.
    /// </summary>
    public class FormPoorsantTemplateMain : frmBase
    {
        public FormPoorsantTemplateMain()
        {
            Name = "FormPoorsantTemplateMain";
            Text = "(108) الگوی پورسانت";
        }
    }
}
