using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (204) تعدیل موجودی انبار: opened from the inventory menu.
    /// </summary>
    public class FormStockInventoryBalancingMain : FormBase
    {
        public FormStockInventoryBalancingMain(Aplus aplus)
        {
            Name = "FormStockInventoryBalancingMain";
            Text = "(204) تعدیل موجودی انبار";
        }
    }
}
