using System;
using DORSANEX.CommonLibrary;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// Result of running one calculation step in a fiscal period, with audit data.
    /// </summary>
    public class CalculateTashimDetailModel
    {
        public Guid GCalculateTashimDetailID { get; set; }//کد جدول جزئیات مراحل محاسبه برای مرجع مرکز و کد تشیهم روش تاشیم نوع تاشیم و...
        public Guid GCalculateTashimID { get; set; }//کد مرحله محاسبه در جدول مرجع مراحل محاسبه تاشیم
        public Guid GDoreMaliID { get; set; }//کد دوره مالی جاری
        /// <summary>
        /// Set once the step's transactions have been calculated.
        /// </summary>
        public bool CheckBox { get; set; }//فعال بودن مرحله مورد نظر-بعد از محاسبه ترنزکشن ها تگ آن می خورد
        public int OrderNo { get; set; }//ترتیب نمایش مرحله
        /// <summary>
        /// Holds either a row count or the reason the step did not run.
        /// </summary>
        public string ResultDesc { get; set; }//نتیجه اجرای فرآیند(تعداد یا علت عدم اجرای مرحله)
        public string CalculateTypeCode { get; set; }//کد مرحله مورد نظر از مرجع مراحل محاسبه
        public string CalculateTypeTitle { get; set; }//شرح مرحله مورد نظر از مرجع مراحل محاسبه
        public Guid CreatedBy { get; set; }//کد ثبت کننده رکورد مورد نظر...
        public string CreatedByName { get; set; }//نام ثبت کننده رکورد مورد نظر
        public DateTime CreatedDate { get; set; }//زمان ثبت رکورد مورد نظر
        /// <summary>
        /// Converted on every read from CreatedDate; a DateTime.MinValue left at its default is
        /// converted too.
        /// </summary>
        public string CreatedDateShamsi { get { return AHelper.ToShamsi(CreatedDate); } }//زمان ثبت رکورد مورد نظر
        public Guid LastUpdatedBy { get; set; }//کد آخرین ویرایش کننده رکورد
        public string LastUpdatedByName { get; set; }//نام آخرین ویرایش کننده رکورد
        public DateTime LastUpdatedDate { get; set; }//زمان آخرین ویرایش رکورد
        /// <summary>
        /// Same conversion as CreatedDateShamsi, done from LastUpdatedDate.
        /// </summary>
        public string LastUpdateedDateShamsi { get { return AHelper.ToShamsi(LastUpdatedDate); } }//زمان آخرین ویرایش رکورد
        public CalculateTashimDetailModel()
        {

        }

    }
}
