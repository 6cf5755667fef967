namespace Torrevan.NTSW
{
    /// <summary>
    /// The column counts noted here must match ColumnCount and RowValues.
    /// </summary>
    public enum ExportKind
    {
        /// <summary>خرده‌فروش جزء، ۱۳ ستون اکسل</summary>
        Retail = 0,

        /// <summary>مالکیت و حمل‌ونقل، ۲۰ ستون اکسل</summary>
        Ownership = 1,

        /// <summary>تولید، ۵ ستون اکسل</summary>
        Production = 2
    }
}
