using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (106) تعريف گروه انبار: opened from the inventory menu.
    /// </summary>
    public class FormInvGroupMain : FormBase
    {
        public FormInvGroupMain()
        {
            Name = "FormInvGroupMain";
            Text = "(106) تعريف گروه انبار";
        }
    }
}
