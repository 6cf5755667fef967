using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (209) مونتاژ و برش: opened from the inventory menu.
    /// </summary>
    public class FormKalaAssemblyMain : FormBase
    {
        public FormKalaAssemblyMain()
        {
            Name = "FormKalaAssemblyMain";
            Text = "(209) مونتاژ و برش";
        }
    }
}
