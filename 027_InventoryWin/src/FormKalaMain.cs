using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (105) تعريف كالا: opened from the inventory menu.
    /// </summary>
    public class FormKalaMain : FormBase
    {
        public FormKalaMain(Aplus aplus)
        {
            Name = "FormKalaMain";
            Text = "(105) تعريف كالا";
        }
    }
}
