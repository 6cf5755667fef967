/*
 * Holds treasury master rows (cash boxes, current accounts, check books, Tankhah and card readers,
 * selected by TreasuryMasterKind) for comparing source and destination, and the counts from a
 * transfer. As with the other master items, selection and the status label come from
 * ComparisonStatus on each read. The comparison result pairs two lists that start empty. The
 * transfer result adds ChildInsertedCount next to the dependency counters.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// اطلاعات پایه خزانه:
    /// صندوق‌ها، حساب‌های جاری، دسته‌چک‌ها، تنخواه‌گردانها، بارخوان.
    /// </summary>
    public enum TreasuryMasterKind
    {
        /// <summary>
        /// Values are explicit and spaced by ten, so each kind keeps its number regardless of
        /// member order.
        /// </summary>
        Cash = 10,        // صندوق‌ها
        CurrentAccount = 20, // حساب‌های جاری
        CheckBook = 30,      // دسته‌چک‌ها
        Tankhah = 40,         // تنخواه‌گردانها
        CardReader = 50       // بارخوان
    }

    public sealed class TreasuryMasterItem
    {
        public TreasuryMasterKind Kind { get; set; }
        /// <summary>
        /// TableName and IdColumn are carried as plain strings for the code that uses the item;
        /// this type only stores them.
        /// </summary>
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
        /// True only for ReadyToTransfer or ExistsDifferent. ExistsSame, Conflict and
        /// ParentMissingInDestination give false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        /// <summary>
        /// The default case covers ReadyToTransfer and any unlisted status.
        /// </summary>
        public string StatusText
        {
            get
            {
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
        public List<TreasuryMasterItem> SourceItems { get; private set; }
        public List<TreasuryMasterItem> DestinationItems { get; private set; }

        public TreasuryMasterComparisonResult()
        {
            SourceItems = new List<TreasuryMasterItem>();
            DestinationItems = new List<TreasuryMasterItem>();
        }
    }

    /// <summary>
    /// Counters default to zero. ChildInsertedCount is counted separately from InsertedCount and
    /// the dependency counters.
    /// </summary>
    public sealed class TreasuryMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int DependencyUpdatedCount { get; set; }
        public int ChildInsertedCount { get; set; }
    }
}
