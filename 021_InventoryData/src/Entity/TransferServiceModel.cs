using System;

namespace Inventory.Entity
{
    /// <summary>
    /// A service cost line of a transfer (tblTransferService), posted as a debit and a credit line.
    /// </summary>
    public class TransferServiceModel
    {
        public Guid GTransferId { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Quantity { get; set; }
        public string Description { get; set; }
        public Guid GDebitAccID { get; set; }
        public Guid GDebitSubDetailID { get; set; }
        public Guid GDebitSubDetailID5 { get; set; }
        public Guid GDebitSubDetailID6 { get; set; }
        public Guid GCreditAccID { get; set; }
        /// <summary>
        /// The contractor; it is the level 4 sub-detail of the credit line.
        /// </summary>
        public Guid GPeymankarID { get; set; }
        public Guid GCreditSubDetailID5 { get; set; }
        public Guid GCreditSubDetailID6 { get; set; }
    }
}
