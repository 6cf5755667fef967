using System;

namespace Inventory.Data
{
    /// <summary>
    /// Converts between model values and column values: an empty GUID is stored as NULL and NULL
    /// reads back as the type's default.
    /// </summary>
    internal static class DbValue
    {
        public static object From(Guid value)
        {
            return value == Guid.Empty ? (object)DBNull.Value : value;
        }

        public static object From(string value)
        {
            return (object)value ?? "";
        }

        public static Guid ToGuid(object value)
        {
            return value == null || value == DBNull.Value ? Guid.Empty : new Guid(value.ToString());
        }

        public static string ToStr(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public static decimal ToDecimal(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }

        public static int ToInt(object value)
        {
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public static bool ToBool(object value)
        {
            return value != null && value != DBNull.Value && Convert.ToBoolean(value);
        }
    }
}
