// Stands in for Janus GridEX's GridEXLayout (Janus.Windows.GridEX): the saved column layout a form
// hands to GridEX.DesignTimeLayout.
//
// LayoutString format (XML; every attribute but Key may be left out):
//
//   <GridEXLayoutData>
//     <RootTable>
//       <Column Key="Code" DataMember="Code" Caption="کد" Width="80" Visible="True"
//               FormatString="" EditType="NoEdit" ColumnType="Text" AllowSort="True" />
//       ...
//     </RootTable>
//   </GridEXLayoutData>
//
// Key       names the column (RootTable.Columns[Key]).
// DataMember the property or data column the cells show; defaults to Key.
// Caption   header text; defaults to Key.          Width  pixels; defaults to 100.
// Visible / AllowSort  True or False; default True.
// FormatString  .NET format applied to the values (e.g. N0, P0, yyyy/MM/dd).
// EditType  TextBox (default), NoEdit, CheckBox or Combo.
// ColumnType  Text (default) or CheckBox.
// Columns appear in the order written. An empty LayoutString means no layout.
using System;
using System.Globalization;
using System.Xml.Linq;

namespace Janus.Windows.GridEX
{
    public class GridEXLayout
    {
        public string LayoutString { get; set; }

        internal GridEXTable CreateTable(GridEX grid)
        {
            if (string.IsNullOrWhiteSpace(LayoutString)) return null;
            XElement root = XDocument.Parse(LayoutString).Root;
            XElement table = root.Name.LocalName == "RootTable" ? root : root.Element("RootTable");
            GridEXTable result = new GridEXTable(grid);
            if (table == null) return result;
            foreach (XElement e in table.Descendants("Column"))
            {
                string key = (string)e.Attribute("Key");
                if (string.IsNullOrEmpty(key)) throw new FormatException("A layout column has no Key.");
                GridEXColumn column = new GridEXColumn(key, (string)e.Attribute("DataMember") ?? key);
                column.Caption = (string)e.Attribute("Caption") ?? key;
                column.Width = e.Attribute("Width") == null ? 100 : int.Parse((string)e.Attribute("Width"), CultureInfo.InvariantCulture);
                column.Visible = Flag(e, "Visible");
                column.AllowSort = Flag(e, "AllowSort");
                column.FormatString = (string)e.Attribute("FormatString") ?? string.Empty;
                if (e.Attribute("EditType") != null) column.EditType = (EditType)Enum.Parse(typeof(EditType), (string)e.Attribute("EditType"), true);
                if (e.Attribute("ColumnType") != null) column.ColumnType = (ColumnType)Enum.Parse(typeof(ColumnType), (string)e.Attribute("ColumnType"), true);
                result.Columns.Add(column);
            }
            return result;
        }

        private static bool Flag(XElement e, string name)
        {
            XAttribute a = e.Attribute(name);
            return a == null || bool.Parse(a.Value);
        }
    }
}
