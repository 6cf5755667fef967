// Stands in for the enums of Janus GridEX (Janus.Windows.GridEX) that the program's forms set.
namespace Janus.Windows.GridEX
{
    public enum InheritableBoolean { False, True }

    public enum VisualStyle { Office2007, Office2010 }

    public enum HideSelection { Highlight }

    /// <summary>SingleSelection lets one row be selected; MultipleSelection lets several.</summary>
    public enum SelectionMode { SingleSelection, MultipleSelection }

    /// <summary>None shows no filter box; Automatic filters as the user types; Manual filters on Enter.</summary>
    public enum FilterMode { None, Automatic, Manual }

    public enum FilterConditionOperator { Contains }

    public enum TextAlignment { Center }

    /// <summary>What the row headers show: both write the row's 1-based position.</summary>
    public enum RowHeaderContent { Position, RowIndex }

    /// <summary>TextBox edits as text; NoEdit makes the column read-only; CheckBox and Combo edit with those controls.</summary>
    public enum EditType { TextBox, NoEdit, CheckBox, Combo }

    public enum ColumnType { Text, CheckBox }

    public enum RowType { Record }
}
