using DORSANEX.CommonLibrary;

namespace BuyAndSale
{
    /// <summary>
    /// (402) گزارش صورتحساب مشتری: opened from the sales menu.
    /// </summary>
    public class FormReportSoratHesab : frmBase
    {
        public FormReportSoratHesab(Aplus aplus)
        {
            Name = "FormReportSoratHesab";
            Text = "(402) گزارش صورتحساب مشتری";
        }
    }
}
