using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (404) كاردكس كالا: opened from the inventory menu.
    /// </summary>
    public class FormKartexKala : FormBase
    {
        public FormKartexKala(FormMode formMode)
        {
            Name = "FormKartexKala";
            Text = "(404) كاردكس كالا";
        }
    }
}
