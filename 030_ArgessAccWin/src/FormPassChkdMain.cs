using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (402) نقد کردن چک دریافتی: opened from the treasury menu.
    /// </summary>
    public class FormPassChkdMain : frmBase
    {
        public FormPassChkdMain(SoftwareType softwareType)
        {
            Name = "FormPassChkdMain";
            Text = "(402) نقد کردن چک دریافتی";
        }
    }
}
