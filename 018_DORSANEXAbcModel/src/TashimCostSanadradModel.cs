/*
 * Flat record for one voucher line tied to a financial period. It holds Debit and Credit amounts,
 * currency price and rate, and Guid links to the account, voucher, serial and three sub-detail
 * ids, plus creation, tik and tax fields. Nothing here computes or checks values, so any balance
 * between Debit and Credit depends on whoever fills the record.
 */
using System;

namespace DORSANEX.AbcModel
{
    public class TashimCostSanadradModel
    {
        public Guid GTashimCostSanadradID { get; set; }
        public Guid GDoreMaliID { get; set; }//کد دوره مالی جاری
        /// <summary>
        /// An int row number, kept apart from the Guid GSanadradID further down.
        /// </summary>
        public int  SanadradID { get; set; }//ردیف 
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public int AccKind { get; set; }
        public int SerialId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Stored as given alongside GCurrencyTypeID; no amount is derived from price and rate
        /// here.
        /// </summary>
        public decimal CurrencyPrice { get; set; }
        public decimal CurrencyRate { get; set; }
        public Guid GSanadradID { get; set; }//کدینگ ردیف
        public Guid GCompanyID { get; set; }
        public Guid GGSanadradID { get; set; }//کد خلاصه ردیف
        public Guid GAccID { get; set; }
        public Guid GSanadID { get; set; }//کد سند        
        public Guid GSubDetailID { get; set; }
        public Guid GSubDetailID5 { get; set; }
        public Guid GSubDetailID6 { get; set; }
        public Guid GCurrencyTypeID { get; set; }
        public Guid GSerialId { get; set; }//کد سریال
        public Guid GSubDetailIDVAT { get; set; }
        public int MashmolKind { get; set; }
        public int VATKind { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// Unset DateTime fields such as TikDate default to DateTime.MinValue, not null.
        /// </summary>
        public int TikStatus { get; set; }
        public DateTime TikDate { get; set; }
        public string TikRahgiri { get; set; }
        public int ArticleTypeCode { get; set; }//کد نوع حساب جدول
        public bool HasDuplicate { get; set; }
        public string TaxId { get; set; }
        public DateTime TaxIdDateTime { get; set; }
        public Guid TaxIdUserId { get; set; }
        public int SanadNo {get;set;}
        public DateTime SanadDate { get; set; }
       
        /// <summary>
        /// Leaves every member at its default: Guids are Guid.Empty, strings are null, and numbers
        /// and flags are zero or false.
        /// </summary>
        public TashimCostSanadradModel()
        {

        }
    }
}
