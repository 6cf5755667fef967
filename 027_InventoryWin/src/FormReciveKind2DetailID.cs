using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (109) تعیین حساب معین انواع رسید: opened from the inventory menu.
    /// </summary>
    public class FormReciveKind2DetailID : FormBase
    {
        public FormReciveKind2DetailID(Aplus aplus)
        {
            Name = "FormReciveKind2DetailID";
            Text = "(109) تعیین حساب معین انواع رسید";
        }
    }
}
