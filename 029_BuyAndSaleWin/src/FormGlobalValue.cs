using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (107) تنظيمات سند فروش: opened from the sales menu.
    /// </summary>
    public class FormGlobalValue : frmBase
    {
        public FormGlobalValue(Aplus aplus)
        {
            Name = "FormGlobalValue";
            Text = "(107) تنظيمات سند فروش";
        }
    }
}
