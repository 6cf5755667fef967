namespace BuyAndSale
{
    /// <summary>
    /// (105) شعب  فروش: opened from the sales menu.
    /// </summary>
    public class FormBranchesMain : frmBase
    {
        public FormBranchesMain()
        {
            Name = "FormBranchesMain";
            Text = "(105) شعب  فروش";
        }
    }
}
