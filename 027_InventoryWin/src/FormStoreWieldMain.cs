using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (206)  برگه شمارش: opened from the inventory menu.
    /// </summary>
    public class FormStoreWieldMain : FormBase
    {
        public FormStoreWieldMain()
        {
            Name = "FormStoreWieldMain";
            Text = "(206)  برگه شمارش";
        }
    }
}
