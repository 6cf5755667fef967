using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (302) ابطال چکهای پرداختی: opened from the treasury menu.
    /// </summary>
    public class FormEbtalChkpMain : frmBase
    {
        public FormEbtalChkpMain(SoftwareType softwareType)
        {
            Name = "FormEbtalChkpMain";
            Text = "(302) ابطال چکهای پرداختی";
        }
    }
}
