using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (412) گزارش حواله انبار بر اساس کالا: opened from the inventory menu.
    /// </summary>
    public class FormStockOrderByKalaReport : FormBase
    {
        public FormStockOrderByKalaReport(FormMode formMode, Aplus aplus)
        {
            Name = "FormStockOrderByKalaReport";
            Text = "(412) گزارش حواله انبار بر اساس کالا";
        }
    }
}
