namespace DORSANEX.MunitionWin
{
    /// <summary>
    /// (410) گزارش قراردادهای خرید: opened from the inventory menu.
    /// </summary>
    public class FormReportBuyContract : frmBase
    {
        public FormReportBuyContract()
        {
            Name = "FormReportBuyContract";
            Text = "(410) گزارش قراردادهای خرید";
        }
    }
}
