using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (403) گزارش موجودي كالا: opened from the inventory menu.
    /// </summary>
    public class FormListMojodiNew : FormBase
    {
        public FormListMojodiNew(FormMode formMode, Aplus aplus)
        {
            Name = "FormListMojodiNew";
            Text = "(403) گزارش موجودي كالا";
        }
    }
}
