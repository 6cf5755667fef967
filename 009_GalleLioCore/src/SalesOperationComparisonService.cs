/*
 * Models sale invoices and sale returns for a source/destination comparison and for reporting a
 * transfer. This file defines its own two-state comparison status, so an operation is either ready
 * or already in the destination, with no conflict state. Items join customer and branch code/name
 * pairs for display. The transfer result records the Kind it covers, inserts per target and new
 * operation numbers.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// Only two values exist, so CanSelectForTransfer and StatusText split cleanly on them. A cast
    /// integer outside 10 and 20 would still fall to the transferable label while staying
    /// unselectable.
    /// </summary>
    public enum SalesOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// عملیات فروش.
    /// </summary>
    public enum SalesOperationKind
    {
        SaleFactor = 10,
        SaleReturn = 20
    }

    /// <summary>
    /// One operation row; Kind tells whether it is an invoice or a return.
    /// </summary>
    public sealed class SalesOperationItem
    {
        public SalesOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string BranchCode { get; set; }
        public string BranchName { get; set; }
        public int ItemCount { get; set; }
        public decimal TotalAmount { get; set; }
        public int VisitorCount { get; set; }
        public bool HasSaleSerial { get; set; }
        public SalesOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Selectable only when ReadyToTransfer; ExistsInDestination gives false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == SalesOperationComparisonStatus.ReadyToTransfer; }
        }

        /// <summary>
        /// ExistsInDestination gets the already-transferred label; any other value gets the
        /// transferable label.
        /// </summary>
        public string StatusText
        {
            get { return ComparisonStatus == SalesOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }

        /// <summary>
        /// For example, CustomerCode "105" and CustomerName "Ali Store" give "105 - Ali Store", and
        /// a blank code with a null name gives "".
        /// </summary>
        public string CustomerDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(CustomerCode))
                    return CustomerName ?? string.Empty;
                if (string.IsNullOrWhiteSpace(CustomerName))
                    return CustomerCode;
                return CustomerCode + " - " + CustomerName;
            }
        }

        /// <summary>
        /// Same joining rule as CustomerDisplay. For example, BranchCode "B2" with a blank name
        /// gives "B2".
        /// </summary>
        public string BranchDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(BranchCode))
                    return BranchName ?? string.Empty;
                if (string.IsNullOrWhiteSpace(BranchName))
                    return BranchCode;
                return BranchCode + " - " + BranchName;
            }
        }
    }

    public sealed class SalesOperationComparisonResult
    {
        public List<SalesOperationItem> SourceItems { get; private set; }
        public List<SalesOperationItem> DestinationItems { get; private set; }

        public SalesOperationComparisonResult()
        {
            SourceItems = new List<SalesOperationItem>();
            DestinationItems = new List<SalesOperationItem>();
        }
    }

    /// <summary>
    /// Kind ties the counters to one operation kind.
    /// </summary>
    public sealed class SalesOperationTransferResult
    {
        public SalesOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedFactorElementRowCount { get; set; }
        public int InsertedDetailElementRowCount { get; set; }
        public int InsertedVisitorRowCount { get; set; }
        public int InsertedSaleSerialRowCount { get; set; }
        public int InsertedKalaSerialDependencyCount { get; set; }
        /// <summary>
        /// DependencyCount is a single total for dependencies, while inserts into the detail,
        /// element, visitor and serial targets each have their own counter.
        /// </summary>
        public int DependencyCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        public SalesOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
