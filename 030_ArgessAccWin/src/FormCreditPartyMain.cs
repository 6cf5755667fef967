using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (107) طرف حساب‌های اعتباری: opened from the treasury menu.
    /// </summary>
    public class FormCreditPartyMain : frmBase
    {
        public FormCreditPartyMain(SoftwareType softwareType)
        {
            Name = "FormCreditPartyMain";
            Text = "(107) طرف حساب\u200Cهای اعتباری";
        }
    }
}
