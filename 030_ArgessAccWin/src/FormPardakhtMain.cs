using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (203) برگه پرداخت وجه: opened from the treasury menu.
    /// </summary>
    public class FormPardakhtMain : frmBase
    {
        public FormPardakhtMain(SoftwareType softwareType)
        {
            Name = "FormPardakhtMain";
            Text = "(203) برگه پرداخت وجه";
        }
    }
}
