using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// Fiscal-period balance row for one account coding, with opening balance and period inflow.
    /// </summary>
    public class ABCDoreMaliReportModel
    {
        public ABCDoreMaliReportModel()
        {

        }



        public Guid GABCDoreMaliReportId { set; get; }//ردیف

        /// <summary>
        /// Refers to the ABCAccKindCodingModel row this report row is taken from.
        /// </summary>
        public Guid GAccKindCodingID { set; get; }//ردیف کدینگ
        public Guid GDoreMaliID { get; set; } //کد دوره مالی
        public Guid GCenterProjectID { set; get; } //کد مرکز و پروژه

        public Guid GAccKindID { set; get; } //کد نوع حساب
        public string KolCode { set; get; }//کد کل
        public string KolName { set; get; }//نام کل
        public Guid GAccID { set; get; }//کد معین
        public string AccCode { set; get; }//کد معین
        public string AccName { set; get; }//نام معین
        /// <summary>
        /// Subsidiary levels 4, 5 and 6 each carry a Guid plus a code and name; a level that is not
        /// used holds Guid.Empty.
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
        /// Opening balance and period inflow are kept apart; any total is left to the consumer.
        /// </summary>
        public decimal RemainPrice { set; get; }//مانده اول دوره
        public decimal EnterPrice { set; get; }// ورودی دوره 
    }
}
