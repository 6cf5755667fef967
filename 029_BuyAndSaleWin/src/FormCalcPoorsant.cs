namespace BuyAndSale
{
    /// <summary>
    /// (209) محاسبه پورسانت بازاریاب ها: opened from the sales menu.
    /// </summary>
    public class FormCalcPoorsant : frmBase
    {
        public FormCalcPoorsant()
        {
            Name = "FormCalcPoorsant";
            Text = "(209) محاسبه پورسانت بازاریاب ها";
        }
    }
}
