using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (107) تعريف انبارها: opened from the inventory menu.
    /// </summary>
    public class FormInvMain : FormBase
    {
        public FormInvMain(Aplus aplus)
        {
            Name = "FormInvMain";
            Text = "(107) تعريف انبارها";
        }
    }
}
