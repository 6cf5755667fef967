using System;

namespace ArgessAccModel
{
    /// <summary>
    /// One line of an accounting voucher (tblSanadrad); a line normally has an amount on one side only.
    /// </summary>
    public class SanadradModel
    {
        public Guid GSanadID { get; set; }
        public Guid GAccID { get; set; }
        /// <summary>
        /// Sub-detail levels 4, 5 and 6 of the account.
        /// </summary>
        public Guid GSubDetailID { get; set; }
        public Guid GSubDetailID5 { get; set; }
        public Guid GSubDetailID6 { get; set; }
        public Guid GSerialID { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public int AccKind { get; set; }
        public int PriceType { get; set; }
        public string Description { get; set; }
        public Guid GCurrencyTypeID { get; set; }
        public string CurrencyTypeName { get; set; }
        public decimal CurrencyPrice { get; set; }
        public decimal CurrencyRate { get; set; }
    }
}
