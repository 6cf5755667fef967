using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (202) حواله انبار: opened from the inventory menu.
    /// </summary>
    public class FormOrderStockMain : FormBase
    {
        public FormOrderStockMain(bool option, Aplus aplus, int kind)
        {
            Name = "FormOrderStockMain";
            Text = "(202) حواله انبار";
        }
    }
}
