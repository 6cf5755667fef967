using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (406) گزارش ریز اقلام رسید انبار: opened from the inventory menu.
    /// </summary>
    public class FormStockReceiptReport : FormBase
    {
        public FormStockReceiptReport(FormMode formMode, Aplus aplus)
        {
            Name = "FormStockReceiptReport";
            Text = "(406) گزارش ریز اقلام رسید انبار";
        }
    }
}
