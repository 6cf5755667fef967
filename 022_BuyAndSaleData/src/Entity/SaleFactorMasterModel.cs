namespace BuyAndSale.Entity
{
    /// <summary>
    /// The header of a sale invoice.
    /// </summary>
    public class SaleFactorMasterModel
    {
    }
}
