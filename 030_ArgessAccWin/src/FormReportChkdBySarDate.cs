namespace ArgessAccWin
{
    /// <summary>
    /// (411) گزارش چکها به تفکیک سررسید: opened from the treasury menu.
    /// </summary>
    public class FormReportChkdBySarDate : frmBase
    {
        public FormReportChkdBySarDate()
        {
            Name = "FormReportChkdBySarDate";
            Text = "(411) گزارش چکها به تفکیک سررسید";
        }
    }
}
