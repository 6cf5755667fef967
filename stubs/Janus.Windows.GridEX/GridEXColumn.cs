// Stands in for Janus GridEX's GridEXColumn and its value list (Janus.Windows.GridEX). Each
// setting is passed on to the grid column that shows it.
using System.ComponentModel;
using System.Windows.Forms;

namespace Janus.Windows.GridEX
{
    public class GridEXColumn
    {
        private string caption;
        private int width = 100;
        private bool visible = true;
        private string formatString = string.Empty;
        private EditType editType;
        private ColumnType columnType;
        private bool hasValueList;
        private bool allowSort = true;

        /// <summary>
        /// This stub's constructor is internal, so columns come only from a layout string or
        /// RetrieveStructure. Janus GridEX's GridEXColumn also has public constructors.
        /// </summary>
        internal GridEXColumn(string key, string dataMember)
        {
            Key = key;
            DataMember = dataMember;
            caption = key;
            ValueList = new GridEXValueListItemCollection();
        }

        internal GridEXTable Table { get; set; }
        internal DataGridViewColumn View { get; set; }
        internal string DataMember { get; }

        public string Key { get; }

        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public int Width { get { return width; } set { width = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public string FormatString { get { return formatString; } set { formatString = value ?? string.Empty; Changed(); } }
        public EditType EditType { get { return editType; } set { editType = value; Changed(); } }
        public ColumnType ColumnType { get { return columnType; } set { columnType = value; Changed(); } }
        public bool HasValueList { get { return hasValueList; } set { hasValueList = value; Changed(); } }
        public bool AllowSort { get { return allowSort; } set { allowSort = value; Changed(); } }

        /// <summary>Value and text pairs; a column with HasValueList shows the text of each cell's value.</summary>
        public GridEXValueListItemCollection ValueList { get; }

        private void Changed()
        {
            if (Table != null && Table.Grid != null) Table.Grid.ApplyColumn(this);
        }
    }

    public class GridEXValueListItem
    {
        internal GridEXValueListItem(object value, string text)
        {
            Value = value;
            Text = text;
        }

        public object Value { get; }
        public string Text { get; }
    }

    public class GridEXValueListItemCollection
    {
        internal BindingList<GridEXValueListItem> Items { get; } = new BindingList<GridEXValueListItem>();

        public void Add(object value, string text)
        {
            Items.Add(new GridEXValueListItem(value, text));
        }
    }
}
