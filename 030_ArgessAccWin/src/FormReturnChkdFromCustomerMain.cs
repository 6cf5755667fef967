using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (406) عودت چک خرج شده: opened from the treasury menu.
    /// </summary>
    public class FormReturnChkdFromCustomerMain : frmBase
    {
        public FormReturnChkdFromCustomerMain(SoftwareType softwareType)
        {
            Name = "FormReturnChkdFromCustomerMain";
            Text = "(406) عودت چک خرج شده";
        }
    }
}
