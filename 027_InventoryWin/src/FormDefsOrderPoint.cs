using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (108) تعیین نقطه سفارش: opened from the inventory menu.
    /// </summary>
    public class FormDefsOrderPoint : FormBase
    {
        public FormDefsOrderPoint(Aplus aplus)
        {
            Name = "FormDefsOrderPoint";
            Text = "(108) تعیین نقطه سفارش";
        }
    }
}
