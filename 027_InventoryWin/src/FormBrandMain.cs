using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (104) تعريف انواع برند: opened from the inventory menu.
    /// </summary>
    public class FormBrandMain : FormBase
    {
        public FormBrandMain(bool option)
        {
            Name = "FormBrandMain";
            Text = "(104) تعريف انواع برند";
        }
    }
}
