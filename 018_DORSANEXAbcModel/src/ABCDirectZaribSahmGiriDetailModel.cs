/*
 * Plain data row under a direct coefficient record, pairing one center's id, code and name with a
 * coefficient and a percentage value.
 */
using System;

namespace DORSANEX.AbcModel
{
    public class ABCDirectZaribSahmGiriDetailModel
    {

        public ABCDirectZaribSahmGiriDetailModel()
        {

        }

        public Guid ABCDirectZaribSahmGiriDetailId { get; set; }
        /// <summary>
        /// Parent record id, matching ABCDirectZaribSahmGiriId on the record whose detail list
        /// holds this row.
        /// </summary>
        public Guid ABCDirectZaribSahmGiriId { get; set; }
        public Guid GCbId { get; set; }
        public string KindName { get; set; }
        public string CbCode { get; set; }
        public string CbName { get; set; }
        public decimal Zarib { get; set; }

        public decimal ZaribPercent { get; set; }



    }
}
