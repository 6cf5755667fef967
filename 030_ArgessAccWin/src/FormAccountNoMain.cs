using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (102) حسابهای جاری: opened from the treasury menu.
    /// </summary>
    public class FormAccountNoMain : frmBase
    {
        public FormAccountNoMain(SoftwareType softwareType, bool option)
        {
            Name = "FormAccountNoMain";
            Text = "(102) حسابهای جاری";
        }
    }
}
