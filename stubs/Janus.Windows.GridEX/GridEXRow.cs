// Stands in for Janus GridEX's GridEXRow, GridEXFormatStyle, the FormattingRow event arguments and
// the visual-style areas (Janus.Windows.GridEX).
using System;
using System.Drawing;

namespace Janus.Windows.GridEX
{
    public class GridEXRow
    {
        internal GridEXRow(object dataRow)
        {
            DataRow = dataRow;
        }

        public RowType RowType { get { return RowType.Record; } }

        /// <summary>The bound item shown by the row (a DataRowView for a DataTable source).</summary>
        public object DataRow { get; }

        /// <summary>Set by a FormattingRow handler to colour this row.</summary>
        public GridEXFormatStyle RowStyle { get; } = new GridEXFormatStyle();
    }

    public class GridEXFormatStyle
    {
        private Color backColor = Color.Empty;
        private Color backColorGradient = Color.Empty;
        private TextAlignment? textAlignment;

        internal event EventHandler Changed;

        public Color BackColor { get { return backColor; } set { backColor = value; OnChanged(); } }
        public Color BackColorGradient { get { return backColorGradient; } set { backColorGradient = value; OnChanged(); } }
        public TextAlignment? TextAlignment { get { return textAlignment; } set { textAlignment = value; OnChanged(); } }

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RowLoadEventArgs : EventArgs
    {
        internal RowLoadEventArgs(GridEXRow row)
        {
            Row = row;
        }

        public GridEXRow Row { get; }
    }

    public delegate void RowLoadEventHandler(object sender, RowLoadEventArgs e);

    public class GridEXVisualStyleAreas
    {
        public VisualStyle HeadersStyle { get; set; }
        public VisualStyle ScrollBarsStyle { get; set; }
    }
}
