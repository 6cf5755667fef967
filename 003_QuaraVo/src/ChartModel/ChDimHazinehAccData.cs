/*
 * Builds chart data from tblSanadrad rows whose tblCoding entry has TaraznameId 7, joined to their
 * tblSanad header. Each of the two static methods opens its own connection from
 * CGolobalValue.sqlconectionString, runs one aggregate query and maps every result row into a
 * ChDimHazinehAcc. Each method fills only the fields its query returns and leaves the rest at
 * their defaults. Remain is always the debit total minus the credit total for a group, and the
 * methods share no state and need no call order.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaraVo.ChartModel
{
    public class ChDimHazinehAcc
    {
        public string OperDate { get; set; }
        public string AccNo { get; set; }
        public string AccName { get; set; }
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Remain { get; set; }
    }
    public class ChDimHazinehAccData
    {
        public static List<ChDimHazinehAcc> GetHazinehRemainByMonth()
        {
            // Groups by the first seven characters of SanadDate across all financial years. Top 12
            // with the descending order keeps the twelve greatest prefixes, so the list comes back
            // in descending string order of OperDate.
            string str = @"Select Top 12 Sum(sr.Debit) - Sum(sr.Credit) as Remain, 
                                         Substring(s.SanadDate , 1 , 7) as OperDate
                                        From tblSanad s Inner Join 
                                        tblSanadrad sr On s.GSanadID = sr.GSanadID Inner Join 
                                        tblCoding c On c.GAccID = sr.GAccID
                                        Where c.TaraznameId = 7
                                        Group By Substring(s.SanadDate , 1 , 7)
                                        Order By OperDate Desc ";

            List<ChDimHazinehAcc> listData = new List<ChDimHazinehAcc>();
            using (SqlConnection con = new SqlConnection(CGolobalValue.sqlconectionString))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(str, con))
                {
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ChDimHazinehAcc item = new ChDimHazinehAcc();
                            item.OperDate = dr["OperDate"].ToString();
                            // Remain arrives already netted by the query: debit sums of 500 and
                            // credit sums of 200 in one group give 300.
                            item.Remain = decimal.Parse(dr["Remain"].ToString());
                            listData.Add(item);
                        }
                    }
                }
            }
            return listData;
        }


        public static List<ChDimHazinehAcc> GetHazinehRemainByAccCode()
        {
            // Unlike the query above, this one limits rows to the year in CGolobalValue.year and
            // groups by account. Top 12 after ordering by AccCode keeps the twelve lowest codes,
            // not the twelve largest balances.
            string str = @"Select Top 12 Sum(sr.Debit) - Sum(sr.Credit) as Remain,
                                         AccCode , AccName
                                        From tblSanad s Inner Join 
                                        tblSanadrad sr On s.GSanadID = sr.GSanadID Inner Join 
                                        tblCoding c On c.GAccID = sr.GAccID
                                        Where s.FinancialYear = @Year And c.TaraznameId = 7
                                        Group By AccCode , AccName
                                        Order By AccCode ";

            List<ChDimHazinehAcc> listData = new List<ChDimHazinehAcc>();
            using (SqlConnection con = new SqlConnection(CGolobalValue.sqlconectionString))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(str, con))
                {
                    cmd.Parameters.AddWithValue("@Year", CGolobalValue.year);
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ChDimHazinehAcc item = new ChDimHazinehAcc();
                            item.AccNo = dr["AccCode"].ToString();
                            item.AccName = dr["AccName"].ToString();
                            item.Remain = decimal.Parse(dr["Remain"].ToString());
                            listData.Add(item);
                        }
                    }
                }
            }
            return listData;
        }
    }
}
