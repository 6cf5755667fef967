using DORSANEX.CommonLibrary;

namespace InventoryWin
{
    /// <summary>
    /// (207) ورود شمارش انبارگرداني: opened from the inventory menu.
    /// </summary>
    public class FormRegisterComputationInformation : FormBase
    {
        public FormRegisterComputationInformation(Aplus aplus)
        {
            Name = "FormRegisterComputationInformation";
            Text = "(207) ورود شمارش انبارگرداني";
        }
    }
}
