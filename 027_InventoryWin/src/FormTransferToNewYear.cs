using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (208) انتقال موجودی به سال بعد: opened from the inventory menu.
    /// </summary>
    public class FormTransferToNewYear : FormBase
    {
        public FormTransferToNewYear()
        {
            Name = "FormTransferToNewYear";
            Text = "(208) انتقال موجودی به سال بعد";
        }
    }
}
