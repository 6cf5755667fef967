/*
 * Plain data record for one direct coefficient entry in a financial period. It carries priority,
 * center, account kind, cost kind and basis fields, and owns a list of detail rows. There is no
 * logic beyond creating that list.
 */
using System;
using System.Collections.Generic;

namespace DORSANEX.AbcModel
{
    public class ABCDirectZaribSahmGiriModel
    {

        public ABCDirectZaribSahmGiriModel()
        {
            // The list is created here, so callers can add detail rows without a null check.
            // DetailCount below is a separate settable int and is not derived from this list's
            // Count.
            LstABCDirectZaribSahmGiriDetail = new List<ABCDirectZaribSahmGiriDetailModel>();
        }

        public Guid ABCDirectZaribSahmGiriId { get; set; }
        public Guid ABCZaribSahmDahandeId { get; set; }
        public Guid GDoreMaliID { get; set; }
        public int Olaviat { get; set; }
        public Guid GCbId { get; set; }
        public string CbCode { get; set; }
        public string CbName { get; set; }
        public int AccKindCode { get; set; }
        public string AccKindName { get; set; }
        public int CostKindCode { get; set; }

        public string CostKindName { get; set; }
        public Guid GTashimMabnaID { get; set; }
        public string TashimMabnaName { get; set; }
        public int ExecuteCode { get; set; }
        public bool Executable { get; set; }
        public int DetailCount { get; set; }

        public List<ABCDirectZaribSahmGiriDetailModel> LstABCDirectZaribSahmGiriDetail { get; set; }


    }
}
