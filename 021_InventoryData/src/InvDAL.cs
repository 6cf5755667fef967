/*
 * Reads warehouse rows from tblInv into InvModel objects, one per row, for callers that need each
 * warehouse's posting accounts. The query, the reader loop and the closing steps all run on the
 * command that ConfigureCommand builds from the optional connection, transaction and database
 * name.
 */
using System;
using System.Collections.Generic;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class InvDAL
    {
        /// <summary>
        /// The warehouses of the company with their stock and shortage accounts; an empty company
        /// gives every warehouse.
        /// </summary>
        public static List<InvModel> SelectAll(Guid GCompanyID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"SELECT GInvID, GAccID, GTafzilID, GTafzilID5, GTafzilID6, GKasrAccID, GKasrTafzilID, GKasrTafzilID5, GKasrTafzilID6
  FROM tblInv WHERE @GCompanyID = '00000000-0000-0000-0000-000000000000' OR GCompanyID = @GCompanyID";
            cmd.Parameters.AddWithValue("@GCompanyID", GCompanyID);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<InvModel>();
            while (MyReader.Read())
            {
                // Each model carries two parallel sets of ids. One is GAccID with its GTafzilID,
                // GTafzilID5 and GTafzilID6, the other is the same four under the Kasr prefix.
                // Every column is converted through DbValue.ToGuid.
                InvModel mmdl = new InvModel();
                mmdl.GInvID = DbValue.ToGuid(MyReader["GInvID"]);
                mmdl.GAccID = DbValue.ToGuid(MyReader["GAccID"]);
                mmdl.GTafzilID = DbValue.ToGuid(MyReader["GTafzilID"]);
                mmdl.GTafzilID5 = DbValue.ToGuid(MyReader["GTafzilID5"]);
                mmdl.GTafzilID6 = DbValue.ToGuid(MyReader["GTafzilID6"]);
                mmdl.GKasrAccID = DbValue.ToGuid(MyReader["GKasrAccID"]);
                mmdl.GKasrTafzilID = DbValue.ToGuid(MyReader["GKasrTafzilID"]);
                mmdl.GKasrTafzilID5 = DbValue.ToGuid(MyReader["GKasrTafzilID5"]);
                mmdl.GKasrTafzilID6 = DbValue.ToGuid(MyReader["GKasrTafzilID6"]);
                mylist.Add(mmdl);
            }
            // The reader is closed before CloseConnection is handed the command's connection
            // together with sqlTran.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }
    }
}
