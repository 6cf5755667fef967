/*
 * Keeps the service cost lines attached to a stock transfer in tblTransferService. Insert adds one
 * line, DeleteByTransferId clears all lines of a transfer and SelectAllByTransferId reads them
 * back as models. Each line carries a unit price, a quantity and the debit and credit accounts,
 * with their sub-details, that the cost posts to. Every method gets its command from
 * DorsanexConnectionManager.ConfigureCommand with the caller's connection, transaction and
 * database name, and hands the connection back through CloseConnection once the statement has run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class TransferServiceDAL
    {
        public static void Insert(TransferServiceModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The row key comes from NEWID() in SQL, so the method has nothing to return and the
            // caller never learns the key. References pass through DbValue.From, while the price
            // and quantity go in as they are.
            cmd.CommandText = @"INSERT INTO tblTransferService (GTransferServiceID, GTransferId, UnitPrice, Quantity, Description, GDebitAccID, GDebitSubDetailID,
       GDebitSubDetailID5, GDebitSubDetailID6, GCreditAccID, GPeymankarID, GCreditSubDetailID5, GCreditSubDetailID6)
VALUES (NEWID(), @GTransferId, @UnitPrice, @Quantity, @Description, @GDebitAccID, @GDebitSubDetailID,
       @GDebitSubDetailID5, @GDebitSubDetailID6, @GCreditAccID, @GPeymankarID, @GCreditSubDetailID5, @GCreditSubDetailID6)";
            cmd.Parameters.AddWithValue("@GTransferId", mmdl.GTransferId);
            cmd.Parameters.AddWithValue("@UnitPrice", mmdl.UnitPrice);
            cmd.Parameters.AddWithValue("@Quantity", mmdl.Quantity);
            cmd.Parameters.AddWithValue("@Description", DbValue.From(mmdl.Description));
            cmd.Parameters.AddWithValue("@GDebitAccID", DbValue.From(mmdl.GDebitAccID));
            cmd.Parameters.AddWithValue("@GDebitSubDetailID", DbValue.From(mmdl.GDebitSubDetailID));
            cmd.Parameters.AddWithValue("@GDebitSubDetailID5", DbValue.From(mmdl.GDebitSubDetailID5));
            cmd.Parameters.AddWithValue("@GDebitSubDetailID6", DbValue.From(mmdl.GDebitSubDetailID6));
            cmd.Parameters.AddWithValue("@GCreditAccID", DbValue.From(mmdl.GCreditAccID));
            cmd.Parameters.AddWithValue("@GPeymankarID", DbValue.From(mmdl.GPeymankarID));
            cmd.Parameters.AddWithValue("@GCreditSubDetailID5", DbValue.From(mmdl.GCreditSubDetailID5));
            cmd.Parameters.AddWithValue("@GCreditSubDetailID6", DbValue.From(mmdl.GCreditSubDetailID6));
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        public static void DeleteByTransferId(Guid GTransferId, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Removes all lines of the transfer at once; if it has none, no rows are touched and
            // no error is raised.
            cmd.CommandText = "DELETE FROM tblTransferService WHERE GTransferId = @GTransferId";
            cmd.Parameters.AddWithValue("@GTransferId", GTransferId);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        public static List<TransferServiceModel> SelectAllByTransferId(Guid GTransferId, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // GTransferServiceID is not among the selected columns, so the returned models keep
            // the default value for it; every other inserted field is read back.
            cmd.CommandText = @"SELECT GTransferId, UnitPrice, Quantity, Description, GDebitAccID, GDebitSubDetailID, GDebitSubDetailID5, GDebitSubDetailID6,
       GCreditAccID, GPeymankarID, GCreditSubDetailID5, GCreditSubDetailID6
  FROM tblTransferService WHERE GTransferId = @GTransferId";
            cmd.Parameters.AddWithValue("@GTransferId", GTransferId);
            // Each row becomes a model filled field by field through the DbValue converters; a
            // query with no rows gives an empty list.
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<TransferServiceModel>();
            while (MyReader.Read())
            {
                TransferServiceModel mmdl = new TransferServiceModel();
                mmdl.GTransferId = DbValue.ToGuid(MyReader["GTransferId"]);
                mmdl.UnitPrice = DbValue.ToDecimal(MyReader["UnitPrice"]);
                mmdl.Quantity = DbValue.ToDecimal(MyReader["Quantity"]);
                mmdl.Description = DbValue.ToStr(MyReader["Description"]);
                mmdl.GDebitAccID = DbValue.ToGuid(MyReader["GDebitAccID"]);
                mmdl.GDebitSubDetailID = DbValue.ToGuid(MyReader["GDebitSubDetailID"]);
                mmdl.GDebitSubDetailID5 = DbValue.ToGuid(MyReader["GDebitSubDetailID5"]);
                mmdl.GDebitSubDetailID6 = DbValue.ToGuid(MyReader["GDebitSubDetailID6"]);
                mmdl.GCreditAccID = DbValue.ToGuid(MyReader["GCreditAccID"]);
                mmdl.GPeymankarID = DbValue.ToGuid(MyReader["GPeymankarID"]);
                mmdl.GCreditSubDetailID5 = DbValue.ToGuid(MyReader["GCreditSubDetailID5"]);
                mmdl.GCreditSubDetailID6 = DbValue.ToGuid(MyReader["GCreditSubDetailID6"]);
                mylist.Add(mmdl);
            }
            // The reader closes before the connection is handed back, since an open reader keeps
            // the connection busy.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }
    }
}
