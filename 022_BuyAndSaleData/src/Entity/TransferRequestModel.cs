/*
 * Holds a transfer request's header, with its destination warehouse and references, together with
 * its item lines.
 */
using System;
using System.Collections.Generic;

namespace BuyAndSale.Entity
{
    /// <summary>
    /// A request to move goods into a warehouse; its approved items become draft transfers.
    /// </summary>
    public class TransferRequestModel
    {
        public Guid GTransferRequestID { get; set; }
        public string TransferRequestNo { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// One destination serves the whole request; each item names its own source in GInvId.
        /// </summary>
        public Guid GToInvID { get; set; }
        public Guid GSaleRequestID { get; set; }
        public Guid GCompanyID { get; set; }
        public Guid CenterProjectId1 { get; set; }
        public Guid CenterProjectId2 { get; set; }
        public Guid MasrafUnitId { get; set; }
        public List<TransferRequestItemsModel> LstTransferRequestItem { get; set; }

        public TransferRequestModel()
        {
            // Starts with an empty list so items can be added, and the list read, without a null
            // check.
            LstTransferRequestItem = new List<TransferRequestItemsModel>();
        }
    }
}
