namespace ArgessAccWin
{
    /// <summary>
    /// (409) چکهای دریافتی اول دوره: opened from the treasury menu.
    /// </summary>
    public class FormFirstChkdList : frmBase
    {
        public FormFirstChkdList()
        {
            Name = "FormFirstChkdList";
            Text = "(409) چکهای دریافتی اول دوره";
        }
    }
}
