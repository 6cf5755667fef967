namespace Inventory.Business
{
    /// <summary>
    /// Turns issue items into voucher lines.
    /// </summary>
    public class OrderStockToSanadradBLL
    {
    }
}
