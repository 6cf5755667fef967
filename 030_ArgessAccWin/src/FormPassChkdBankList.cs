using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (404) وصول چک در جریان: opened from the treasury menu.
    /// </summary>
    public class FormPassChkdBankList : frmBase
    {
        public FormPassChkdBankList(SoftwareType softwareType)
        {
            Name = "FormPassChkdBankList";
            Text = "(404) وصول چک در جریان";
        }
    }
}
