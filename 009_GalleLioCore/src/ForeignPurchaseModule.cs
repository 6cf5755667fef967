/*
 * Models for moving foreign-purchase data from a source to a destination at two levels: master
 * records (costs, payment terms, transport) and operations (proformas, orders, payments). Master
 * items use the shared MasterDataComparisonStatus, which decides both whether they can be selected
 * and what they display. Their transfer result counts inserted, updated and unchanged rows.
 * Operation items only tell ready items from ones already in the destination. Each comparison
 * result holds separate source and destination lists that begin empty, and each transfer result is
 * a set of counters.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GalleLio.Core
{
    /// <summary>
    /// اطلاعات پایه خرید خارجی:
    /// هزینه خرید خارجی، شرایط پرداخت، وسیله حمل.
    /// </summary>
    public enum ForeignPurchaseMasterKind
    {
        Cost = 10,          // هزینه خرید خارجی
        PaymentMethod = 20, // شرایط (روش) پرداخت
        Transport = 30      // وسیله حمل
    }

    /// <summary>
    /// This is its own enum type even though other modules declare operation statuses with the same
    /// two values, so values from different modules are not interchangeable without a cast.
    /// </summary>
    public enum ForeignPurchaseOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// عملیات خرید خارجی: پیشفاکتور، سفارش خرید خارجی، پرداخت خرید خارجی.
    /// </summary>
    public enum ForeignPurchaseOperationKind
    {
        Proforma = 10,  // پیشفاکتور خرید خارجی
        Order = 20,     // سفارش خرید خارجی
        Payment = 30    // پرداخت‌های خرید خارجی
    }

    public sealed class ForeignPurchaseMasterItem
    {
        public ForeignPurchaseMasterKind Kind { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }
        /// <summary>
        /// This status is read by both CanSelectForTransfer and StatusText below.
        /// </summary>
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// ReadyToTransfer and ExistsDifferent are both selectable, so a record that exists in the
        /// destination with different data can be sent again. ExistsSame, Conflict and
        /// ParentMissingInDestination cannot be selected.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        public string StatusText
        {
            get
            {
                // ReadyToTransfer has no case of its own and reaches the default transferable
                // label, as does any value not named in the enum.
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

    public sealed class ForeignPurchaseMasterComparisonResult
    {
        public ForeignPurchaseMasterComparisonResult()
        {
            SourceItems = new List<ForeignPurchaseMasterItem>();
            DestinationItems = new List<ForeignPurchaseMasterItem>();
        }

        public List<ForeignPurchaseMasterItem> SourceItems { get; private set; }
        public List<ForeignPurchaseMasterItem> DestinationItems { get; private set; }
    }

    public sealed class ForeignPurchaseMasterTransferResult
    {
        /// <summary>
        /// Unlike the operation result, this class has no constructor and no list; every counter
        /// starts at 0.
        /// </summary>
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int RowTransferredCount { get; set; }
    }

    public sealed class ForeignPurchaseOperationItem
    {
        public ForeignPurchaseOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string MasterTable { get; set; }
        public string MasterIdColumn { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        public int FinancialYear { get; set; }
        public int DetailCount { get; set; }
        public int ShipmentCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public bool RequiresSameFinancialYear { get; set; }
        public ForeignPurchaseOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// This is stricter than the master item: only ReadyToTransfer is selectable, and the
        /// operation status enum has no member for an existing but different record.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == ForeignPurchaseOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            // Any status other than ExistsInDestination shows the transferable label, including
            // the default 0.
            get { return ComparisonStatus == ForeignPurchaseOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class ForeignPurchaseOperationComparisonResult
    {
        public ForeignPurchaseOperationComparisonResult()
        {
            SourceItems = new List<ForeignPurchaseOperationItem>();
            DestinationItems = new List<ForeignPurchaseOperationItem>();
        }

        public List<ForeignPurchaseOperationItem> SourceItems { get; private set; }
        public List<ForeignPurchaseOperationItem> DestinationItems { get; private set; }
    }

    public sealed class ForeignPurchaseOperationTransferResult
    {
        public ForeignPurchaseOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedShipmentRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ReceiptDependencyCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        /// <summary>
        /// Creates the list behind NewOperationNumbers, whose setter is private, so a new result
        /// never has a null list.
        /// </summary>
        public ForeignPurchaseOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
