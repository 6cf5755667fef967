using System;

namespace BuyAndSale.Entity
{
    /// <summary>
    /// The sales voucher settings: the accounts the cost lines go to. Each SubDetail mode is 1 for the
    /// fixed sub-detail given here, 2 for the operation's own party and anything else for none.
    /// </summary>
    public class SaleGlobalValue
    {
        public Guid GMNetAmountAccCodeID { get; set; }
        public int MNetAmountSubDetail4 { get; set; }
        public int MNetAmountSubDetail5 { get; set; }
        public int MNetAmountSubDetail6 { get; set; }
        public Guid GMNetAmountSubDetailId { get; set; }
        public Guid GMNetAmountSubDetailId5 { get; set; }
        public Guid GMNetAmountSubDetailId6 { get; set; }

        public Guid GAwardAccID { get; set; }
        public int AwardSubDetail4 { get; set; }
        public int AwardSubDetail5 { get; set; }
        public int AwardSubDetail6 { get; set; }
        public Guid GAwardSubDetailId { get; set; }
        public Guid GAwardSubDetailId5 { get; set; }
        public Guid GAwardSubDetailId6 { get; set; }

        public Guid GFactServiceCostAccID { get; set; }
        public int FactServiceCostSubDetail4 { get; set; }
        public int FactServiceCostSubDetail5 { get; set; }
        public int FactServiceCostSubDetail6 { get; set; }
        public Guid GFactServiceCostSubDetailID { get; set; }
        public Guid GFactServiceCostSubDetailId5 { get; set; }
        public Guid GFactServiceCostSubDetailId6 { get; set; }

        /// <summary>
        /// Goods in transit, debited by transfer issues.
        /// </summary>
        public Guid GKalaInWayAccID { get; set; }
    }
}
