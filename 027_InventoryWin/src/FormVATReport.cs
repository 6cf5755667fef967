using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (409) گزارش VAT: opened from the inventory menu.
    /// </summary>
    public class FormVATReport : FormBase
    {
        public FormVATReport(Aplus aplus)
        {
            Name = "FormVATReport";
            Text = "(409) گزارش VAT";
        }
    }
}
