using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (201) برگه دریافت وجه معمولی: opened from the treasury menu.
    /// </summary>
    public class FormDaryaftMain : frmBase
    {
        public FormDaryaftMain(SoftwareType softwareType)
        {
            Name = "FormDaryaftMain";
            Text = softwareType == SoftwareType.Bargh ? "(202) برگه دریافت وجه سریع" : "(201) برگه دریافت وجه معمولی";
        }
    }
}
