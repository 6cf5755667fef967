using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A fiscal period; its dates are stored as strings, in whatever calendar format the caller
    /// uses.
    /// </summary>
    public class ABCDoreMaliModel
    {
        public ABCDoreMaliModel()
        {

        }

        public Guid GDoreMaliID { get; set; }//کد دوره مالی.
        public string DoreMaliCode { get; set; }//کد دوره مالی.
        public string DoreMaliName { get; set; }//نام دوره مالی.
        public string FromDate { get; set; }//از تاریخ.
        public string ToDate { get; set; }//تا تاریخ.
        public bool IsActive { get; set; }//فعال/غیر فعال
        /// <summary>
        /// Marks the current period, separate from IsActive, so a period can be active without
        /// being current.
        /// </summary>
        public bool IsJari { get; set; }//آیا جاری است یا نه


    }
}
