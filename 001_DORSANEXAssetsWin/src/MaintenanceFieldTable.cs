/*
 * Builds the two-column caption/value grid that the maintenance dialogs fill. Create makes an
 * empty docked table, and each Add appends one auto-sized row holding a label and a text box, so
 * rows appear in call order.
 */
using System.Windows.Forms;

namespace DORSANEX.AssetsWin
{
    /// <summary>
    /// Lays out the caption and value rows of the maintenance dialogs.
    /// </summary>
    internal static class MaintenanceFieldTable
    {
        public static TableLayoutPanel Create()
        {
            TableLayoutPanel tbl = new TableLayoutPanel();
            tbl.ColumnCount = 2;
            // Captions get a fixed 130-pixel column, and the value column takes the rest of the
            // width.
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130F));
            tbl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tbl.Dock = DockStyle.Fill;
            // Lets the table scroll when many rows outgrow the dialog.
            tbl.AutoScroll = true;
            tbl.Name = "tbl";
            return tbl;
        }

        /// <summary>
        /// Adds one caption with its value box and returns the box.
        /// </summary>
        public static TextBox Add(TableLayoutPanel tbl, string name, string caption, bool readOnly, bool multiline = false)
        {
            Label lbl = new Label();
            lbl.AutoSize = true;
            lbl.Anchor = AnchorStyles.Right;
            lbl.Text = caption + ":";
            TextBox txt = new TextBox();
            txt.Name = name;
            txt.ReadOnly = readOnly;
            txt.Dock = DockStyle.Fill;
            txt.Multiline = multiline;
            if (multiline) txt.Height = 60;
            // A new table starts with RowCount at 0, so each call grows it by one and fills the
            // new last row. For example, the third Add raises it to 3 and uses row 2.
            tbl.RowCount = tbl.RowCount + 1;
            tbl.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tbl.Controls.Add(lbl, 0, tbl.RowCount - 1);
            tbl.Controls.Add(txt, 1, tbl.RowCount - 1);
            return txt;
        }
    }
}
