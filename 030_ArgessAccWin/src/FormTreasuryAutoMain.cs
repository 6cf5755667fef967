using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (304) انتقال وجوه: opened from the treasury menu.
    /// </summary>
    public class FormTreasuryAutoMain : frmBase
    {
        public FormTreasuryAutoMain(SoftwareType softwareType)
        {
            Name = "FormTreasuryAutoMain";
            Text = "(304) انتقال وجوه";
        }
    }
}
