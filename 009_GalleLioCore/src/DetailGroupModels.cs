/*
 * Models for comparing detail groups and their sub-detail entries between source and destination
 * databases, plus the counts returned after a transfer. Both item types derive selectability and a
 * Persian status label from their comparison status, as the coding models do, and add a
 * ParentMissingInDestination case. AccountingGroupTypeCatalog turns a numeric group type code into
 * a display name, a system type code and a related table name. DetailGroupItem uses the catalog to
 * build its type label and its ToString text.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class DetailGroupItem
    {
        public int? DetailId { get; set; }
        public Guid GDetailId { get; set; }
        public string DetailName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public int GroupTypeCode { get; set; }
        public int SystemTypeCode { get; set; }
        public string DataSignature { get; set; }
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        public bool CanSelectForTransfer
        {
            get
            {
                // ParentMissingInDestination, Conflict and ExistsSame items are all excluded from
                // selection.
                return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer ||
                       ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent;
            }
        }

        public string GroupTypeName
        {
            // Empty for codes of zero or below, a fixed label for codes 1 to 9, and a generic
            // numbered label for any other positive code.
            get { return AccountingGroupTypeCatalog.GetName(GroupTypeCode); }
        }

        public string StatusText
        {
            get
            {
                // ReadyToTransfer and any unlisted status use the default label.
                switch (ComparisonStatus)
                {
                    case MasterDataComparisonStatus.ExistsSame: return "موجود و یکسان";
                    case MasterDataComparisonStatus.ExistsDifferent: return "موجود با اختلاف";
                    case MasterDataComparisonStatus.Conflict: return "تعارض";
                    case MasterDataComparisonStatus.ParentMissingInDestination: return "وابستگی موجود نیست";
                    default: return "قابل انتقال";
                }
            }
        }

        public override string ToString()
        {
            string type = GroupTypeName;
            // Falls back to the Guid when the name is blank and drops the type suffix when the
            // type label is empty. For example, DetailName "Sales" with GroupTypeCode 12 gives
            // "Sales - " plus the generic label for 12, and with code 0 gives just "Sales".
            if (string.IsNullOrWhiteSpace(type)) return string.IsNullOrWhiteSpace(DetailName) ? GDetailId.ToString() : DetailName;
            return (string.IsNullOrWhiteSpace(DetailName) ? GDetailId.ToString() : DetailName) + " - " + type;
        }
    }

    public sealed class DetailGroupComparisonResult
    {
        public DetailGroupComparisonResult()
        {
            SourceItems = new List<DetailGroupItem>();
            DestinationItems = new List<DetailGroupItem>();
        }

        public List<DetailGroupItem> SourceItems { get; private set; }
        public List<DetailGroupItem> DestinationItems { get; private set; }
    }

    public sealed class SubDetailItem
    {
        public int? SubDetailId { get; set; }
        public Guid GSubDetailId { get; set; }
        public Guid GDetailId { get; set; }
        public string SubDetailCode { get; set; }
        public string SubDetailName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string CostKindId { get; set; }
        public int GroupTypeCode { get; set; }
        public string RelatedTables { get; set; }
        public string RelatedInfo { get; set; }
        public int RelatedRowCount { get; set; }
        public string RelatedIdentitySignature { get; set; }
        public string DataSignature { get; set; }
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        public bool CanSelectForTransfer
        {
            get
            {
                return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer ||
                       ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent;
            }
        }

        public string StatusText
        {
            get
            {
                switch (ComparisonStatus)
                {
                    case MasterDataComparisonStatus.ExistsSame: return "موجود و یکسان";
                    case MasterDataComparisonStatus.ExistsDifferent: return "موجود با اختلاف";
                    case MasterDataComparisonStatus.Conflict: return "تعارض";
                    // For the same status, this label names the missing group, whereas
                    // DetailGroupItem uses a general missing-dependency label.
                    case MasterDataComparisonStatus.ParentMissingInDestination: return "گروه در مقصد نیست";
                    default: return "قابل انتقال";
                }
            }
        }
    }

    public sealed class SubDetailComparisonResult
    {
        /// <summary>
        /// Only the item lists are created; the two group properties below start as null.
        /// </summary>
        public SubDetailComparisonResult()
        {
            SourceItems = new List<SubDetailItem>();
            DestinationItems = new List<SubDetailItem>();
        }

        /// <summary>
        /// Neither group is set by the constructor, so both stay null until a caller assigns them.
        /// </summary>
        public DetailGroupItem SourceGroup { get; set; }
        public DetailGroupItem DestinationGroup { get; set; }
        public List<SubDetailItem> SourceItems { get; private set; }
        public List<SubDetailItem> DestinationItems { get; private set; }
    }

    public sealed class AccountingMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int RelatedInsertedCount { get; set; }
        public int RelatedUpdatedCount { get; set; }
        public string RelatedTableName { get; set; }
    }

    public static class AccountingGroupTypeCatalog
    {
        public static string GetName(int groupTypeCode)
        {
            switch (groupTypeCode)
            {
                case 1: return "اشخاص";
                case 2: return "پرسنل";
                case 3: return "مراکز هزینه";
                case 4: return "عوامل هزینه";
                case 5: return "سایر";
                case 6: return "پروژه";
                case 7: return "بازاریاب";
                case 8: return "محل استقرار";
                case 9: return "اعتبار اسنادی";
                // A code of 12 yields the generic prefix followed by "12"; zero or a negative code
                // yields an empty string.
                default: return groupTypeCode <= 0 ? string.Empty : "نوع " + groupTypeCode;
            }
        }

        public static int GetSystemTypeCode(int groupTypeCode)
        {
            // Codes 1 to 9 map to 1 or 2; any other code, including zero and negatives, returns 0.
            switch (groupTypeCode)
            {
                case 1: return 2;
                case 2: return 1;
                case 3: return 1;
                case 4: return 2;
                case 5: return 2;
                case 6: return 1;
                case 7: return 2;
                case 8: return 1;
                case 9: return 1;
                default: return 0;
            }
        }

        public static string GetRelatedTableName(int groupTypeCode)
        {
            // Only codes 1, 2, 3, 6 and 7 have a table. Every other code, including 4, 5, 8 and 9,
            // returns an empty string, so an empty result means the group type has no related
            // table.
            switch (groupTypeCode)
            {
                case 1: return "tblCustomer";
                case 2: return "tblEmploy";
                case 3: return "tblCenterBase";
                case 6: return "ProjectInfo";
                case 7: return "Vizitor";
                default: return string.Empty;
            }
        }
    }
}
