using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// Describes one inventory issue document, as listed on the source and destination sides of a
    /// comparison. Its display properties join a code and a name with a single rule: the name alone
    /// when the code is blank, the code alone when the name is blank, otherwise "code - name".
    /// Selection for transfer depends on both ComparisonStatus and OrderKindCode. The transfer
    /// result counts the rows inserted per target and collects the numbers assigned to new orders.
    /// </summary>
    public sealed class InventoryIssueItem
    {
        /// <summary>
        /// Guid identity of the issue document, kept apart from the human-readable OrderStockNo.
        /// </summary>
        public Guid GOrderStockId { get; set; }
        public string OrderStockNo { get; set; }
        public string OrderStockDate { get; set; }
        public string OrderStockTime { get; set; }
        public string OrderStockDesc { get; set; }
        /// <summary>
        /// This raw integer feeds the selection rule in CanSelectForTransfer.
        /// </summary>
        public int OrderKindCode { get; set; }
        public string OrderKindName { get; set; }
        public string WarehouseCode { get; set; }
        public string WarehouseName { get; set; }
        public string SubDetailCode { get; set; }
        public string SubDetailName { get; set; }
        public int ItemCount { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal TotalAmount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public bool HasSerial { get; set; }
        public InventoryIssueComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Both conditions must hold. For example, ReadyToTransfer with OrderKindCode 2 gives true,
        /// and ReadyToTransfer with OrderKindCode 1 gives false. ExistsInDestination always gives
        /// false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == InventoryIssueComparisonStatus.ReadyToTransfer && OrderKindCode != 1; }
        }

        /// <summary>
        /// Only ExistsInDestination gets the already-transferred label. Every other status gets the
        /// transferable label.
        /// </summary>
        public string StatusText
        {
            get { return ComparisonStatus == InventoryIssueComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }

        /// <summary>
        /// For example, WarehouseCode "W1" with WarehouseName "Main" gives "W1 - Main", and "W1"
        /// with a null name gives "W1". A blank code with a null name gives an empty string rather
        /// than null.
        /// </summary>
        public string WarehouseDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(WarehouseCode))
                    return WarehouseName ?? string.Empty;
                if (string.IsNullOrWhiteSpace(WarehouseName))
                    return WarehouseCode;
                return WarehouseCode + " - " + WarehouseName;
            }
        }

        /// <summary>
        /// Uses the same code/name joining rule as WarehouseDisplay. For example, a blank
        /// SubDetailCode with SubDetailName "X" gives "X".
        /// </summary>
        public string SubDetailDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SubDetailCode))
                    return SubDetailName ?? string.Empty;
                if (string.IsNullOrWhiteSpace(SubDetailName))
                    return SubDetailCode;
                return SubDetailCode + " - " + SubDetailName;
            }
        }
    }

    public sealed class InventoryIssueComparisonResult
    {
        public List<InventoryIssueItem> SourceItems { get; private set; }
        public List<InventoryIssueItem> DestinationItems { get; private set; }

        public InventoryIssueComparisonResult()
        {
            SourceItems = new List<InventoryIssueItem>();
            DestinationItems = new List<InventoryIssueItem>();
        }
    }

    /// <summary>
    /// Counters stay at zero until the transfer code sets them. Each Inserted...RowCount and
    /// Dependency...Count tracks a separate target, so the counts are not expected to add up to
    /// InsertedCount.
    /// </summary>
    public sealed class InventoryIssueTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedItemRowCount { get; set; }
        public int InsertedSanadKalaRowCount { get; set; }
        public int InsertedTakmilHeaderRowCount { get; set; }
        public int InsertedTakmilDetailRowCount { get; set; }
        public int InsertedKalaSerialDependencyCount { get; set; }
        public int InsertedSerialRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyCodingCount { get; set; }
        public int DependencySubDetailCount { get; set; }
        public int DependencyKalaCount { get; set; }
        public int DependencyWarehouseCount { get; set; }
        /// <summary>
        /// Created empty in the constructor and never reassigned, so callers can always append to
        /// it without a null check.
        /// </summary>
        public List<string> NewOrderNumbers { get; private set; }

        public InventoryIssueTransferResult()
        {
            NewOrderNumbers = new List<string>();
        }
    }
}
