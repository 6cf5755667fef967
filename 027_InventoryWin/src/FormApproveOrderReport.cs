using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (413) گزارش حواله های خارج شده: opened from the inventory menu.
    /// </summary>
    public class FormApproveOrderReport : FormBase
    {
        public FormApproveOrderReport()
        {
            Name = "FormApproveOrderReport";
            Text = "(413) گزارش حواله های خارج شده";
        }
    }
}
