/*
 * Writes accounting vouchers (tblSanad) and their lines (tblSanadrad), checks a voucher's accounts
 * and merges its lines. Insert saves the header in one batch that either updates an existing
 * voucher and drops its lines or creates a numbered new one. It then writes the lines one command
 * at a time under the GUID that batch returns. Delete clears the lines and the header,
 * CheckCredSanad validates the lines' accounts against tblCoding, and ConvertTajmieSanadByGuid
 * runs a stored procedure on a saved voucher. Every command comes from
 * DorsanexConnectionManager.ConfigureCommand, and its connection is handed back through
 * CloseConnection after each statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ArgessAccModel;

using Dorsanex.Data;

namespace ArgessAccData
{
    public class SanadData
    {
        /// <summary>
        /// Saves the voucher and its lines and returns its GUID. A voucher that already exists keeps
        /// its number and has its lines replaced; a new one takes the next number of its year.
        /// </summary>
        public static Guid Insert(SanadModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The update branch leaves SanadNo, FinancialYear, the creator and the approval stamps
            // as stored. The insert branch numbers per financial year from the highest numeric
            // SanadNo: if 41 is the highest, the new voucher is 42, and a year with no vouchers
            // starts at 1. CONVERT(bigint, …) needs every SanadNo of that year to be numeric.
            cmd.CommandText = @"IF @GSanadID <> '00000000-0000-0000-0000-000000000000' AND EXISTS (SELECT 1 FROM tblSanad WHERE GSanadID = @GSanadID)
BEGIN
    UPDATE tblSanad
       SET SanadDate = @SanadDate, SanadDesc = @SanadDesc, OperKind = @OperKind, GOperID = @GOperID, OperNo = @OperNo,
           Status = @Status, LastUpdatedBy = @LastUpdatedBy, LastUpdatedDate = @LastUpdatedDate
     WHERE GSanadID = @GSanadID
    DELETE FROM tblSanadrad WHERE GSanadID = @GSanadID
END
ELSE
BEGIN
    IF @GSanadID = '00000000-0000-0000-0000-000000000000' SET @GSanadID = NEWID()
    SELECT @SanadNo = CONVERT(nvarchar(20), ISNULL(MAX(CONVERT(bigint, SanadNo)), 0) + 1) FROM tblSanad WHERE FinancialYear = @FinancialYear
    INSERT INTO tblSanad (GSanadID, SanadNo, SanadDate, SanadDesc, FinancialYear, OperKind, GOperID, OperNo, Status,
                          CreatedBy, CreatedDate, LastUpdatedBy, LastUpdatedDate, OkBy, OkDate)
    VALUES (@GSanadID, @SanadNo, @SanadDate, @SanadDesc, @FinancialYear, @OperKind, @GOperID, @OperNo, @Status,
            @CreatedBy, @CreatedDate, @LastUpdatedBy, @LastUpdatedDate, @OkBy, @OkDate)
END
SELECT @GSanadID";
            cmd.Parameters.AddWithValue("@GSanadID", mmdl.GSanadID);
            // Sized explicitly because the insert branch overwrites it with the new number inside
            // the batch.
            cmd.Parameters.Add("@SanadNo", SqlDbType.NVarChar, 20).Value = (object)mmdl.SanadNo ?? "";
            // Missing texts are stored as empty strings.
            cmd.Parameters.AddWithValue("@SanadDate", (object)mmdl.SanadDate ?? "");
            cmd.Parameters.AddWithValue("@SanadDesc", (object)mmdl.SanadDesc ?? "");
            cmd.Parameters.AddWithValue("@FinancialYear", mmdl.FinancialYear);
            cmd.Parameters.AddWithValue("@OperKind", mmdl.OperKind);
            cmd.Parameters.AddWithValue("@GOperID", mmdl.GOperID);
            cmd.Parameters.AddWithValue("@OperNo", (object)mmdl.OperNo ?? "");
            cmd.Parameters.AddWithValue("@Status", (object)mmdl.Status ?? "");
            cmd.Parameters.AddWithValue("@CreatedBy", mmdl.CreatedBy);
            cmd.Parameters.AddWithValue("@CreatedDate", (object)mmdl.CreatedDate ?? "");
            cmd.Parameters.AddWithValue("@LastUpdatedBy", mmdl.LastUpdatedBy);
            cmd.Parameters.AddWithValue("@LastUpdatedDate", (object)mmdl.LastUpdatedDate ?? "");
            cmd.Parameters.AddWithValue("@OkBy", mmdl.OkBy);
            cmd.Parameters.AddWithValue("@OkDate", (object)mmdl.OkDate ?? "");
            // The batch's final SELECT returns the voucher's GUID: either the one passed in, or
            // the fresh NEWID() when the insert branch replaced an empty one.
            Guid GSanadID = (Guid)cmd.ExecuteScalar();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            // Line numbers restart from 1 in list order on every save, which fits the update
            // branch having removed the old lines; three lines get SanadradID 1, 2 and 3.
            int row = 0;
            foreach (SanadradModel line in mmdl.lstSanadrad)
            {
                row++;
                // Each line gets its own command from ConfigureCommand and hands its connection
                // back after running.
                cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
                // PriceType and CurrencyTypeName from the model are not written.
                cmd.CommandText = @"INSERT INTO tblSanadrad (GSanadradID, GSanadID, SanadradID, GAccID, GSubDetailID, GSubDetailID5, GSubDetailID6, GSerialId,
                         Debit, Credit, AccKind, Description, GCurrencyTypeID, CurrencyPrice, CurrencyRate)
VALUES (NEWID(), @GSanadID, @SanadradID, @GAccID, @GSubDetailID, @GSubDetailID5, @GSubDetailID6, @GSerialId,
        @Debit, @Credit, @AccKind, @Description, @GCurrencyTypeID, @CurrencyPrice, @CurrencyRate)";
                cmd.Parameters.AddWithValue("@GSanadID", GSanadID);
                cmd.Parameters.AddWithValue("@SanadradID", row);
                cmd.Parameters.AddWithValue("@GAccID", line.GAccID);
                cmd.Parameters.AddWithValue("@GSubDetailID", line.GSubDetailID);
                cmd.Parameters.AddWithValue("@GSubDetailID5", line.GSubDetailID5);
                cmd.Parameters.AddWithValue("@GSubDetailID6", line.GSubDetailID6);
                cmd.Parameters.AddWithValue("@GSerialId", line.GSerialID);
                cmd.Parameters.AddWithValue("@Debit", line.Debit);
                cmd.Parameters.AddWithValue("@Credit", line.Credit);
                cmd.Parameters.AddWithValue("@AccKind", line.AccKind);
                cmd.Parameters.AddWithValue("@Description", (object)line.Description ?? "");
                cmd.Parameters.AddWithValue("@GCurrencyTypeID", line.GCurrencyTypeID);
                cmd.Parameters.AddWithValue("@CurrencyPrice", line.CurrencyPrice);
                cmd.Parameters.AddWithValue("@CurrencyRate", line.CurrencyRate);
                cmd.ExecuteNonQuery();
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }
            return GSanadID;
        }

        /// <summary>
        /// Removes the voucher and its lines; an empty GUID removes nothing. The remover is stamped on
        /// the voucher before it goes.
        /// </summary>
        public static void Delete(Guid GSanadID, Guid GuCode, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The stamp runs first so it lands on the row before removal, and the lines go before
            // their header. A GUID with no voucher affects no rows and raises nothing.
            cmd.CommandText = @"UPDATE tblSanad SET LastUpdatedBy = @GuCode WHERE GSanadID = @GSanadID
DELETE FROM tblSanadrad WHERE GSanadID = @GSanadID
DELETE FROM tblSanad WHERE GSanadID = @GSanadID";
            cmd.Parameters.AddWithValue("@GSanadID", GSanadID);
            cmd.Parameters.AddWithValue("@GuCode", GuCode);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Check kind 1: every line must carry an account that exists in the chart of accounts
        /// (tblCoding). A failing voucher throws with the lines' descriptions.
        /// </summary>
        public static void CheckCredSanad(SanadModel mmdl, int CheckKind, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Any other check kind returns without checking.
            if (CheckKind != 1) return;
            List<string> errors = new List<string>();
            // Caches accounts already found, so each distinct valid account is queried only once.
            // Missing accounts aren't cached, so every line using one is listed. Example: lines A,
            // A, B, with A valid and B missing, run two queries and report B's description.
            HashSet<Guid> known = new HashSet<Guid>();
            foreach (SanadradModel line in mmdl.lstSanadrad)
            {
                // A line with an empty account fails without a query.
                if (line.GAccID == Guid.Empty)
                {
                    errors.Add(line.Description);
                    continue;
                }
                if (known.Contains(line.GAccID)) continue;
                System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
                cmd.CommandText = "SELECT COUNT(*) FROM tblCoding WHERE GAccID = @GAccID";
                cmd.Parameters.AddWithValue("@GAccID", line.GAccID);
                int found = Convert.ToInt32(cmd.ExecuteScalar());
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
                if (found > 0) known.Add(line.GAccID);
                else errors.Add(line.Description);
            }
            // Throws only after every line has been checked, with one failing description per line
            // of the message.
            if (errors.Count > 0)
                throw new Exception("حساب ردیف های زیر در کدینگ حسابداری تعریف نشده است:" + "\r\n" + string.Join("\r\n", errors));
        }

        /// <summary>
        /// Merges the voucher's lines by account and sub-details through usp_ConvertTajmieSanadByGuid.
        /// </summary>
        public static void ConvertTajmieSanadByGuid(Guid GSanadID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "usp_ConvertTajmieSanadByGuid";
            // Makes the name run as a procedure, with @GSanadID bound as its parameter.
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@GSanadID", GSanadID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
