/*
 * Holds one repair order header as MaintenanceRepairOrderDAL reads it, with priority and subject
 * type titles from their lookup tables. An unmatched lookup returns this type with default ids,
 * zero codes, null strings and DateTime.MinValue.
 */
using System;

namespace DORSANEX.AssetsModel
{
    /// <summary>
    /// The initial repair request: the header of a repair order.
    /// </summary>
    public class MaintenanceRepairOrderModel
    {
        public Guid GMaintenanceRepairOrderID { get; set; }
        public Guid GCompanyID { get; set; }
        public int FinancialYear { get; set; }
        public string RepairOrderNo { get; set; }
        public string RepairOrderDate { get; set; }
        public int PriorityCode { get; set; }
        public string PriorityTitle { get; set; }
        public int MaintenanceSubjectTypeCode { get; set; }
        public string SubjectTypeTitle { get; set; }
        public string SubjectTitle { get; set; }
        public string RequestDescription { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
