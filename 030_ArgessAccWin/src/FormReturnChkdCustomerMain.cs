using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (408) برگشت چک به مشتری: opened from the treasury menu.
    /// </summary>
    public class FormReturnChkdCustomerMain : frmBase
    {
        public FormReturnChkdCustomerMain(SoftwareType softwareType)
        {
            Name = "FormReturnChkdCustomerMain";
            Text = "(408) برگشت چک به مشتری";
        }
    }
}
