using System;

using Dorsanex.Data;

namespace BuyAndSale.Data
{
    public class TransferRequestDAL
    {
        /// <summary>
        /// Marks the request as no longer turned into transfers, so transfers can be made from it again.
        /// </summary>
        public static void ReleaseFromTransfer(Guid GTransferRequestID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE tblTransferRequest SET IsTransfer = 0 WHERE GTransferRequestID = @GTransferRequestID";
            cmd.Parameters.AddWithValue("@GTransferRequestID", GTransferRequestID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
