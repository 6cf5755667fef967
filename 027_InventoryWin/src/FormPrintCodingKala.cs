using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (111) چاپ کدینگ کالا: opened from the inventory menu.
    /// </summary>
    public class FormPrintCodingKala : FormBase
    {
        public FormPrintCodingKala(Aplus aplus)
        {
            Name = "FormPrintCodingKala";
            Text = "(111) چاپ کدینگ کالا";
        }
    }
}
