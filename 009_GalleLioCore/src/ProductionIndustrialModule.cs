/*
 * Models for comparing and transferring production data: master records (work stations, formulas,
 * quality control, production lines, absorption rates) and operations of the kinds listed in
 * ProductionOperationKind. Master items are rated with the shared MasterDataComparisonStatus,
 * which sets both their selectability and their display label. Operation items only tell ready
 * items from ones already in the destination. Comparison results hold separate source and
 * destination lists created empty. Transfer results collect counters, and the operation result
 * also lists new operation numbers.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GalleLio.Core
{
    /// <summary>
    /// اطلاعات پایه سیستم تولیدی و صنعتی:
    /// گروه پایانه، فرمول تولید، کنترل کیفی، خط تولید، میزان جذب.
    /// </summary>
    public enum ProductionMasterKind
    {
        WorkStation = 10,       // گروه پایانه
        Formula = 20,           // فرمول تولید
        QualityControl = 30,    // کنترل کیفی محصول
        ProductionLine = 40,    // خط تولید
        AbsorptionRate = 50     // میزان جذب
    }

    /// <summary>
    /// Same two values as the other modules' operation statuses, but as a distinct type. Its
    /// undefined default 0 is neither ready nor existing.
    /// </summary>
    public enum ProductionOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// عملیات سیستم تولیدی و صنعتی.
    /// </summary>
    public enum ProductionOperationKind
    {
        OrderPlanning = 10,         // سفارش تولید
        Production = 20,            // تولید عادی
        AggregateProduction = 30,   // تولید انبوه
        PinpProduct = 40,
        PreProduction = 50          // پیش تولید
    }

    public sealed class ProductionMasterItem
    {
        public ProductionMasterKind Kind { get; set; }
        public string TableName { get; set; }
        public string IdColumn { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        public bool CanSelectForTransfer
        {
            // ReadyToTransfer and ExistsDifferent allow selection. ExistsSame, Conflict and
            // ParentMissingInDestination keep the row from being chosen.
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        public string StatusText
        {
            get
            {
                // For example, ExistsDifferent returns the differs label while
                // CanSelectForTransfer is still true. ReadyToTransfer has no case and reaches the
                // default branch.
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

    public sealed class ProductionMasterComparisonResult
    {
        public ProductionMasterComparisonResult()
        {
            SourceItems = new List<ProductionMasterItem>();
            DestinationItems = new List<ProductionMasterItem>();
        }

        public List<ProductionMasterItem> SourceItems { get; private set; }
        public List<ProductionMasterItem> DestinationItems { get; private set; }
    }

    /// <summary>
    /// There is no constructor and no list here; every counter starts at 0.
    /// </summary>
    public sealed class ProductionMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ChildInsertedCount { get; set; }
    }

    public sealed class ProductionOperationItem
    {
        public ProductionOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string MasterTable { get; set; }
        public string MasterIdColumn { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        public int FinancialYear { get; set; }
        public int DetailCount { get; set; }
        public int ProductCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public bool RequiresSameFinancialYear { get; set; }
        public ProductionOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Only ReadyToTransfer returns true, so an item left at the default status value 0 returns
        /// false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == ProductionOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            // Returns the already-transferred label only for ExistsInDestination, so the unset
            // value 0 shows as transferable.
            get { return ComparisonStatus == ProductionOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class ProductionOperationComparisonResult
    {
        public ProductionOperationComparisonResult()
        {
            SourceItems = new List<ProductionOperationItem>();
            DestinationItems = new List<ProductionOperationItem>();
        }

        /// <summary>
        /// The private setters mean that the lists built in the constructor are the ones callers
        /// fill.
        /// </summary>
        public List<ProductionOperationItem> SourceItems { get; private set; }
        public List<ProductionOperationItem> DestinationItems { get; private set; }
    }

    public sealed class ProductionOperationTransferResult
    {
        public ProductionOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedProductRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int InsertedSanadKalaRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        /// <summary>
        /// Builds the NewOperationNumbers list, which starts empty and cannot be replaced from
        /// outside.
        /// </summary>
        public ProductionOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
