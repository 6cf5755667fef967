using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (207) گزارش دریافتها: opened from the treasury menu.
    /// </summary>
    public class FormDaryaftReport : frmBase
    {
        public FormDaryaftReport(SoftwareType softwareType)
        {
            Name = "FormDaryaftReport";
            Text = "(207) گزارش دریافتها";
        }
    }
}
