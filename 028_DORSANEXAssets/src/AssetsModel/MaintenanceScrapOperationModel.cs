/*
 * Serves both directions of the scrap step. MaintenanceRepairWorkflowDAL fills it for each item
 * waiting for scrap. InsertScrap then reads back its item id, latest attempt id, scrap order kind,
 * source inventory, quantity and description to record the scrap. The remaining fields, such as
 * titles, costs and asset details, are read but not written by InsertScrap.
 */
using System;

namespace DORSANEX.AssetsModel
{
    /// <summary>
    /// A repaired item waiting to be scrapped, and the scrap recorded for it.
    /// </summary>
    public class MaintenanceScrapOperationModel
    {
        public Guid GCompanyID { get; set; }
        public Guid GMaintenanceRepairOrderID { get; set; }
        public Guid GMaintenanceRepairOrderItemID { get; set; }
        public Guid GMaintenanceRepairAttemptID { get; set; }
        public string RepairOrderNo { get; set; }
        public string RepairOrderDate { get; set; }
        public int PriorityCode { get; set; }
        public string PriorityTitle { get; set; }
        public int MaintenanceSubjectTypeCode { get; set; }
        public string SubjectTypeTitle { get; set; }
        public string SubjectTitle { get; set; }
        public Guid GKalaID { get; set; }
        public bool SerialForce { get; set; }
        public Guid GKalaSerialID { get; set; }
        public decimal Quantity { get; set; }
        public Guid GChattelsID { get; set; }
        public int AssetsStatusCode { get; set; }
        public Guid GcbID { get; set; }
        public Guid GstID { get; set; }
        public string FailureTypeTitle { get; set; }
        public string RepairTypeTitle { get; set; }
        public decimal ActualCost { get; set; }
        public int CurrentStatusCode { get; set; }
        public string CurrentStatusTitle { get; set; }
        public Guid GSourceInvID { get; set; }
        public string SourceInventoryTitle { get; set; }
        public int ScrapOrderKindCode { get; set; }
        public string ScrapOrderKindName { get; set; }
        /// <summary>
        /// The only field the query does not fill; the caller sets it before InsertScrap, which
        /// stores null as an empty string.
        /// </summary>
        public string ScrapDescription { get; set; }
    }
}
