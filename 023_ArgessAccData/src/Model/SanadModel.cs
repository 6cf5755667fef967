/*
 * Holds one accounting voucher in memory: its header fields, the operation that posted it, who
 * created, changed and approved it, and its lines in lstSanadrad.
 */
using System;
using System.Collections.Generic;

namespace ArgessAccModel
{
    /// <summary>
    /// An accounting voucher (tblSanad) with its lines.
    /// </summary>
    public class SanadModel
    {
        public int SanadID { get; set; }
        /// <summary>
        /// Lines point back to their voucher through this GUID, as SanadradModel.GSanadID and the
        /// tblSanadrad joins on GSanadID show.
        /// </summary>
        public Guid GSanadID { get; set; }
        public string SanadNo { get; set; }
        public string SanadDate { get; set; }
        public string SanadDesc { get; set; }
        public int FinancialYear { get; set; }
        /// <summary>
        /// The operation that posted the voucher: its kind, GUID and number.
        /// </summary>
        public int OperKind { get; set; }
        public Guid GOperID { get; set; }
        public string OperNo { get; set; }
        public string Status { get; set; }
        public int Count { get; set; }
        public Guid CreatedBy { get; set; }
        public string CreatedDate { get; set; }
        public Guid LastUpdatedBy { get; set; }
        public string LastUpdatedDate { get; set; }
        public Guid OkBy { get; set; }
        public string OkDate { get; set; }
        public List<SanadradModel> lstSanadrad { get; set; }

        public SanadModel()
        {
            // Starts the line list empty, so lines can be added without a null check; the public
            // setter can still replace it with null.
            lstSanadrad = new List<SanadradModel>();
        }
    }
}
