/*
 * Reports the counts from one context sync: rows read from the source, how many were inserted and
 * how many updated, plus the sync time.
 */
using System;

namespace Torrevan.Agent.Model
{
    public sealed class ContextSyncResult
    {
        public int SourceCount { get; set; }

        public int InsertedCount { get; set; }

        public int UpdatedCount { get; set; }

        public DateTime SyncDateUtc { get; set; }
    }
}
