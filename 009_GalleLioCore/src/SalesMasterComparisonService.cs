/*
 * Holds sales master rows (couriers, settlement elements and branches, selected by
 * SalesMasterKind) for a source/destination comparison, and the counters from a transfer. Each
 * item's selection flag and status label are derived from ComparisonStatus on every read. The
 * comparison result pairs two lists that start empty. The transfer result keeps dependency inserts
 * and updates apart from those of the requested items.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// اطلاعات پایه سیستم فروش: پیک، روش تسویه، شعبه.
    /// </summary>
    public enum SalesMasterKind
    {
        /// <summary>
        /// Explicit values are spaced by ten, so the stored numbers stay stable if the members are
        /// reordered.
        /// </summary>
        Service = 10, // پیک‌ها
        SaleElement = 20, // روش‌ها / سرفصل تسویه فروش
        Branch = 30 // شعبه‌ها
    }

    public sealed class SalesMasterItem
    {
        public SalesMasterKind Kind { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ParentInfo and RelatedInfo are free display strings; this type does not parse them.
        /// </summary>
        public string ParentInfo { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }

        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// True only for ReadyToTransfer and ExistsDifferent, so rows that differ can be chosen to
        /// overwrite the destination. ExistsSame, Conflict and ParentMissingInDestination cannot be
        /// chosen.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        /// <summary>
        /// ReadyToTransfer and any status without its own case fall to the default transferable
        /// label.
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

    public sealed class SalesMasterComparisonResult
    {
        public List<SalesMasterItem> SourceItems { get; private set; }
        public List<SalesMasterItem> DestinationItems { get; private set; }

        public SalesMasterComparisonResult()
        {
            SourceItems = new List<SalesMasterItem>();
            DestinationItems = new List<SalesMasterItem>();
        }
    }

    /// <summary>
    /// Counters start at zero and are set by the transfer code. UpdatedCount and
    /// DependencyUpdatedCount count different things.
    /// </summary>
    public sealed class SalesMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int DependencyUpdatedCount { get; set; }
    }
}
