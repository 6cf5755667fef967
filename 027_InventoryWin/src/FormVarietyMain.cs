using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (103) تعريف کد تنوع: opened from the inventory menu.
    /// </summary>
    public class FormVarietyMain : FormBase
    {
        public FormVarietyMain(bool option)
        {
            Name = "FormVarietyMain";
            Text = "(103) تعريف کد تنوع";
        }
    }
}
