using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A template that tells which ledger account and which subsidiary levels an account kind uses,
    /// for each period and center or project.
    /// </summary>
    public class AccKindTemplateModel
    {

        public AccKindTemplateModel()
        {

        }

        public Guid GAccKindTemplateId { get; set; }//کدینگ الگوی حساب ها

        
        public Guid GDoreMaliId { get; set; }//کد دوره مالی

        
        public Guid GCenterProjectId { get; set; }//کد مرکز و پروژه

        public Guid GAccKindId { get; set; }//کد نوع حساب

        public Guid GAccID { get; set; }//کد معین...

        public string AccCode { get; set; }//کد معین

        public string AccName { get; set; }//نام معین

        /// <summary>
        /// Kind flag for level 4; the code given here decides whether TafzilID4 is a fixed value or
        /// is taken from the transaction.
        /// </summary>
        public int Tafzil4Kind { get; set; }//تفضیل4 مورد نظر یا فعال/غیرفعال

        public Guid TafzilID4 { get; set; }//کد تفضیلی4

        public string TafzilID4Code { get; set; }//کد تفضیلی4

        public string TafzilID4Name { get; set; }//نام تفضیلی4

        /// <summary>
        /// Same role as Tafzil4Kind, for level 5.
        /// </summary>
        public int Tafzil5Kind { get; set; }//تفضیل5 مورد نظر یا فعال/غیرفعال

        public Guid TafzilID5 { get; set; }//کد تفضیلی5

        public string TafzilID5Code { get; set; }//کد تفضیلی5

        public string TafzilID5Name { get; set; }//نام تفضیلی5

        /// <summary>
        /// Same role as Tafzil4Kind, for level 6.
        /// </summary>
        public int Tafzil6Kind { get; set; }//تفضیل6 مورد نظر یا فعال/غیرفعال

        public Guid TafzilID6 { get; set; }//کد تفضیلی6

        public string TafzilID6Code { get; set; }//کد تفضیلی6

        public string TafzilID6Name { get; set; }//نام تفضیلی6



    }
}
