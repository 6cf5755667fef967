using System;

namespace Inventory.Entity
{
    /// <summary>
    /// A serial movement of one KalaSerial in a warehouse (Serial).
    /// </summary>
    public class KalaSerialModel
    {
        public Guid GKalaSerialID { get; set; }
        public Guid GKalaID { get; set; }
        public Guid GInvID { get; set; }
        public decimal Varede { get; set; }
        public decimal Sadere { get; set; }
    }
}
