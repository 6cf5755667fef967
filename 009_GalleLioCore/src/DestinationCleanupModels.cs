/*
 * Data carriers for removing already-transferred records from the destination database.
 * DestinationCleanupTarget describes one root row to remove and the options for what else goes
 * with it, and DestinationCleanupResult collects the counts and warnings from a run. Both
 * constructors create empty lists, so a new instance never starts with null collections.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// درخواست حذف عملیات/سند از سیستم مقصد.
    /// </summary>
    public sealed class DestinationCleanupTarget
    {
        /// <summary>
        /// BundleTables and ProtectedTables have public setters, so a caller can still replace
        /// either list after construction, including with null.
        /// </summary>
        public DestinationCleanupTarget()
        {
            BundleTables = new List<string>();
            ProtectedTables = new List<string>();
        }

        public string RootTable { get; set; }
        public string RootIdColumn { get; set; }
        public Guid RootId { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public string DisplayText { get; set; }
        public bool DeleteWholeTableBundle { get; set; }
        public IList<string> BundleTables { get; set; }
        public bool DeleteByYearMonth { get; set; }
        public int FinancialYear { get; set; }
        public int Month { get; set; }
        public bool DeleteAccountingDocumentOnly { get; set; }
        public IList<string> ProtectedTables { get; set; }
    }

    public sealed class DestinationCleanupResult
    {
        public DestinationCleanupResult()
        {
            Warnings = new List<string>();
        }

        public int RequestedCount { get; set; }
        public int DeletedRootCount { get; set; }
        public int DeletedRelatedRowCount { get; set; }
        public int DeletedAccountingDocumentCount { get; set; }
        public int DeletedAccountingDetailRowCount { get; set; }
        /// <summary>
        /// The private setter keeps the list that the constructor created. Code reports warnings by
        /// adding to this list, since it cannot assign a new one.
        /// </summary>
        public List<string> Warnings { get; private set; }
    }
}
