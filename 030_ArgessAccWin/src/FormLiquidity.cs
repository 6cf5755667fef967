namespace ArgessAccWin
{
    /// <summary>
    /// (206) گزارش نقدینگی: opened from the treasury menu.
    /// </summary>
    public class FormLiquidity : frmBase
    {
        public FormLiquidity()
        {
            Name = "FormLiquidity";
            Text = "(206) گزارش نقدینگی";
        }
    }
}
