/*
 * Reads per-account totals from the DimBanks table and turns each row into a ChDimBanks item.
 * GetRemainBanks opens its own connection from CGolobalValue.sqlconectionString, runs one grouped
 * query and maps each result row. ChDimBanks then derives its remaining amount from the two summed
 * values every time it is read.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaraVo.ChartModel
{
    public class ChDimBanks
    {
        public string OperDate { get; set; }
        public string AccountNo { get; set; }
        public string AccountName { get; set; }
        public decimal VaredePrice { get; set; }
        public decimal SaderePrice { get; set; }
        /// <summary>
        /// Computed rather than stored: VaredePrice 1000 and SaderePrice 400 give 600, and the
        /// result follows any later change to either input.
        /// </summary>
        public decimal RemainPrice
        {
            get
            {
                return VaredePrice - SaderePrice; 
            }
        }
    }
    public class ChDimBanksData
    {
        public static List<ChDimBanks> GetRemainBanks()
        {
            // Sums both amounts for each distinct GAccountId, AccountNo and AccountName, so the
            // list holds one item per such group, ordered by AccountNo.
            string str = @"Select GAccountId, AccountNo, AccountName, 
                                    Sum(VaredePrice) as VaredePrice, Sum(SaderePrice) as SaderePrice
                                   From DimBanks
                                   Group By GAccountId, AccountNo, AccountName
                                   Order By AccountNo ";

            List<ChDimBanks> listData = new List<ChDimBanks>();
            using (SqlConnection con = new SqlConnection(CGolobalValue.sqlconectionString))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(str, con))
                {
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ChDimBanks item = new ChDimBanks();
                            item.AccountNo = dr["AccountNo"].ToString();
                            item.AccountName = dr["AccountName"].ToString();
                            item.VaredePrice = decimal.Parse(dr["VaredePrice"].ToString());
                            item.SaderePrice = decimal.Parse(dr["SaderePrice"].ToString());
                            listData.Add(item);
                        }
                    }
                }
            }
            return listData;
        } 
    }
}
