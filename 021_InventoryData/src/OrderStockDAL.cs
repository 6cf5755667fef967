using System;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class OrderStockDAL
    {
        /// <summary>
        /// Brings a purchase-return voucher to the items' kardex cost: both sides of the voucher are
        /// scaled from the posted amount to the items' amount, so it stays balanced.
        /// </summary>
        public static void ChangeRetBuySanad(Guid GOrderStockID, decimal MasterQFiPrice, decimal DetailQFiPrice, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            if (MasterQFiPrice == 0) return;
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE sr SET Debit = sr.Debit * @DetailQFiPrice / @MasterQFiPrice, Credit = sr.Credit * @DetailQFiPrice / @MasterQFiPrice
  FROM tblSanadrad sr INNER JOIN tblOrderStock o ON o.GSanadID = sr.GSanadID
 WHERE o.GOrderStockID = @GOrderStockID";
            cmd.Parameters.AddWithValue("@GOrderStockID", GOrderStockID);
            cmd.Parameters.AddWithValue("@MasterQFiPrice", MasterQFiPrice);
            cmd.Parameters.AddWithValue("@DetailQFiPrice", DetailQFiPrice);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
