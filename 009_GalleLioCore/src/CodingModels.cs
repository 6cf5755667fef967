/*
 * Models for comparing accounting coding accounts between a source and a destination database, and
 * for planning and reporting a transfer of those accounts. Each CodingAccountItem carries a
 * comparison status, and its selectability and display label are both derived from that status.
 * CodingComparisonResult holds the two compared sides. CodingTransferPlan sorts account ids by
 * planned action and collects conflict messages, and CodingTransferResult holds the resulting
 * counts.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class CodingAccountItem
    {
        public Guid GAccId { get; set; }
        public string AccCode { get; set; }
        public string AccName { get; set; }
        public string AccLevel { get; set; }
        public Guid? GParentId { get; set; }
        public string ParentCode { get; set; }
        public string ParentName { get; set; }
        public CodingComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }
        public string DataSignature { get; set; }

        public bool CanSelectForTransfer
        {
            get
            {
                // Only accounts still missing in the destination, or present there with
                // differences, can be selected; identical and conflicting ones cannot.
                return ComparisonStatus == CodingComparisonStatus.ReadyToTransfer ||
                       ComparisonStatus == CodingComparisonStatus.ExistsDifferent;
            }
        }

        public string StatusText
        {
            get
            {
                // Any status not listed here, including ReadyToTransfer, falls to the default
                // "ready to transfer" label.
                switch (ComparisonStatus)
                {
                    case CodingComparisonStatus.ExistsSame: return "موجود و یکسان";
                    case CodingComparisonStatus.ExistsDifferent: return "موجود با اختلاف";
                    case CodingComparisonStatus.Conflict: return "تعارض";
                    default: return "قابل انتقال";
                }
            }
        }
    }

    public sealed class CodingComparisonResult
    {
        /// <summary>
        /// Both lists are created here and have private setters, so the references never change and
        /// are never null; callers fill them in place.
        /// </summary>
        public CodingComparisonResult()
        {
            SourceItems = new List<CodingAccountItem>();
            DestinationItems = new List<CodingAccountItem>();
        }

        public List<CodingAccountItem> SourceItems { get; private set; }
        public List<CodingAccountItem> DestinationItems { get; private set; }
    }

    public sealed class CodingTransferPlan
    {
        public CodingTransferPlan()
        {
            RequestedIds = new List<Guid>();
            AutomaticParentIds = new List<Guid>();
            InsertIds = new List<Guid>();
            UpdateIds = new List<Guid>();
            ExistingSameIds = new List<Guid>();
            ConflictMessages = new List<string>();
        }

        public List<Guid> RequestedIds { get; private set; }
        public List<Guid> AutomaticParentIds { get; private set; }
        public List<Guid> InsertIds { get; private set; }
        public List<Guid> UpdateIds { get; private set; }
        public List<Guid> ExistingSameIds { get; private set; }
        public List<string> ConflictMessages { get; private set; }

        /// <summary>
        /// Becomes true as soon as one conflict message is added; the id lists have no effect on
        /// it.
        /// </summary>
        public bool HasConflicts
        {
            get { return ConflictMessages.Count > 0; }
        }
    }

    public sealed class CodingTransferResult
    {
        public int RequestedCount { get; set; }
        public int AutomaticParentCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
    }
}
