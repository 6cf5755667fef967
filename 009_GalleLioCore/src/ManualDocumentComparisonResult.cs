/*
 * Pairs the source and destination lists of manual accounting documents being compared. Both lists
 * start empty and can only be filled, never replaced.
 */
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class ManualDocumentComparisonResult
    {
        public List<ManualAccountingDocumentItem> SourceItems { get; private set; }
        public List<ManualAccountingDocumentItem> DestinationItems { get; private set; }

        public ManualDocumentComparisonResult()
        {
            SourceItems = new List<ManualAccountingDocumentItem>();
            DestinationItems = new List<ManualAccountingDocumentItem>();
        }
    }
}
