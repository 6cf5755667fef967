/*
 * Adds and removes TakmilDetail rows, which here carry only the GOperID of the document or line
 * they belong to. Both methods run a single statement on the command from ConfigureCommand and end
 * with CloseConnection.
 */
using System;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class TakmilDetailDAL
    {
        public static void Insert(TakmilDetailModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Only GOperID is written from the model; any other TakmilDetail column is left to the
            // table's defaults.
            cmd.CommandText = "INSERT INTO TakmilDetail (GOperID) VALUES (@GOperID)";
            cmd.Parameters.AddWithValue("@GOperID", mmdl.GOperID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Removes the completion detail hung off a document or line.
        /// </summary>
        public static void Delete(Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Every row under the GOperID is removed, so rows from repeated Insert calls go
            // together.
            cmd.CommandText = "DELETE FROM TakmilDetail WHERE GOperID = @GOperID";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
