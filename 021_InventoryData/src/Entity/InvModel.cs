using System;

namespace Inventory.Entity
{
    /// <summary>
    /// A warehouse (tblInv) with its stock account and its shortage account, each with three
    /// sub-detail levels.
    /// </summary>
    public class InvModel
    {
        public Guid GInvID { get; set; }
        public Guid GAccID { get; set; }
        public Guid GTafzilID { get; set; }
        public Guid GTafzilID5 { get; set; }
        public Guid GTafzilID6 { get; set; }
        public Guid GKasrAccID { get; set; }
        public Guid GKasrTafzilID { get; set; }
        public Guid GKasrTafzilID5 { get; set; }
        public Guid GKasrTafzilID6 { get; set; }
    }
}
