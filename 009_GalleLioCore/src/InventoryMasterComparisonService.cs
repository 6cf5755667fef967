/*
 * Holds inventory master rows (by Kind) for comparing source and destination, plus the counters
 * from a transfer. Beyond the usual identity and name fields, each item carries parent and related
 * information and two signatures, all assigned from outside. Selection and the status label are
 * derived on every read from ComparisonStatus alone. The comparison result pairs two lists that
 * start empty.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class InventoryMasterItem
    {
        public InventoryMasterKind Kind { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// ParentCode and ParentName are stored display data only; no logic in this type reads
        /// them.
        /// </summary>
        public string ParentCode { get; set; }
        public string ParentName { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }
        /// <summary>
        /// RelatedSignature is a second signature string stored next to DataSignature. This type
        /// only holds it.
        /// </summary>
        public string RelatedSignature { get; set; }

        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// True only for ReadyToTransfer and ExistsDifferent. ExistsSame, Conflict and
        /// ParentMissingInDestination all give false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        /// <summary>
        /// Any status without its own case, including ReadyToTransfer, falls to the default
        /// transferable label.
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

    public sealed class InventoryMasterComparisonResult
    {
        public List<InventoryMasterItem> SourceItems { get; private set; }
        public List<InventoryMasterItem> DestinationItems { get; private set; }

        public InventoryMasterComparisonResult()
        {
            SourceItems = new List<InventoryMasterItem>();
            DestinationItems = new List<InventoryMasterItem>();
        }
    }

    /// <summary>
    /// Dependency counters are separate from InsertedCount and UpdatedCount, which count the
    /// requested items.
    /// </summary>
    public sealed class InventoryMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int DependencyUpdatedCount { get; set; }
    }
}
