using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (301) وصول چکهای پرداختی: opened from the treasury menu.
    /// </summary>
    public class FormPassChkpMain : frmBase
    {
        public FormPassChkpMain(SoftwareType softwareType)
        {
            Name = "FormPassChkpMain";
            Text = "(301) وصول چکهای پرداختی";
        }
    }
}
