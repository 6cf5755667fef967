using System;
using System.Globalization;
using System.Windows.Forms;
using Janus.Windows.GridEX;

namespace DORSANEX.CommonLibrary
{
    /// <summary>
    /// Session values and helpers shared by the windows.
    /// </summary>
    public static class AHelper
    {
        private static readonly PersianCalendar Persian = new PersianCalendar();

        /// <summary>
        /// The signed-in user's key (CGolobalValue.GuCode reads this).
        /// </summary>
        public static Guid GuCode;

        /// <summary>
        /// The financial year (CGolobalValue.year reads this).
        /// </summary>
        public static int FinancialYear;

        public static Aplus SystemType;

        /// <summary>
        /// The Persian (solar hijri) date of d as yyyy/MM/dd; a date before the calendar's first day
        /// (such as DateTime.MinValue) gives that first day.
        /// </summary>
        public static string ToShamsi(DateTime d)
        {
            if (d < Persian.MinSupportedDateTime) d = Persian.MinSupportedDateTime;
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}/{1:00}/{2:00}",
                Persian.GetYear(d), Persian.GetMonth(d), Persian.GetDayOfMonth(d));
        }

        /// <summary>
        /// Lays a grid out right to left with Persian texts for its record counter and filter box.
        /// </summary>
        public static void FarsiBuilts(GridEX grid)
        {
            grid.RightToLeft = RightToLeft.Yes;
            grid.RecordNavigatorText = "ردیف {0} از {1}";
            grid.FilterRowText = "فیلتر:";
        }
    }
}
