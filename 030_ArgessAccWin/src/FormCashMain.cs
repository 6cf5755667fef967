using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (101) تعریف صندوق: opened from the treasury menu.
    /// </summary>
    public class FormCashMain : frmBase
    {
        public FormCashMain(SoftwareType softwareType)
        {
            Name = "FormCashMain";
            Text = "(101) تعریف صندوق";
        }
    }
}
