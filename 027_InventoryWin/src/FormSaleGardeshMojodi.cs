using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (308) گزارش گردش کالای فروش رفته: opened from the inventory menu.
    /// </summary>
    public class FormSaleGardeshMojodi : FormBase
    {
        public FormSaleGardeshMojodi()
        {
            Name = "FormSaleGardeshMojodi";
            Text = "(308) گزارش گردش کالای فروش رفته";
        }
    }
}
