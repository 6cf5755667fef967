/*
 * Models inventory operations of several kinds for a source/destination comparison, and the
 * counters from transferring them. An item's warehouse display depends on Kind: transfers between
 * warehouses show a from→to pair, while other kinds show a single warehouse. The private
 * BuildDisplay helper applies the code/name joining rule to each side. The transfer result records
 * which Kind it covers, the per-table insert counts and the new operation numbers.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class InventoryOperationItem
    {
        /// <summary>
        /// Kind decides how WarehouseDisplay combines the from and to warehouses.
        /// </summary>
        public InventoryOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string TypeText { get; set; }
        public string FromWarehouseCode { get; set; }
        public string FromWarehouseName { get; set; }
        public string ToWarehouseCode { get; set; }
        public string ToWarehouseName { get; set; }
        public string ExtraText { get; set; }
        public int ItemCount { get; set; }
        public decimal TotalQuantity { get; set; }
        public decimal TotalAmount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public bool HasSerial { get; set; }
        public InventoryOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Selection depends only on ReadyToTransfer; unlike the issue item, no kind code is
        /// checked.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == InventoryOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            get { return ComparisonStatus == InventoryOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }

        /// <summary>
        /// For WarehouseTransfer, from "A - Main" and to "B - Store" give "A - Main → B - Store". A
        /// blank to side gives the from side alone. A blank from side with a set to side gives " →
        /// B - Store". For other kinds the from side wins, and the to side is used only when from
        /// is blank.
        /// </summary>
        public string WarehouseDisplay
        {
            get
            {
                string from = BuildDisplay(FromWarehouseCode, FromWarehouseName);
                string to = BuildDisplay(ToWarehouseCode, ToWarehouseName);
                if (Kind == InventoryOperationKind.WarehouseTransfer)
                    return string.IsNullOrWhiteSpace(to) ? from : (from + " → " + to);
                return string.IsNullOrWhiteSpace(from) ? to : from;
            }
        }

        /// <summary>
        /// Returns the name alone (or "" if the name is null) when the code is blank, the code
        /// alone when the name is blank, and otherwise "code - name". The result is never null.
        /// </summary>
        private static string BuildDisplay(string code, string name)
        {
            if (string.IsNullOrWhiteSpace(code))
                return name ?? string.Empty;
            if (string.IsNullOrWhiteSpace(name))
                return code;
            return code + " - " + name;
        }
    }

    public sealed class InventoryOperationComparisonResult
    {
        public List<InventoryOperationItem> SourceItems { get; private set; }
        public List<InventoryOperationItem> DestinationItems { get; private set; }

        public InventoryOperationComparisonResult()
        {
            SourceItems = new List<InventoryOperationItem>();
            DestinationItems = new List<InventoryOperationItem>();
        }
    }

    /// <summary>
    /// Kind records which operation kind the counters belong to, so one result covers a single
    /// kind.
    /// </summary>
    public sealed class InventoryOperationTransferResult
    {
        public InventoryOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        /// <summary>
        /// InsertedSecondDetailRowCount is counted separately from InsertedDetailRowCount.
        /// </summary>
        public int InsertedSecondDetailRowCount { get; set; }
        public int InsertedSanadKalaRowCount { get; set; }
        public int InsertedKalaSerialDependencyCount { get; set; }
        public int InsertedSerialRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyCodingCount { get; set; }
        public int DependencySubDetailCount { get; set; }
        public int DependencyKalaCount { get; set; }
        public int DependencyWarehouseCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        public InventoryOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
