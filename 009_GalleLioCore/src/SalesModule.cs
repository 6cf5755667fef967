/*
 * Models for comparing sales master records and sales operations between a source and a
 * destination, and for reporting transfers. A master item's MasterDataComparisonStatus sets
 * whether it can be chosen and how it is labelled. An operation item tracks counts of details,
 * proformas, SalehCount and receipt charges, and is selectable only when ready. Comparison results
 * keep source and destination lists apart, both created empty. Transfer results gather counters,
 * and the operation result also collects new operation numbers.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class SalesMasterItem
    {
        public SalesMasterKind Kind { get; set; }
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
        /// ExistsDifferent is selectable alongside ReadyToTransfer, so rows that differ can be sent
        /// again. The other three statuses block selection.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        public string StatusText
        {
            get
            {
                // ReadyToTransfer, and any value outside the enum, falls through to the default
                // transferable label.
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

    public sealed class SalesMasterComparisonResult
    {
        public SalesMasterComparisonResult()
        {
            SourceItems = new List<SalesMasterItem>();
            DestinationItems = new List<SalesMasterItem>();
        }

        public List<SalesMasterItem> SourceItems { get; private set; }
        public List<SalesMasterItem> DestinationItems { get; private set; }
    }

    /// <summary>
    /// There is no constructor; all six counters start at 0.
    /// </summary>
    public sealed class SalesMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ChildInsertedCount { get; set; }
    }

    public sealed class SalesOperationItem
    {
        public SalesOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        public int FinancialYear { get; set; }
        public int DetailCount { get; set; }
        public int ProformaCount { get; set; }
        public int SalehCount { get; set; }
        public int ReceiptChargeCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public SalesOperationComparisonStatus ComparisonStatus { get; set; }

        public bool CanSelectForTransfer
        {
            // True only for ReadyToTransfer; every other value, including an unset 0, gives false.
            get { return ComparisonStatus == SalesOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            // Only ExistsInDestination shows the already-transferred label. Every other value,
            // defined or not, shows transferable.
            get { return ComparisonStatus == SalesOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class SalesOperationComparisonResult
    {
        public SalesOperationComparisonResult()
        {
            SourceItems = new List<SalesOperationItem>();
            DestinationItems = new List<SalesOperationItem>();
        }

        /// <summary>
        /// Both lists are fixed by private setters and are filled by adding items.
        /// </summary>
        public List<SalesOperationItem> SourceItems { get; private set; }
        public List<SalesOperationItem> DestinationItems { get; private set; }
    }

    public sealed class SalesOperationTransferResult
    {
        public SalesOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedProformaRowCount { get; set; }
        public int InsertedSalehRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        /// <summary>
        /// Creates the NewOperationNumbers list, which has a private setter, so it is never null on
        /// a new result.
        /// </summary>
        public SalesOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
