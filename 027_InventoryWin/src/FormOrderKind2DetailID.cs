using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (110) تعیین حساب معین انواع حواله: opened from the inventory menu.
    /// </summary>
    public class FormOrderKind2DetailID : FormBase
    {
        public FormOrderKind2DetailID(Aplus aplus)
        {
            Name = "FormOrderKind2DetailID";
            Text = "(110) تعیین حساب معین انواع حواله";
        }
    }
}
