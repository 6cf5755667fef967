using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (311) گزارش کالاهای راکد: opened from the inventory menu.
    /// </summary>
    public class FormKalaRaked : FormBase
    {
        public FormKalaRaked()
        {
            Name = "FormKalaRaked";
            Text = "(311) گزارش کالاهای راکد";
        }
    }
}
