/*
 * Recomputes tblInvKala.Amount for each distinct item and warehouse pair in a list of stock rows,
 * with one UPDATE per pair.
 */
using System;
using System.Collections.Generic;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class KalaOrderPointDAL
    {
        /// <summary>
        /// Refreshes the stock on hand of each item and warehouse the rows touch from the kardex of
        /// the rows' year.
        /// </summary>
        public static void UpdateFromSanadKala(List<SanadKalaEntity> lst, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            HashSet<string> done = new HashSet<string>();
            foreach (SanadKalaEntity mmdl in lst)
            {
                // HashSet.Add returns false for a pair already seen, so five rows over two pairs
                // run only two updates.
                if (!done.Add(mmdl.GKalaID + "|" + mmdl.GInvID)) continue;
                System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
                // Amount becomes total in minus total out over the matching SanadKala rows: rows
                // of 10 in, 3 out and 2 out give 5, and no rows give 0 through ISNULL. A
                // tblInvKala row that does not exist is not created.
                cmd.CommandText = @"UPDATE tblInvKala
   SET Amount = (SELECT ISNULL(SUM(Varede - Sadere), 0) FROM SanadKala
                  WHERE GKalaID = @GKalaID AND GInvID = @GInvID AND FinancialYear = @FinancialYear)
 WHERE GKalaID = @GKalaID AND GInvID = @GInvID AND FinancialYear = @FinancialYear";
                cmd.Parameters.AddWithValue("@GKalaID", mmdl.GKalaID);
                cmd.Parameters.AddWithValue("@GInvID", mmdl.GInvID);
                cmd.Parameters.AddWithValue("@FinancialYear", mmdl.FinancialYear);
                cmd.ExecuteNonQuery();
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }
        }
    }
}
