namespace BuyAndSale
{
    /// <summary>
    /// (211) کارتابل فعالیت ها: opened from the sales menu.
    /// </summary>
    public class FormCRMActivityMain : frmBase
    {
        public FormCRMActivityMain()
        {
            Name = "FormCRMActivityMain";
            Text = "(211) کارتابل فعالیت ها";
        }
    }
}
