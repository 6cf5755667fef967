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
            Text = kind == 2 ? "(302) عامل گذاري حواله انبار" : kind == 4 ? "(303) برگشت از خرید" : "(202) حواله انبار";
        }
    }
}
