/*
 * Carries one repair case as MaintenanceRepairCaseDAL builds it, combining the order header, the
 * repaired item, the two ChattelsInfo records it points to, lookup titles and figures taken over
 * the item's attempts. After conversion from a row, every string except LastActivityDate is
 * non-null, because NULL text becomes an empty string. A model returned for an unmatched lookup
 * keeps all defaults, including null strings.
 */
using System;

namespace DORSANEX.AssetsModel
{
    /// <summary>
    /// One repaired item of a repair order with its current state: the row of the repair-case
    /// list.
    /// </summary>
    public class MaintenanceRepairCaseListModel
    {
        public Guid GCompanyID { get; set; }
        public Guid GMaintenanceRepairOrderID { get; set; }
        public Guid GMaintenanceRepairOrderItemID { get; set; }
        public int FinancialYear { get; set; }
        public string RepairOrderNo { get; set; }
        public string RepairOrderDate { get; set; }
        public int PriorityCode { get; set; }
        public string PriorityTitle { get; set; }
        public int MaintenanceSubjectTypeCode { get; set; }
        public string SubjectTypeTitle { get; set; }
        public string SubjectTitle { get; set; }
        public Guid GKalaID { get; set; }
        public string KalaNo { get; set; }
        public string KalaName { get; set; }
        public string SerialNo { get; set; }
        public Guid GSourceChattelsID { get; set; }
        public string SourceChattelsNo { get; set; }
        public string SourceChattelsName { get; set; }
        public string SourcePlaqueNo { get; set; }
        public Guid GChattelsID { get; set; }
        public string ChattelsNo { get; set; }
        public string ChattelsName { get; set; }
        public string PlaqueNo { get; set; }
        public string FailureTypeTitle { get; set; }
        public string RepairTypeTitle { get; set; }
        public int CurrentStatusCode { get; set; }
        public string CurrentStatusTitle { get; set; }
        public string RequestDescription { get; set; }
        /// <summary>
        /// Number of MaintenanceRepairAttempt rows of the item, 0 when there are none.
        /// </summary>
        public int AttemptCount { get; set; }
        public string LastWorkshopName { get; set; }
        public decimal EstimatedCost { get; set; }
        /// <summary>
        /// Sum of ActualCost over all attempts, 0 when there are none or all are NULL;
        /// EstimatedCost, by contrast, is read from the item itself.
        /// </summary>
        public decimal ActualCost { get; set; }
        public string WarrantyUntil { get; set; }
        public DateTime LastActivityDateTime { get; set; }
        public string LastActivityDate { get; set; }
    }
}
