using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (407) گزارش رسید انبار بر اساس کالا: opened from the inventory menu.
    /// </summary>
    public class FormStockReceiptOrderByKalaReport : FormBase
    {
        public FormStockReceiptOrderByKalaReport(FormMode formMode, Aplus aplus)
        {
            Name = "FormStockReceiptOrderByKalaReport";
            Text = "(407) گزارش رسید انبار بر اساس کالا";
        }
    }
}
