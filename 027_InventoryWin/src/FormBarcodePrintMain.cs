using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (114) چاپ بارکد: opened from the inventory menu.
    /// </summary>
    public class FormBarcodePrintMain : FormBase
    {
        public FormBarcodePrintMain()
        {
            Name = "FormBarcodePrintMain";
            Text = "(114) چاپ بارکد";
        }
    }
}
