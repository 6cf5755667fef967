using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (408) گزارش سایر هزینه ها: opened from the inventory menu.
    /// </summary>
    public class FormOtherCostReport : FormBase
    {
        public FormOtherCostReport(Aplus aplus)
        {
            Name = "FormOtherCostReport";
            Text = "(408) گزارش سایر هزینه ها";
        }
    }
}
