namespace DORSANEX.MunitionWin
{
    /// <summary>
    /// (112) قرارداد خرید: opened from the inventory menu.
    /// </summary>
    public class FormBuyContractMain : frmBase
    {
        public FormBuyContractMain()
        {
            Name = "FormBuyContractMain";
            Text = "(112) قرارداد خرید";
        }
    }
}
