// Stands in for Janus GridEX's GridEXTable and its column collection (Janus.Windows.GridEX).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Janus.Windows.GridEX
{
    /// <summary>
    /// Add sets each column's Table to this table; the string indexer matches keys by exact,
    /// case-sensitive ordinal comparison.
    /// </summary>
    public class GridEXTable
    {
        internal GridEXTable(GridEX grid)
        {
            Grid = grid;
            Columns = new GridEXColumnCollection(this);
        }

        internal GridEX Grid { get; }

        public GridEXColumnCollection Columns { get; }
    }

    public class GridEXColumnCollection : IEnumerable<GridEXColumn>
    {
        private readonly List<GridEXColumn> items = new List<GridEXColumn>();
        private readonly GridEXTable table;

        internal GridEXColumnCollection(GridEXTable table)
        {
            this.table = table;
        }

        /// <summary>The column with this key, or null when the table has none.</summary>
        public GridEXColumn this[string key]
        {
            get { return items.Find(c => string.Equals(c.Key, key, StringComparison.Ordinal)); }
        }

        internal void Add(GridEXColumn column)
        {
            column.Table = table;
            items.Add(column);
        }

        public IEnumerator<GridEXColumn> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
