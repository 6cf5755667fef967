namespace ArgessAccWin
{
    /// <summary>
    /// (208) گزارش ماهانه چکهای دریافتی و پرداختی: opened from the treasury menu.
    /// </summary>
    public class FormChequeReportInMonth : frmBase
    {
        public FormChequeReportInMonth()
        {
            Name = "FormChequeReportInMonth";
            Text = "(208) گزارش ماهانه چکهای دریافتی و پرداختی";
        }
    }
}
