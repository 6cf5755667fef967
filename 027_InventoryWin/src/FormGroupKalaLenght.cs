using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (101) تنظیمات گروه کالا: opened from the inventory menu.
    /// </summary>
    public class FormGroupKalaLenght : FormBase
    {
        public FormGroupKalaLenght()
        {
            Name = "FormGroupKalaLenght";
            Text = "(101) تنظیمات گروه کالا";
        }
    }
}
