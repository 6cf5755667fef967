namespace BuyAndSale
{
    /// <summary>
    /// The kind of sale document an invoice window opens for.
    /// </summary>
    public enum FactureType
    {
        فاکتور_فروش,
        پیش_فاکتوردر_فروشگاه
    }
}
