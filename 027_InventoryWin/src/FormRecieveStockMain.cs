using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (201) رسيد انبار: opened from the inventory menu.
    /// </summary>
    public class FormRecieveStockMain : FormBase
    {
        public FormRecieveStockMain(bool option, Aplus aplus, FactureType factureType, bool option2)
        {
            Name = "FormRecieveStockMain";
            Text = option ? "(301) قيمت گذاري رسيد انبار" : "(201) رسيد انبار";
        }
    }
}
