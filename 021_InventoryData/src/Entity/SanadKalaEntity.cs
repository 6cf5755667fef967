using System;

namespace Inventory.Entity
{
    /// <summary>
    /// One stock row of the kardex (SanadKala): an incoming (Varede) or outgoing (Sadere) quantity
    /// of an item in a warehouse, tagged with the operation that posted it.
    /// </summary>
    public class SanadKalaEntity
    {
        public int FinancialYear { get; set; }
        public Guid GInvID { get; set; }
        public Guid GKalaID { get; set; }
        public string OperDate { get; set; }
        public int OperID { get; set; }
        public Guid GOperID { get; set; }
        public int OperKind { get; set; }
        public string OperNo { get; set; }
        public decimal Varede { get; set; }
        public decimal Sadere { get; set; }
        public decimal SecUnitVarede { get; set; }
        public decimal SecUnitSadere { get; set; }
        public Guid GKalaSecUnitID { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal OtherCost { get; set; }
        public string Descript { get; set; }
        public string SefareshNo { get; set; }
        public string RadyabiNo { get; set; }
    }
}
