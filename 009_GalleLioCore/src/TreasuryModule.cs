/*
 * Models for comparing treasury master records and treasury operations between a source and a
 * destination, and for reporting transfers. Master items carry TableName and IdColumn for their
 * row, a DataSignature, and a MasterDataComparisonStatus that decides selectability and label.
 * Operation items count detail and master rows and can be chosen only when ready. Comparison
 * results hold source and destination lists created empty. Transfer results are counters, and the
 * operation result also has a list of newly assigned operation numbers.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class TreasuryMasterItem
    {
        public TreasuryMasterKind Kind { get; set; }
        public string TableName { get; set; }
        public string IdColumn { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// ReadyToTransfer or ExistsDifferent allows selection; ExistsSame, Conflict and
        /// ParentMissingInDestination do not.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        public string StatusText
        {
            get
            {
                // Four statuses have explicit labels, while ReadyToTransfer and any undefined
                // value use the default.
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
    }

    public sealed class TreasuryMasterComparisonResult
    {
        public TreasuryMasterComparisonResult()
        {
            SourceItems = new List<TreasuryMasterItem>();
            DestinationItems = new List<TreasuryMasterItem>();
        }

        public List<TreasuryMasterItem> SourceItems { get; private set; }
        public List<TreasuryMasterItem> DestinationItems { get; private set; }
    }

    /// <summary>
    /// There is no constructor; all counters begin at 0.
    /// </summary>
    public sealed class TreasuryMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ChildInsertedCount { get; set; }
    }

    public sealed class TreasuryOperationItem
    {
        public TreasuryOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        public int FinancialYear { get; set; }
        public int DetailCount { get; set; }
        public int MasterRowCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public TreasuryOperationComparisonStatus ComparisonStatus { get; set; }

        public bool CanSelectForTransfer
        {
            // Only ReadyToTransfer is selectable. The default value 0 of a new item matches no
            // member and yields false.
            get { return ComparisonStatus == TreasuryOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            // Falls back to the transferable label for everything except ExistsInDestination,
            // including the unset 0.
            get { return ComparisonStatus == TreasuryOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class TreasuryOperationComparisonResult
    {
        public TreasuryOperationComparisonResult()
        {
            SourceItems = new List<TreasuryOperationItem>();
            DestinationItems = new List<TreasuryOperationItem>();
        }

        /// <summary>
        /// The private setters keep the constructor's lists in place, and callers fill them by
        /// adding items.
        /// </summary>
        public List<TreasuryOperationItem> SourceItems { get; private set; }
        public List<TreasuryOperationItem> DestinationItems { get; private set; }
    }

    public sealed class TreasuryOperationTransferResult
    {
        public TreasuryOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedMasterRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        /// <summary>
        /// Creates the NewOperationNumbers list, so a new result starts with an empty, non-null
        /// list.
        /// </summary>
        public TreasuryOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
