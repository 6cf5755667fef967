/*
 * Keeps the Serial table in step with an operation. DeleteByOperation removes what a GOperID and
 * OperKind pair posted, and InsertByKalaSerial adds one movement per KalaSerialModel under that
 * pair. Inserting never replaces rows, so reposting an operation's serials means calling the
 * delete with the same pair first.
 */
using System;
using System.Collections.Generic;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class SerialDAL
    {
        /// <summary>
        /// Removes the serial movements an operation posted.
        /// </summary>
        public static void DeleteByOperation(Guid GOperID, int OperKind, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Both GOperID and OperKind must match, which is the same pair InsertByKalaSerial
            // stamps on every row it writes.
            cmd.CommandText = "DELETE FROM Serial WHERE GOperID = @GOperID AND OperKind = @OperKind";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Writes one serial movement per serial, each under the given operation.
        /// </summary>
        public static void InsertByKalaSerial(List<KalaSerialModel> lst, int OperKind, Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // There is one INSERT per element, so an empty list writes nothing. Each row's key
            // comes from NEWID() on the server.
            foreach (KalaSerialModel mmdl in lst)
            {
                System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
                cmd.CommandText = @"INSERT INTO Serial (GSerialId, GKalaSerialID, GKalaID, GInvID, GOperID, OperKind, Varede, Sadere)
VALUES (NEWID(), @GKalaSerialID, @GKalaID, @GInvID, @GOperID, @OperKind, @Varede, @Sadere)";
                cmd.Parameters.AddWithValue("@GKalaSerialID", mmdl.GKalaSerialID);
                cmd.Parameters.AddWithValue("@GKalaID", mmdl.GKalaID);
                cmd.Parameters.AddWithValue("@GInvID", mmdl.GInvID);
                // The operation keys come from the arguments, not from the element, so every row
                // of one call carries the same GOperID and OperKind. The item, warehouse and
                // quantities come from each serial.
                cmd.Parameters.AddWithValue("@GOperID", GOperID);
                cmd.Parameters.AddWithValue("@OperKind", OperKind);
                cmd.Parameters.AddWithValue("@Varede", mmdl.Varede);
                cmd.Parameters.AddWithValue("@Sadere", mmdl.Sadere);
                cmd.ExecuteNonQuery();
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }
        }
    }
}
