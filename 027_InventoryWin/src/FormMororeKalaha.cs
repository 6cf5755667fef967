using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (401) مرور كالاها: opened from the inventory menu.
    /// </summary>
    public class FormMororeKalaha : FormBase
    {
        public FormMororeKalaha(FormMode formMode, Aplus aplus)
        {
            Name = "FormMororeKalaha";
            Text = "(401) مرور كالاها";
        }
    }
}
