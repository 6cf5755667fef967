using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// Maps one ledger account and its subsidiary levels to an ABC account kind for a period and
    /// center or project.
    /// </summary>
    public class ABCAccKindCodingModel
    {
        public ABCAccKindCodingModel()
        {

        }


        /// <summary>
        /// The key that the report models use as GAccKindCodingID.
        /// </summary>
        public Guid GAccKindCodingID { set; get; }//ردیف
        public Guid GDoreMaliID { get; set; } //کد دوره
        public Guid GCenterProjectID { set; get; } //کد مرکز و پروژه
        public Guid GAccKindID { set; get; } //کد نوع حساب
        public string KolCode { set; get; }//کد کل
        public string KolName { set; get; }//نام کل
        public Guid GAccID { set; get; }//کد معین
        public string AccCode { set; get; }//کد معین
        public string AccName { set; get; }//نام معین
        /// <summary>
        /// The level 4 to 6 Guids take part in identifying the coding, so two rows that differ only
        /// in one level are separate codings.
        /// </summary>
        public Guid GTafzilID { set; get; }//کد تفضیلی4
        public string TafzilCode { set; get; }//تفضیلی ۴
        public string TafzilName { set; get; }//نام تفضیلی ۴
        public Guid GTafzilID5 { set; get; }//کد تفضیلی5
        public string TafzilCode5 { set; get; }//تفضیلی ۵
        public string TafzilName5 { set; get; }//نام تفضیلی ۵
        public Guid GTafzilID6 { set; get; }//کد تفضیلی6
        public string TafzilCode6 { set; get; }//تفضیلی ۶
        public string TafzilName6 { set; get; }//نام تفضیلی ۶
        /// <summary>
        /// Opening balance and inflow for the period, in the same units as the report amounts.
        /// </summary>
        public decimal RemainPrice { set; get; }//مانده اول دوره
        public decimal EnterPrice { set; get; }// ورودی دوره 
    }
}
