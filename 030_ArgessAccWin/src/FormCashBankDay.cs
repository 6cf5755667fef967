namespace ArgessAccWin
{
    /// <summary>
    /// (209) گزارش صندوق و بانک: opened from the treasury menu.
    /// </summary>
    public class FormCashBankDay : frmBase
    {
        public FormCashBankDay()
        {
            Name = "FormCashBankDay";
            Text = "(209) گزارش صندوق و بانک";
        }
    }
}
