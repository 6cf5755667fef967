using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (401) عملیات سریع چک دریافتی: opened from the treasury menu.
    /// </summary>
    public class FormChkdOperation : frmBase
    {
        public FormChkdOperation(SoftwareType softwareType)
        {
            Name = "FormChkdOperation";
            Text = "(401) عملیات سریع چک دریافتی";
        }
    }
}
