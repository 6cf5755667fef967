/*
 * Describes an inventory receipt document for the source and destination lists of a comparison,
 * and the counts from transferring receipts. Each item has warehouse and customer pairs of code
 * and name, turned into display strings by the same rule: the name when the code is blank, the
 * code when the name is blank, otherwise "code - name". Selection allows ReadyToTransfer only. The
 * transfer result counts inserts per target table and collects new receipt numbers.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class InventoryReceiptItem
    {
        /// <summary>
        /// Guid identity of the receipt document, separate from the display number ReceiptStockNo.
        /// </summary>
        public Guid GReceiptStockId { get; set; }
        public string ReceiptStockNo { get; set; }
        public string ReceiptStockDate { get; set; }
        public string ReceiptStockTime { get; set; }
        public string ReceiptStockDesc { get; set; }
        public string WarehouseCode { get; set; }
        public string WarehouseName { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public string ReceiveKindName { get; set; }
        public int ItemCount { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal TotalAmount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public bool HasSerial { get; set; }
        public InventoryReceiptComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Only ReadyToTransfer can be selected; ExistsInDestination and any other status give
        /// false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == InventoryReceiptComparisonStatus.ReadyToTransfer; }
        }

        /// <summary>
        /// Only ExistsInDestination gets the already-transferred label; everything else shows as
        /// transferable.
        /// </summary>
        public string StatusText
        {
            get { return ComparisonStatus == InventoryReceiptComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }

        /// <summary>
        /// For example, WarehouseCode "10" and WarehouseName "Central" give "10 - Central", and a
        /// whitespace code with a null name gives "".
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
        /// Same rule as WarehouseDisplay. For example, CustomerCode "C7" with an empty CustomerName
        /// gives "C7".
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
    }

    public sealed class InventoryReceiptComparisonResult
    {
        public List<InventoryReceiptItem> SourceItems { get; private set; }
        public List<InventoryReceiptItem> DestinationItems { get; private set; }

        public InventoryReceiptComparisonResult()
        {
            SourceItems = new List<InventoryReceiptItem>();
            DestinationItems = new List<InventoryReceiptItem>();
        }
    }

    /// <summary>
    /// All counters start at zero. The Dependency counts are kept apart from the per-table insert
    /// counts, so their total has no fixed relation to InsertedCount.
    /// </summary>
    public sealed class InventoryReceiptTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedItemRowCount { get; set; }
        public int InsertedSanadKalaRowCount { get; set; }
        public int InsertedOtherCostRowCount { get; set; }
        public int InsertedTakmilRowCount { get; set; }
        public int InsertedKalaSerialRowCount { get; set; }
        public int InsertedSerialRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyCodingCount { get; set; }
        public int DependencySubDetailCount { get; set; }
        public int DependencyKalaCount { get; set; }
        public int DependencyWarehouseCount { get; set; }
        /// <summary>
        /// Created empty at construction with a private setter, so the list is never null.
        /// </summary>
        public List<string> NewReceiptNumbers { get; private set; }

        public InventoryReceiptTransferResult()
        {
            NewReceiptNumbers = new List<string>();
        }
    }
}
