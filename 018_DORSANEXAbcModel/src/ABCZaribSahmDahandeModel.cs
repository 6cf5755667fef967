using System;

namespace DORSANEX.AbcModel
{
    /// <summary>
    /// A center or project that gives out shares, with the basis, its priority and how much is used
    /// or left.
    /// </summary>
    public class ABCZaribSahmDahandeModel
    {
        public ABCZaribSahmDahandeModel()
        {

        }



        public Guid ABCZaribSahmDahandeId { get; set; }//کد 

        public Guid GDoreMaliID { get; set; }//کد دوره مالی            
        /// <summary>
        /// Priority among the share-giving rows of a period.
        /// </summary>
        public int Olaviat { get; set; }//اولویت
        public Guid GCbId { get; set; }//کد مرکزکی پروژه
        public string CbCode { get; set; }//کد مرکزکی پروژه
        public string CbName { get; set; }//نام مرکزکی پروژه        
        public int AccKindCode { get; set; }//کد نوع حساب
        public string AccKindName { get; set; }//نام نوع حساب
        public int CostKindCode { get; set; }//کد گروه هزینه
        public string CostKindName { get; set; }//نام گروه هزینه
        public Guid GTashimMabnaID { get; set; }//کد مبنای تشیهم
        public string TashimMabnaName { get; set; }//نام مبنای تشیهم
        /// <summary>
        /// The used share as a percent, e.g. 25 means a quarter; the remainder is kept as an
        /// amount, not a percent.
        /// </summary>
        public decimal UsedPercent { get; set; }// مصرف شده به درصد
        public decimal Remain { get; set; }//مانده به مبلغ 


    }
}
