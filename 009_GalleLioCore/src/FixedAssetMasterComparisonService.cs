/*
 * Holds fixed asset master rows for a source-versus-destination comparison, plus the counters
 * reported after a transfer. Each item carries its identity (Kind, TableName, IdColumn, GlobalId),
 * display fields and a ComparisonStatus assigned from outside. CanSelectForTransfer and StatusText
 * are recomputed from that status on every read, so setting the status updates both. The
 * comparison result pairs two lists that start empty, and the transfer result is a set of plain
 * counters filled by the code that runs the transfer.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class FixedAssetMasterItem
    {
        public FixedAssetMasterKind Kind { get; set; }
        /// <summary>
        /// TableName and IdColumn are stored as given strings; nothing in this type checks or uses
        /// them.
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
        /// Only ReadyToTransfer and ExistsDifferent allow selection. Every other status, including
        /// ExistsSame, Conflict and ParentMissingInDestination, gives false.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        /// <summary>
        /// The default branch covers ReadyToTransfer and any status not listed here, so an unlisted
        /// status shows the transferable label.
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

    /// <summary>
    /// Both lists are created in the constructor and cannot be replaced from outside, so callers
    /// fill them instead of assigning them.
    /// </summary>
    public sealed class FixedAssetMasterComparisonResult
    {
        public List<FixedAssetMasterItem> SourceItems { get; private set; }
        public List<FixedAssetMasterItem> DestinationItems { get; private set; }

        public FixedAssetMasterComparisonResult()
        {
            SourceItems = new List<FixedAssetMasterItem>();
            DestinationItems = new List<FixedAssetMasterItem>();
        }
    }

    public sealed class FixedAssetMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ChildInsertedCount { get; set; }
    }
}
