using DORSANEX.CommonLibrary;

namespace ArgessAccWin
{
    /// <summary>
    /// (403) واگذاری چک به بانک: opened from the treasury menu.
    /// </summary>
    public class FormTransChkdList : frmBase
    {
        public FormTransChkdList(SoftwareType softwareType)
        {
            Name = "FormTransChkdList";
            Text = "(403) واگذاری چک به بانک";
        }
    }
}
