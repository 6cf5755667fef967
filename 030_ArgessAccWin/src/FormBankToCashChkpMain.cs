using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (303) انتقال وجه از بانک به صندوق: opened from the treasury menu.
    /// </summary>
    public class FormBankToCashChkpMain : frmBase
    {
        public FormBankToCashChkpMain(SoftwareType softwareType)
        {
            Name = "FormBankToCashChkpMain";
            Text = "(303) انتقال وجه از بانک به صندوق";
        }
    }
}
