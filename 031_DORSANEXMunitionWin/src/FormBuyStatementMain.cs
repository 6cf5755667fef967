namespace DORSANEX.MunitionWin
{
    /// <summary>
    /// (210) بخشنامه های خرید: opened from the inventory menu.
    /// </summary>
    public class FormBuyStatementMain : frmBase
    {
        public FormBuyStatementMain()
        {
            Name = "FormBuyStatementMain";
            Text = "(210) بخشنامه های خرید";
        }
    }
}
