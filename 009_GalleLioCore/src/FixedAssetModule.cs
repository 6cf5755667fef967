/*
 * Types for comparing fixed-asset operations between a source and a destination and for reporting
 * the outcome of copying them. FixedAssetOperationItem holds one operation as read from either
 * side, along with its ComparisonStatus, and CanSelectForTransfer and StatusText are derived from
 * that status. FixedAssetOperationComparisonResult groups items from both sides.
 * FixedAssetOperationTransferResult accumulates counters and the new operation numbers. Every enum
 * member has an explicit value, spaced by ten.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public enum FixedAssetMasterKind
    {
        ChattelsKind = 10, // تعریف انواع اموال
        AssetsDivision = 20, // تعریف تقسیمات دارایی
        ChattelsInfo = 30 // اطلاعات پایه اموال
    }

    public enum FixedAssetOperationComparisonStatus
    {
        ReadyToTransfer = 10, // قابل انتقال
        ExistsInDestination = 20 // موجود در مقصد
    }

    public enum FixedAssetOperationKind
    {
        Receipt = 10, // رسید اموال
        ExitFromOrganization = 20, // خروج اموال از سازمان
        Transfer = 30, // انتقال اموال
        Revaluation = 40, // تجدید ارزیابی اموال
        BasicRepair = 50, // تعمیرات اساسی و احداث اموال
        SurplusDeclare = 60, // اموال مازاد و اضافات
        SurplusUse = 70, // استفاده از مازاد اموال
        Scrap = 80, // اسقاط اموال
        Demolition = 90 // انهدام اموال
    }

    public sealed class FixedAssetOperationItem
    {
        public FixedAssetOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string MasterTable { get; set; }
        public string MasterIdColumn { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        public int DetailCount { get; set; }
        public int AssetCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public FixedAssetOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// Only ReadyToTransfer makes the item selectable. ExistsInDestination gives false, and so
        /// does any value outside the enum, such as the default 0 of a freshly created item.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == FixedAssetOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            get
            {
                // Any status other than ExistsInDestination, including the unset value 0, shows
                // the transferable label. This text can therefore say transferable while
                // CanSelectForTransfer is false.
                return ComparisonStatus == FixedAssetOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال";
            }
        }
    }

    public sealed class FixedAssetOperationComparisonResult
    {
        public FixedAssetOperationComparisonResult()
        {
            SourceItems = new List<FixedAssetOperationItem>();
            DestinationItems = new List<FixedAssetOperationItem>();
        }

        public List<FixedAssetOperationItem> SourceItems { get; private set; }
        public List<FixedAssetOperationItem> DestinationItems { get; private set; }
    }

    public sealed class FixedAssetOperationTransferResult
    {
        public FixedAssetOperationTransferResult()
        {
            // NewOperationNumbers is created here and has a private setter, so results add numbers
            // to this one list, which starts empty.
            NewOperationNumbers = new List<string>();
        }

        public FixedAssetOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedAssetRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }
    }
}
