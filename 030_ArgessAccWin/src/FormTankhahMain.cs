using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (105) تعریف تنخواه دار: opened from the treasury menu.
    /// </summary>
    public class FormTankhahMain : frmBase
    {
        public FormTankhahMain(SoftwareType softwareType)
        {
            Name = "FormTankhahMain";
            Text = "(105) تعریف تنخواه دار";
        }
    }
}
