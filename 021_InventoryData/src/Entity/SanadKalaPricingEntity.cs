using System;

namespace Inventory.Entity
{
    /// <summary>
    /// A kardex row as the costing pass reads it: the stock row, its operation and the item's
    /// remaining quantity in the warehouse before it.
    /// </summary>
    public class SanadKalaPricingEntity
    {
        public Guid GSanadKalaID { get; set; }
        public Guid GKalaID { get; set; }
        public Guid GInvID { get; set; }
        public Guid GOperID { get; set; }
        public int OperKind { get; set; }
        public int OperKindCode { get; set; }
        public int Filo { get; set; }
        public string OperNo { get; set; }
        public string OperKindName { get; set; }
        public string SefareshNo { get; set; }
        public string RadyabiNo { get; set; }
        public string KalaNo { get; set; }
        public string KalaName { get; set; }
        public string InvName { get; set; }
        public decimal Quantity { get; set; }
        public string Descript { get; set; }
        public decimal KRemain { get; set; }
    }
}
