using System;

namespace Inventory.Entity
{
    /// <summary>
    /// A stock receipt (tblReceiptStock).
    /// </summary>
    public class ReceiptStockModel
    {
        public int FinalStatusCode { get; set; }
    }
}
