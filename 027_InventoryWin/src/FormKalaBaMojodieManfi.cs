using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (310) گزارش کالاهای باموجودی منفی: opened from the inventory menu.
    /// </summary>
    public class FormKalaBaMojodieManfi : FormBase
    {
        public FormKalaBaMojodieManfi(Aplus aplus)
        {
            Name = "FormKalaBaMojodieManfi";
            Text = "(310) گزارش کالاهای باموجودی منفی";
        }
    }
}
