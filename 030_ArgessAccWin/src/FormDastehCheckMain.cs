using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (103) تعریف دسته چک: opened from the treasury menu.
    /// </summary>
    public class FormDastehCheckMain : frmBase
    {
        public FormDastehCheckMain(SoftwareType softwareType)
        {
            Name = "FormDastehCheckMain";
            Text = "(103) تعریف دسته چک";
        }
    }
}
