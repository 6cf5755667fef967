using DORSANEX.CommonLibrary;
using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// One report row per account coding, center or project, and fiscal period, showing direct,
    /// indirect and allocated-out amounts.
    /// </summary>
    public class ABCTashimReportModel
    {
        /// <summary>
        /// These backing fields are set but never read; the sum properties below always compute
        /// their value from their parts.
        /// </summary>
        private decimal _SumDirectPrice;
        private decimal _SumOtherPrice;
        private decimal _SumAllPrice;
        private decimal _SumTashimToOtherPrice;
        private decimal _RemainAfterTashim;
        public ABCTashimReportModel()
        {

        }


        public Guid GABCTashimReportId { get; set; }//کد 
        public Guid GAccKindCodingID { get; set; }//ردیف   کدینگ نوع حساب  ABC 
        public Guid GDoreMaliID { get; set; }//کد دوره مالی
        public Guid GCenterProjectID { get; set; }//کد پروژه و مرکز
        public string CbCode { get; set; }//کی مرکز کی پروژه
        public string CbName { get; set; }//نام مرکز یا پروژه
        public Guid GAccKindID { get; set; }//کد نوع حساب
        public string AccKindName { get; set; }//نوع حساب
        public int CostKindCode { get; set; }//کد گروه هزینه
        public string CostKindTitle { get; set; }//گروه هزینه
        public int DataResourceCode { get; set; }//کد منبع داده
        public string DataResourceTitle { get; set; }//منبع داده
        public string KolCode { get; set; }//کد کل
        public string KolName { get; set; }//نام کل
        public Guid GAccID { get; set; }//کد معین
        public string AccCode { get; set; }//کد معین
        public string AccName { get; set; }//نام معین
        public Guid GTafzilID { get; set; }//کد تفضیلی4
        public string TafzilCode { get; set; }//تفضیلی ۴
        public string TafzilName { get; set; }//نام تفضیلی ۴
        public Guid GTafzilID5 { get; set; }//کد تفضیلی5
        public string TafzilCode5 { get; set; }//تفضیلی ۵
        public string TafzilName5 { get; set; }//نام تفضیلی ۵
        public Guid GTafzilID6 { get; set; }//کد تفضیلی6
        public string TafzilCode6 { get; set; }//تفضیلی ۶
        public string TafzilName6 { get; set; }//نام تفضیلی ۶


        public decimal DirectPaymentPrice { get; set; }//مستقیم پرداختی     
        public decimal DirectSarbarPrice { get; set; }//مستقیم سربار
        public decimal DirectCostPrice { get; set; }//مستقیم تسویه هزینه 
        /// <summary>
        /// Always the sum of the three direct parts, e.g. cost 100 + payment 50 + overhead 25 gives
        /// 175; an assigned value is not returned.
        /// </summary>
        public decimal SumDirectPrice
        {
            get { return DirectCostPrice + DirectPaymentPrice + DirectSarbarPrice; }
            set { _SumDirectPrice = value; }
        }//جمع مستقیم
        public decimal OtherPaymentPrice { get; set; }//غیر مستقیم پرداختی
        public decimal OtherSarbarPrice { get; set; }//غیر مستقیم سربار
        public decimal OtherCostPrice { get; set; }//غیر مستقیم تسویه
        /// <summary>
        /// Always the sum of the three indirect parts, computed the same way as SumDirectPrice.
        /// </summary>
        public decimal SumOtherPrice
        {
            get { return OtherPaymentPrice + OtherSarbarPrice + OtherCostPrice; }
            set { _SumOtherPrice = value; }
        }//جمع غیرمستقیم
        /// <summary>
        /// Direct plus indirect total, e.g. 175 + 60 gives 235; it depends on both sums above, so
        /// changing a part changes all three.
        /// </summary>
        public decimal SumAllPrice
        {
            get { return SumDirectPrice + SumOtherPrice; }
            set { _SumAllPrice= value; }
        }//جمع کل
        public decimal TashimToOtherPaymentPrice { get; set; }//تاشیر به غیر پرداختی
        public decimal TashimToOtherSarbarPrice { get; set; }//تاشیر به غیر سربار
        public decimal TashimToOtherCostPrice { get; set; }//تاشیر به غیر تسویه
        /// <summary>
        /// Sum of the three amounts allocated out to other centers, e.g. 40 + 10 + 5 gives 55.
        /// </summary>
        public decimal SumTashimToOtherPrice { get {
                return TashimToOtherPaymentPrice + TashimToOtherSarbarPrice + TashimToOtherCostPrice;
            }

            set { _SumTashimToOtherPrice= value; }
        }
        //جمع تاشیر به غیر
        public decimal RemainAfterTashim
        {
            get
            {
                return SumAllPrice - SumTashimToOtherPrice;
            }
            set { _RemainAfterTashim= value; }
        }//مانده بعد تاشیر هزینه مرکز
    }
}
