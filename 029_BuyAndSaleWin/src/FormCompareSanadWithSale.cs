namespace BuyAndSale
{
    /// <summary>
    /// (414) گزارش اثبات فروش: opened from the sales menu.
    /// </summary>
    public class FormCompareSanadWithSale : frmBase
    {
        public FormCompareSanadWithSale()
        {
            Name = "FormCompareSanadWithSale";
            Text = "(414) گزارش اثبات فروش";
        }
    }
}
