using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// گزارش اختلاف اعلامیه قیمت و فروش: opened from the sales menu.
    /// </summary>
    public class FormDifferUnitPrice : frmBase
    {
        public FormDifferUnitPrice(Aplus aplus)
        {
            Name = "FormDifferUnitPrice";
            Text = "گزارش اختلاف اعلامیه قیمت و فروش";
        }
    }
}
