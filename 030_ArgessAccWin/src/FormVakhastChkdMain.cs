using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (405) واخواست چک در جریان: opened from the treasury menu.
    /// </summary>
    public class FormVakhastChkdMain : frmBase
    {
        public FormVakhastChkdMain(SoftwareType softwareType)
        {
            Name = "FormVakhastChkdMain";
            Text = "(405) واخواست چک در جریان";
        }
    }
}
