namespace ObriRo {
    /// <summary>
    /// Values of ImportField.TargetRole: which table of a header-and-lines document a field is written to.
    /// </summary>
    public static class ColumnTargetRole { public const byte Master = 0; public const byte Detail = 1; }
}
namespace Apps.DPI.TorrevanDesigner.Core {
    public static class DocumentTableRole { public const byte Detail = ObriRo.ColumnTargetRole.Detail; }
}
