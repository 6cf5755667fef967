namespace ArgessAccWin
{
    /// <summary>
    /// (104) تنظیمات چاپ چک: opened from the treasury menu.
    /// </summary>
    public class FormChequePrint : frmBase
    {
        public FormChequePrint()
        {
            Name = "FormChequePrint";
            Text = "(104) تنظیمات چاپ چک";
        }
    }
}
