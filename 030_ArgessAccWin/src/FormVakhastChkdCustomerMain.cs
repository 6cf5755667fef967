using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (407) واخواست چک خرج شده: opened from the treasury menu.
    /// </summary>
    public class FormVakhastChkdCustomerMain : frmBase
    {
        public FormVakhastChkdCustomerMain(SoftwareType softwareType)
        {
            Name = "FormVakhastChkdCustomerMain";
            Text = "(407) واخواست چک خرج شده";
        }
    }
}
