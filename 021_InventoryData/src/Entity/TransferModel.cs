/*
 * Holds a warehouse transfer document as settable properties: the source and destination
 * warehouses, status, delivery and audit fields, plus its item rows and service cost rows as child
 * lists. Its constructor creates the master completion detail and both lists so a fresh document
 * is ready to fill.
 */
using System;
using System.Collections.Generic;

namespace Inventory.Entity
{
    /// <summary>
    /// A warehouse transfer document (tblTransfer) with its items, service costs and completion detail.
    /// </summary>
    public class TransferModel
    {
        public Guid GTransferID { get; set; }
        public int TransferID { get; set; }
        public string TransferNo { get; set; }
        public string TransferDate { get; set; }
        public string RegDate { get; set; }
        public int FinancialYear { get; set; }
        public Guid GFromInvID { get; set; }
        public Guid GToInvID { get; set; }
        /// <summary>
        /// Order and tracking numbers are kept on a side only when its flag is set.
        /// </summary>
        public bool SRFromInv { get; set; }
        /// <summary>
        /// Plays the same role for the destination warehouse as SRFromInv does for the source.
        /// </summary>
        public bool SRToInv { get; set; }
        public string Description { get; set; }
        public string AtfNo { get; set; }
        public Guid CenterProjectId1 { get; set; }
        public Guid CenterProjectId2 { get; set; }
        public Guid MasrafUnitId { get; set; }
        public Guid GCompanyID { get; set; }
        public Guid GTransferRequestID { get; set; }
        public Guid GSaleRequestID { get; set; }
        /// <summary>
        /// 1 draft, 2 transfer, 3 received.
        /// </summary>
        public int FinalStatusCode { get; set; }
        public string TahvilDate { get; set; }
        public string TahvilTime { get; set; }
        public string TahvilGirande { get; set; }
        public string TahvilDesc { get; set; }
        public Guid GSanadID { get; set; }
        public string SanadNo { get; set; }
        /// <summary>
        /// Each action is kept as a user GUID paired with a date held as a string, matching how
        /// TransferDate and RegDate are stored.
        /// </summary>
        public Guid GCreatedBy { get; set; }
        public string CreatedDate { get; set; }
        public Guid GLastUpDatedBy { get; set; }
        public string LastUpdatedDate { get; set; }
        public Guid GOkBy { get; set; }
        public string OkDate { get; set; }
        public TakmilDetailModel MasterTakmilDetail { get; set; }
        /// <summary>
        /// Item rows and service rows live in separate lists, each row of lstTransferItemsM
        /// carrying its own serials.
        /// </summary>
        public List<TransferItemsModel> lstTransferItemsM { get; set; }
        public List<TransferServiceModel> lstTransferService { get; set; }

        public TransferModel()
        {
            MasterTakmilDetail = new TakmilDetailModel();
            lstTransferItemsM = new List<TransferItemsModel>();
            lstTransferService = new List<TransferServiceModel>();
        }
    }
}
