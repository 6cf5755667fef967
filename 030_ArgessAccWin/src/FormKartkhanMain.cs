using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (106) تعریف کارتخوان: opened from the treasury menu.
    /// </summary>
    public class FormKartkhanMain : frmBase
    {
        public FormKartkhanMain(SoftwareType softwareType, bool option)
        {
            Name = "FormKartkhanMain";
            Text = "(106) تعریف کارتخوان";
        }
    }
}
