using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (306) گزارش انتقال بین انبارها: opened from the inventory menu.
    /// </summary>
    public class FormTransferKalaReport : FormBase
    {
        public FormTransferKalaReport(FormMode formMode)
        {
            Name = "FormTransferKalaReport";
            Text = "(306) گزارش انتقال بین انبارها";
        }
    }
}
