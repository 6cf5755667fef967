/*
 * Looks up one receipt in tblReceiptStock by its GUID and returns a model holding only its
 * FinalStatusCode.
 */
using System;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class ReceiptStockDAL
    {
        /// <summary>
        /// The receipt, or null when there is none under the GUID.
        /// </summary>
        public static ReceiptStockModel Select(Guid GReceiptStockID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT FinalStatusCode FROM tblReceiptStock WHERE GReceiptStockID = @GReceiptStockID";
            cmd.Parameters.AddWithValue("@GReceiptStockID", GReceiptStockID);
            var MyReader = cmd.ExecuteReader();
            ReceiptStockModel mmdl = null;
            // Only the first row read is used. When none is found, mmdl stays null. In a found
            // model, every member other than FinalStatusCode keeps whatever a new
            // ReceiptStockModel holds.
            if (MyReader.Read())
            {
                mmdl = new ReceiptStockModel();
                mmdl.FinalStatusCode = DbValue.ToInt(MyReader["FinalStatusCode"]);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mmdl;
        }
    }
}
