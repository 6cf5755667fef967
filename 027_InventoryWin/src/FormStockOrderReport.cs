using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (411) گزارش ریز اقلام حواله انبار: opened from the inventory menu.
    /// </summary>
    public class FormStockOrderReport : FormBase
    {
        public FormStockOrderReport(FormMode formMode, Aplus aplus)
        {
            Name = "FormStockOrderReport";
            Text = "(411) گزارش ریز اقلام حواله انبار";
        }
    }
}
