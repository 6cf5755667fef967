/*
 * Carries one line of a transfer request: the good, the warehouse it is taken from and the amount
 * approved, plus its order, tracking and cost-center references.
 */
using System;

namespace BuyAndSale.Entity
{
    /// <summary>
    /// One requested item and the warehouse it is to come from.
    /// </summary>
    public class TransferRequestItemsModel
    {
        /// <summary>
        /// The source is set per item, while the request holds one destination.
        /// </summary>
        public Guid GInvId { get; set; }
        public Guid GKalaID { get; set; }
        public decimal ApproveAmount { get; set; }
        public string QuantityDesc { get; set; }
        public int QualityCode { get; set; }
        public string SefareshNo { get; set; }
        public string RadyabiNo { get; set; }
        public string TransferItemsDesc { get; set; }
        public Guid GSaleRequestID { get; set; }
        public Guid GCompanyID { get; set; }
        public Guid CenterProjectId1 { get; set; }
        public Guid CenterProjectId2 { get; set; }
        public Guid MasrafUnitId { get; set; }
    }
}
