using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (304) گزارش چکهای پرداختی: opened from the treasury menu.
    /// </summary>
    public class FormChkpReport : frmBase
    {
        public FormChkpReport(SoftwareType softwareType, bool option)
        {
            Name = "FormChkpReport";
            Text = "(304) گزارش چکهای پرداختی";
        }
    }
}
