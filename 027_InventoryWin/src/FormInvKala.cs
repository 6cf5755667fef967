using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (205) موجودي اول دوره كالا: opened from the inventory menu.
    /// </summary>
    public class FormInvKala : FormBase
    {
        public FormInvKala()
        {
            Name = "FormInvKala";
            Text = "(205) موجودي اول دوره كالا";
        }
    }
}
