/*
 * Describes what a manual accounting document needs in the destination before it can be
 * transferred, and what a transfer reports. Each dependency item is either a Coding or a SubDetail
 * entity, with an optional conflict flag and message. The plan gathers missing items and free-text
 * conflicts; its derived properties filter those items on every read to give the ids that can
 * still be created. The transfer result counts documents and detail rows and lists the new
 * document numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalleLio.Core
{
    public sealed class ManualDocumentDependencyItem
    {
        public ManualDocumentDependencyType DependencyType { get; set; }
        public Guid EntityId { get; set; }
        public Guid GroupId { get; set; }
        public int GroupTypeCode { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public bool HasConflict { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// Coding gets the accounting-code label; any other dependency type gets the sub-detail
        /// label.
        /// </summary>
        public string TypeTitle
        {
            get { return DependencyType == ManualDocumentDependencyType.Coding ? "کد حسابداری" : "تفصیلی"; }
        }

        /// <summary>
        /// For example, a Coding item with a blank Code, Name "Cash" and a null GroupName gives
        /// "&lt;coding label&gt;: - - Cash". A group suffix in parentheses is added only when
        /// GroupName is not blank.
        /// </summary>
        public string DisplayText
        {
            get
            {
                string value = TypeTitle + ": " + (string.IsNullOrWhiteSpace(Code) ? "-" : Code) + " - " + (Name ?? string.Empty);
                if (!string.IsNullOrWhiteSpace(GroupName))
                    value += " (گروه: " + GroupName + ")";
                return value;
            }
        }
    }

    /// <summary>
    /// Lists are created empty and have private setters. Callers add to them, and the bool and id
    /// properties below are recomputed from them on every access.
    /// </summary>
    public sealed class ManualDocumentDependencyPlan
    {
        public List<ManualDocumentDependencyItem> MissingItems { get; private set; }
        public List<string> ConflictMessages { get; private set; }
        public List<Guid> RequiredDetailGroupIds { get; private set; }

        public ManualDocumentDependencyPlan()
        {
            MissingItems = new List<ManualDocumentDependencyItem>();
            ConflictMessages = new List<string>();
            RequiredDetailGroupIds = new List<Guid>();
        }

        public bool HasMissingDependencies { get { return MissingItems.Count > 0; } }
        /// <summary>
        /// True if either any free-text conflict message exists or any missing item is flagged
        /// HasConflict, so a plan can have conflicts without missing items.
        /// </summary>
        public bool HasConflicts { get { return ConflictMessages.Count > 0 || MissingItems.Any(x => x.HasConflict); } }
        /// <summary>
        /// Conflicting items and Guid.Empty ids are skipped and duplicates are removed. For
        /// example, two Coding items with the same id plus one conflicting Coding give one id. A
        /// new list is built on each read.
        /// </summary>
        public List<Guid> MissingCodingIds { get { return MissingItems.Where(x => x.DependencyType == ManualDocumentDependencyType.Coding && !x.HasConflict).Select(x => x.EntityId).Where(x => x != Guid.Empty).Distinct().ToList(); } }
        /// <summary>
        /// Same filtering as MissingCodingIds, applied to SubDetail items.
        /// </summary>
        public List<Guid> MissingSubDetailIds { get { return MissingItems.Where(x => x.DependencyType == ManualDocumentDependencyType.SubDetail && !x.HasConflict).Select(x => x.EntityId).Where(x => x != Guid.Empty).Distinct().ToList(); } }
    }

    public sealed class ManualDocumentTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public List<string> NewDocumentNumbers { get; private set; }

        public ManualDocumentTransferResult()
        {
            NewDocumentNumbers = new List<string>();
        }
    }
}
