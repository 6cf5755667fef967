namespace BuyAndSale
{
    /// <summary>
    /// فروش و سود آماری به تفكيك كالا: opened from the sales menu.
    /// </summary>
    public class FormSaleProfitReportByKala : frmBase
    {
        public FormSaleProfitReportByKala()
        {
            Name = "FormSaleProfitReportByKala";
            Text = "فروش و سود آماری به تفكيك كالا";
        }
    }
}
