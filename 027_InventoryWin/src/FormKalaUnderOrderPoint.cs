using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (405) گزارش نقطه سفارش كالا: opened from the inventory menu.
    /// </summary>
    public class FormKalaUnderOrderPoint : FormBase
    {
        public FormKalaUnderOrderPoint(int year)
        {
            Name = "FormKalaUnderOrderPoint";
            Text = "(405) گزارش نقطه سفارش كالا";
        }
    }
}
