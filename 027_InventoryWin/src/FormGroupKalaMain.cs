using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (102) تعريف گروه کالا: opened from the inventory menu.
    /// </summary>
    public class FormGroupKalaMain : FormBase
    {
        public FormGroupKalaMain(Aplus aplus)
        {
            Name = "FormGroupKalaMain";
            Text = "(102) تعريف گروه کالا";
        }
    }
}
