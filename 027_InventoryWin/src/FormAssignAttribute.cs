using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// تعریف خصوصیات کالا: opened from the inventory menu.
    /// </summary>
    public class FormAssignAttribute : FormBase
    {
        public FormAssignAttribute(object owner)
        {
            Name = "FormAssignAttribute";
            Text = "تعریف خصوصیات کالا";
        }
    }
}
