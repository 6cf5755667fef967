namespace BuyAndSale
{
    /// <summary>
    /// (109) تعریف وسایل نقلیه: opened from the sales menu.
    /// </summary>
    public class FormCarsMain : frmBase
    {
        public FormCarsMain()
        {
            Name = "FormCarsMain";
            Text = "(109) تعریف وسایل نقلیه";
        }
    }
}
