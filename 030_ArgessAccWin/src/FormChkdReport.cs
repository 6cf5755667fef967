namespace ArgessAccWin
{
    /// <summary>
    /// (410) گزارش چکهای دریافتی: opened from the treasury menu.
    /// </summary>
    public class FormChkdReport : frmBase
    {
        public FormChkdReport(bool option)
        {
            Name = "FormChkdReport";
            Text = "(410) گزارش چکهای دریافتی";
        }
    }
}
