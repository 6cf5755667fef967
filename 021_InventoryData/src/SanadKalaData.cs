/*
 * Writes, deletes and reprices SanadKala stock rows, where an operation's rows are found by its
 * GOperID together with its OperKind. Each method accepts the same optional connection,
 * transaction and database name, issues its SQL through a command from ConfigureCommand and
 * finishes with CloseConnection. Deleting by transfer request reads tblTransfer, so it has to run
 * while the transfer headers still exist.
 */
using System;
using System.Collections.Generic;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class SanadKalaData
    {
        /// <summary>
        /// Writes the stock rows, each under a new GUID.
        /// </summary>
        public static void InsertSanadKala_Guid(List<SanadKalaEntity> lst, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // There is one INSERT per element, so an empty list writes nothing. The key comes from
            // NEWID() on the server, so callers never learn the new GUIDs, and UnitPrice is not
            // written here.
            foreach (SanadKalaEntity mmdl in lst)
            {
                System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
                cmd.CommandText = @"INSERT INTO SanadKala (GSanadKalaID, FinancialYear, GInvID, GKalaID, OperDate, OperID, GOperID, OperKind, OperNo, Varede, Sadere,
       SecUnitVarede, SecUnitSadere, GKalaSecUnitID, TotalPrice, OtherCost, Descript, SefareshNo, RadyabiNo)
VALUES (NEWID(), @FinancialYear, @GInvID, @GKalaID, @OperDate, @OperID, @GOperID, @OperKind, @OperNo, @Varede, @Sadere,
       @SecUnitVarede, @SecUnitSadere, @GKalaSecUnitID, @TotalPrice, @OtherCost, @Descript, @SefareshNo, @RadyabiNo)";
                cmd.Parameters.AddWithValue("@FinancialYear", mmdl.FinancialYear);
                cmd.Parameters.AddWithValue("@GInvID", mmdl.GInvID);
                cmd.Parameters.AddWithValue("@GKalaID", mmdl.GKalaID);
                // The optional text and id fields go through DbValue.From, while the quantities,
                // prices, year and operation keys are bound as they are.
                cmd.Parameters.AddWithValue("@OperDate", DbValue.From(mmdl.OperDate));
                cmd.Parameters.AddWithValue("@OperID", mmdl.OperID);
                cmd.Parameters.AddWithValue("@GOperID", mmdl.GOperID);
                cmd.Parameters.AddWithValue("@OperKind", mmdl.OperKind);
                cmd.Parameters.AddWithValue("@OperNo", DbValue.From(mmdl.OperNo));
                cmd.Parameters.AddWithValue("@Varede", mmdl.Varede);
                cmd.Parameters.AddWithValue("@Sadere", mmdl.Sadere);
                cmd.Parameters.AddWithValue("@SecUnitVarede", mmdl.SecUnitVarede);
                cmd.Parameters.AddWithValue("@SecUnitSadere", mmdl.SecUnitSadere);
                cmd.Parameters.AddWithValue("@GKalaSecUnitID", DbValue.From(mmdl.GKalaSecUnitID));
                cmd.Parameters.AddWithValue("@TotalPrice", mmdl.TotalPrice);
                cmd.Parameters.AddWithValue("@OtherCost", mmdl.OtherCost);
                cmd.Parameters.AddWithValue("@Descript", DbValue.From(mmdl.Descript));
                cmd.Parameters.AddWithValue("@SefareshNo", DbValue.From(mmdl.SefareshNo));
                cmd.Parameters.AddWithValue("@RadyabiNo", DbValue.From(mmdl.RadyabiNo));
                cmd.ExecuteNonQuery();
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }
        }

        /// <summary>
        /// Removes an operation's stock rows. Both GOperID and OperKind must match, so rows posted
        /// under the same GUID by another kind of operation stay.
        /// </summary>
        public static void DeleteSanadKalaByGOperID(Guid GOperID, int OperKind, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "DELETE FROM SanadKala WHERE GOperID = @GOperID AND OperKind = @OperKind";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Removes the stock rows of every transfer made from the request.
        /// </summary>
        public static void DeleteSanadKalaByTransferRequestID(Guid GTransferRequestID, int OperKind, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The subquery finds the transfers through tblTransfer.GTransferRequestID, so this
            // must run before TransferDAL.DeleteByGTransferRequestID removes those headers;
            // afterwards it would match nothing.
            cmd.CommandText = @"DELETE FROM SanadKala
 WHERE OperKind = @OperKind AND GOperID IN (SELECT GTransferID FROM tblTransfer WHERE GTransferRequestID = @GTransferRequestID)";
            cmd.Parameters.AddWithValue("@GTransferRequestID", GTransferRequestID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Clears the cost of the outgoing stock rows in the range. Transfer issues (kind 134, code 10)
        /// keep theirs unless OrderSadere is set.
        /// </summary>
        public static void DeletePricing(int FinancialYear, string FromDate, string ToDate, bool OrderSadere, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Only rows with Sadere above zero are cleared, so incoming rows keep their cost.
            // FromDate and ToDate are passed as strings, and BETWEEN includes both ends. With
            // OrderSadere false, a row of kind 134 and code 10 keeps its price, while a kind 134
            // row with any other code is cleared.
            cmd.CommandText = @"UPDATE SanadKala SET UnitPrice = 0, TotalPrice = 0
 WHERE FinancialYear = @FinancialYear AND OperDate BETWEEN @FromDate AND @ToDate AND Sadere > 0
   AND (@OrderSadere = 1 OR NOT (OperKind = 134 AND OperKindCode = 10))";
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            cmd.Parameters.AddWithValue("@FromDate", FromDate);
            cmd.Parameters.AddWithValue("@ToDate", ToDate);
            cmd.Parameters.AddWithValue("@OrderSadere", OrderSadere);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Sets every stock row's unit price from its total price and quantity.
        /// </summary>
        public static void UpdateUnitPrice(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Covers every row of every year. The unit price is the total divided by whichever
            // quantity is filled, so TotalPrice 1200 with Sadere 4 gives 300. Rows with both
            // quantities zero are skipped, which avoids a division by zero and leaves their
            // UnitPrice as it was.
            cmd.CommandText = "UPDATE SanadKala SET UnitPrice = TotalPrice / (Varede + Sadere) WHERE Varede + Sadere <> 0";
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
