using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (304) تعیین قیمت استاندارد کالا: opened from the inventory menu.
    /// </summary>
    public class FormKalaStandardPriceMain : FormBase
    {
        public FormKalaStandardPriceMain()
        {
            Name = "FormKalaStandardPriceMain";
            Text = "(304) تعیین قیمت استاندارد کالا";
        }
    }
}
