namespace BuyAndSale
{
    /// <summary>
    /// فروش و سود آماری به تفكيك مشتری: opened from the sales menu.
    /// </summary>
    public class FormSaleProfitReportByCustomer : frmBase
    {
        public FormSaleProfitReportByCustomer()
        {
            Name = "FormSaleProfitReportByCustomer";
            Text = "فروش و سود آماری به تفكيك مشتری";
        }
    }
}
