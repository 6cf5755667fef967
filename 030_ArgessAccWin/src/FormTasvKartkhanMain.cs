using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (205) تسویه کارتخوان: opened from the treasury menu.
    /// </summary>
    public class FormTasvKartkhanMain : frmBase
    {
        public FormTasvKartkhanMain(SoftwareType softwareType)
        {
            Name = "FormTasvKartkhanMain";
            Text = "(205) تسویه کارتخوان";
        }
    }
}
