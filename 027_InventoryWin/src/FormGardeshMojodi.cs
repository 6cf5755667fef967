using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (402) صورت گردش موجودي: opened from the inventory menu.
    /// </summary>
    public class FormGardeshMojodi : FormBase
    {
        public FormGardeshMojodi()
        {
            Name = "FormGardeshMojodi";
            Text = "(402) صورت گردش موجودي";
        }
    }
}
