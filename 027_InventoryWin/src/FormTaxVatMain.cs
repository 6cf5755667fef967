using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (307) تعیین نرخ عوارض و مالیات: opened from the inventory menu.
    /// </summary>
    public class FormTaxVatMain : FormBase
    {
        public FormTaxVatMain()
        {
            Name = "FormTaxVatMain";
            Text = "(307) تعیین نرخ عوارض و مالیات";
        }
    }
}
