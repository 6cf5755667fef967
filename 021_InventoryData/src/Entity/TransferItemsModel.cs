/*
 * Holds one item row of a warehouse transfer as settable properties, tied to its document by
 * GTransferID, with its own completion detail and list of serial movements.
 */
using System;
using System.Collections.Generic;

namespace Inventory.Entity
{
    /// <summary>
    /// One item row of a warehouse transfer (tblTransferItems).
    /// </summary>
    public class TransferItemsModel
    {
        public Guid GTransferItemID { get; set; }
        public Guid GTransferID { get; set; }
        public Guid GKalaID { get; set; }
        public decimal Quantityv1 { get; set; }
        public string QuantityDesc { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal KalaMojodi { get; set; }
        public Guid GKalaSecUnitID { get; set; }
        public decimal SecUnitQuantity { get; set; }
        public string TransferItemsDesc { get; set; }
        public string SefareshNo { get; set; }
        public string RadyabiNo { get; set; }
        public int QualityCode { get; set; }
        public Guid CenterProjectId1 { get; set; }
        public Guid CenterProjectId2 { get; set; }
        public Guid MasrafUnitId { get; set; }
        public Guid GCompanyID { get; set; }
        public Guid GRequestKalaDetailID { get; set; }
        public Guid GSaleRequestID { get; set; }
        public TakmilDetailModel TakmilDetail { get; set; }
        /// <summary>
        /// Each serial entry carries its own item and warehouse IDs alongside its incoming and
        /// outgoing quantities.
        /// </summary>
        public List<KalaSerialModel> LstSerials { get; set; }

        /// <summary>
        /// Creating both nested members here means a new row never starts with a null completion
        /// detail or serial list, so serials can be added straight away.
        /// </summary>
        public TransferItemsModel()
        {
            TakmilDetail = new TakmilDetailModel();
            LstSerials = new List<KalaSerialModel>();
        }
    }
}
