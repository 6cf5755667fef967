/*
 * Stores and reads transfer headers in tblTransfer. Reads go through SelectWhere, which puts the
 * shared Columns list before a WHERE fragment and maps each row with ConvertDataRowToObject.
 * InsertWithId and Update both bind their values through AddParameters, and the three existence
 * checks share SelectTop. Deletes remove dependent SanadKala and tblTransferItems rows in the same
 * batch, before the header. Every method takes the same optional connection, transaction and
 * database name and ends with CloseConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class TransferDAL
    {
        /// <summary>
        /// SelectWhere reads this list for every query, and each name here must also be read in
        /// ConvertDataRowToObject. A column added to the table means changing this list, the INSERT
        /// and UPDATE texts, AddParameters and ConvertDataRowToObject together. TransferID is
        /// listed here but never written, since the database fills it.
        /// </summary>
        private const string Columns = @"GTransferID, TransferID, TransferNo, TransferDate, RegDate, FinancialYear, GFromInvID, GToInvID, SRFromInv, SRToInv,
       Description, AtfNo, CenterProjectId1, CenterProjectId2, MasrafUnitId, GCompanyID, GTransferRequestID, GSaleRequestID, FinalStatusCode,
       TahvilDate, TahvilTime, TahvilGirande, TahvilDesc, GSanadID, SanadNo, GCreatedBy, CreatedDate, GLastUpDatedBy, LastUpdatedDate, GOkBy, OkDate";

        /// <summary>
        /// Inserts the header with a new GUID and returns it; the transfer's row number is read back
        /// into TransferID.
        /// </summary>
        public static Guid Insert(TransferModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The new GUID is written onto the caller's model before inserting, so the model holds
            // it afterwards as well as the return value.
            mmdl.GTransferID = Guid.NewGuid();
            InsertWithId(mmdl, sqlcon, sqlTran, DatabaseName);
            return mmdl.GTransferID;
        }

        /// <summary>
        /// Inserts the header under the GUID the model already carries.
        /// </summary>
        public static void InsertWithId(TransferModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // OUTPUT inserted.TransferID returns the number the database gave the new row, as the
            // single value ExecuteScalar reads. GTransferID must already be set, since it is bound
            // as given.
            cmd.CommandText = @"INSERT INTO tblTransfer (GTransferID, TransferNo, TransferDate, RegDate, FinancialYear, GFromInvID, GToInvID, SRFromInv, SRToInv,
       Description, AtfNo, CenterProjectId1, CenterProjectId2, MasrafUnitId, GCompanyID, GTransferRequestID, GSaleRequestID, FinalStatusCode,
       TahvilDate, TahvilTime, TahvilGirande, TahvilDesc, GSanadID, SanadNo, GCreatedBy, CreatedDate, GLastUpDatedBy, LastUpdatedDate, GOkBy, OkDate)
OUTPUT inserted.TransferID
VALUES (@GTransferID, @TransferNo, @TransferDate, @RegDate, @FinancialYear, @GFromInvID, @GToInvID, @SRFromInv, @SRToInv,
       @Description, @AtfNo, @CenterProjectId1, @CenterProjectId2, @MasrafUnitId, @GCompanyID, @GTransferRequestID, @GSaleRequestID, @FinalStatusCode,
       @TahvilDate, @TahvilTime, @TahvilGirande, @TahvilDesc, @GSanadID, @SanadNo, @GCreatedBy, @CreatedDate, @GLastUpDatedBy, @LastUpdatedDate, @GOkBy, @OkDate)";
            AddParameters(cmd, mmdl);
            // TransferID is stored on the same model, so after Insert both GTransferID and
            // TransferID are filled.
            mmdl.TransferID = DbValue.ToInt(cmd.ExecuteScalar());
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Rewrites the header from the model, matched by GTransferID. GSanadID, SanadNo,
        /// GCreatedBy, CreatedDate, GOkBy and OkDate are not in the SET list, so their stored
        /// values stay even though AddParameters binds them. Approval fields are changed through
        /// UpdateForOK instead. A GUID that matches no row changes nothing and raises no error.
        /// </summary>
        public static void Update(TransferModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE tblTransfer
   SET TransferNo = @TransferNo, TransferDate = @TransferDate, RegDate = @RegDate, FinancialYear = @FinancialYear, GFromInvID = @GFromInvID,
       GToInvID = @GToInvID, SRFromInv = @SRFromInv, SRToInv = @SRToInv, Description = @Description, AtfNo = @AtfNo,
       CenterProjectId1 = @CenterProjectId1, CenterProjectId2 = @CenterProjectId2, MasrafUnitId = @MasrafUnitId, GCompanyID = @GCompanyID,
       GTransferRequestID = @GTransferRequestID, GSaleRequestID = @GSaleRequestID, FinalStatusCode = @FinalStatusCode,
       TahvilDate = @TahvilDate, TahvilTime = @TahvilTime, TahvilGirande = @TahvilGirande, TahvilDesc = @TahvilDesc,
       GLastUpDatedBy = @GLastUpDatedBy, LastUpdatedDate = @LastUpdatedDate
 WHERE GTransferID = @GTransferID";
            AddParameters(cmd, mmdl);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Removes the transfer, its items and its stock rows of the given operation kind.
        /// </summary>
        public static void Delete(TransferModel mmdl, byte OperKind, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // One batch runs three statements: the stock rows of this transfer with the given
            // OperKind, then its items, then the header. Stock rows posted for the same transfer
            // under another OperKind are not touched.
            cmd.CommandText = @"DELETE FROM SanadKala WHERE GOperID = @GTransferID AND OperKind = @OperKind
DELETE FROM tblTransferItems WHERE GTransferID = @GTransferID
DELETE FROM tblTransfer WHERE GTransferID = @GTransferID";
            // Both values are bound once and used by whichever statements name them. OperKind is a
            // byte here, while SanadKalaData takes an int.
            cmd.Parameters.AddWithValue("@GTransferID", mmdl.GTransferID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Removes every transfer made from the request, with its items.
        /// </summary>
        public static void DeleteByGTransferRequestID(Guid GTransferRequestID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The items are found through the headers, so they are deleted first; with the order
            // swapped, the subquery would find no transfers and the items would stay. Stock rows
            // are not removed here. SanadKalaData.DeleteSanadKalaByTransferRequestID also finds
            // them through tblTransfer, so it has to run before this.
            cmd.CommandText = @"DELETE FROM tblTransferItems WHERE GTransferID IN (SELECT GTransferID FROM tblTransfer WHERE GTransferRequestID = @GTransferRequestID)
DELETE FROM tblTransfer WHERE GTransferRequestID = @GTransferRequestID";
            cmd.Parameters.AddWithValue("@GTransferRequestID", GTransferRequestID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// The next transfer number of the year: one above the highest number used.
        /// </summary>
        public static string GetNextNo(int FinancialYear, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // TransferNo is compared as bigint, so numbers 7, 12 and 9 give 13, where a text
            // maximum would pick 9 and give 10. A year with no transfers gives 1. Every TransferNo
            // of the year must convert to bigint for the query to succeed.
            cmd.CommandText = "SELECT ISNULL(MAX(CONVERT(bigint, TransferNo)), 0) + 1 FROM tblTransfer WHERE FinancialYear = @FinancialYear";
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            // The query always yields one row, because MAX over no rows is NULL and ISNULL makes
            // it 0. ToString turns that bigint into the string returned.
            string no = cmd.ExecuteScalar().ToString();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return no;
        }

        /// <summary>
        /// When no row matches, an empty model is returned rather than null.
        /// </summary>
        public static TransferModel Select(Guid GTransferID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The filter is a fixed fragment and the GUID goes in as a parameter. If several rows
            // matched, the first one read would be returned.
            List<TransferModel> lst = SelectWhere("WHERE GTransferID = @GTransferID", cmd => cmd.Parameters.AddWithValue("@GTransferID", GTransferID), sqlcon, sqlTran, DatabaseName);
            return lst.Count > 0 ? lst[0] : new TransferModel();
        }

        public static List<TransferModel> SelectAll(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // An empty fragment and no parameters give every header of every year and company, in
            // no set order.
            return SelectWhere("", cmd => { }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The transfers of one month of the year, by the month part of TransferDate (yyyy/MM/dd).
        /// </summary>
        public static List<TransferModel> SelectAllByMonth(int FinancialYear, int Month, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Characters 6 and 7 of a yyyy/MM/dd TransferDate are the month digits, and
            // Month.ToString("00") pads to match, so Month 7 is compared as "07" and Month 12 as
            // "12". A date stored in another layout would not match.
            return SelectWhere("WHERE FinancialYear = @FinancialYear AND SUBSTRING(TransferDate, 6, 2) = @Month", cmd =>
            {
                cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
                cmd.Parameters.AddWithValue("@Month", Month.ToString("00"));
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The transfers of the year, newest number first.
        /// </summary>
        public static List<TransferModel> SelectAllByFinancialYear(int FinancialYear, Guid GuCode, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The ORDER BY is part of the fragment because SelectWhere appends the text unchanged
            // after FROM tblTransfer. Ordering is by the database-assigned TransferID, not by
            // TransferNo.
            return SelectWhere("WHERE FinancialYear = @FinancialYear ORDER BY TransferID DESC", cmd => cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear), sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// 1 when some transfer leaves the warehouse, otherwise null.
        /// </summary>
        public static object SelectByGFromInvIDTop(Guid GInvID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            return SelectTop("SELECT TOP 1 1 FROM tblTransfer WHERE GFromInvID = @Id", GInvID, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// 1 when some transfer enters the warehouse, otherwise null.
        /// </summary>
        public static object SelectByGToInvIDTop(Guid GInvID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            return SelectTop("SELECT TOP 1 1 FROM tblTransfer WHERE GToInvID = @Id", GInvID, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// True when transfers were already made from the request.
        /// </summary>
        public static bool SelectByGTransferRequestID(Guid GTransferRequestID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // This is the same lookup as the warehouse checks, turned into a bool by comparing the
            // scalar with null.
            return SelectTop("SELECT TOP 1 1 FROM tblTransfer WHERE GTransferRequestID = @Id", GTransferRequestID, sqlcon, sqlTran, DatabaseName) != null;
        }

        /// <summary>
        /// Sets only the approver, approval date and status code of one transfer; every other
        /// column, including those Update rewrites, stays. GOkBy and OkDate go through DbValue.From
        /// as in AddParameters, while FinalStatusCode is bound as given.
        /// </summary>
        public static void UpdateForOK(Guid GTransferID, Guid GOkBy, string OkDate, int FinalStatusCode, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "UPDATE tblTransfer SET GOkBy = @GOkBy, OkDate = @OkDate, FinalStatusCode = @FinalStatusCode WHERE GTransferID = @GTransferID";
            cmd.Parameters.AddWithValue("@GTransferID", GTransferID);
            cmd.Parameters.AddWithValue("@GOkBy", DbValue.From(GOkBy));
            cmd.Parameters.AddWithValue("@OkDate", DbValue.From(OkDate));
            cmd.Parameters.AddWithValue("@FinalStatusCode", FinalStatusCode);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        private static object SelectTop(string sql, Guid id, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@Id", id);
            object result = cmd.ExecuteScalar();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return result;
        }

        /// <summary>
        /// Builds SELECT with the Columns list FROM tblTransfer, followed by the caller's fragment
        /// joined as raw text. The fragment must carry only fixed SQL and refer to values through
        /// the parameters addParameters adds; an empty fragment selects every row. The reader is
        /// closed before CloseConnection, and the list comes back empty rather than null when
        /// nothing matches.
        /// </summary>
        private static List<TransferModel> SelectWhere(string where, Action<System.Data.SqlClient.SqlCommand> addParameters, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT " + Columns + " FROM tblTransfer " + where;
            addParameters(cmd);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<TransferModel>();
            while (MyReader.Read())
            {
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// Binds every header field for both InsertWithId and Update, so each name here must match
        /// the placeholders those texts use. TransferID is not bound because the database assigns
        /// it. FinancialYear, FinalStatusCode, both warehouse ids and both SR flags are passed as
        /// they are; every other field goes through DbValue.From.
        /// </summary>
        private static void AddParameters(System.Data.SqlClient.SqlCommand cmd, TransferModel mmdl)
        {
            cmd.Parameters.AddWithValue("@GTransferID", mmdl.GTransferID);
            cmd.Parameters.AddWithValue("@TransferNo", DbValue.From(mmdl.TransferNo));
            cmd.Parameters.AddWithValue("@TransferDate", DbValue.From(mmdl.TransferDate));
            cmd.Parameters.AddWithValue("@RegDate", DbValue.From(mmdl.RegDate));
            cmd.Parameters.AddWithValue("@FinancialYear", mmdl.FinancialYear);
            cmd.Parameters.AddWithValue("@GFromInvID", mmdl.GFromInvID);
            cmd.Parameters.AddWithValue("@GToInvID", mmdl.GToInvID);
            cmd.Parameters.AddWithValue("@SRFromInv", mmdl.SRFromInv);
            cmd.Parameters.AddWithValue("@SRToInv", mmdl.SRToInv);
            cmd.Parameters.AddWithValue("@Description", DbValue.From(mmdl.Description));
            cmd.Parameters.AddWithValue("@AtfNo", DbValue.From(mmdl.AtfNo));
            cmd.Parameters.AddWithValue("@CenterProjectId1", DbValue.From(mmdl.CenterProjectId1));
            cmd.Parameters.AddWithValue("@CenterProjectId2", DbValue.From(mmdl.CenterProjectId2));
            cmd.Parameters.AddWithValue("@MasrafUnitId", DbValue.From(mmdl.MasrafUnitId));
            cmd.Parameters.AddWithValue("@GCompanyID", DbValue.From(mmdl.GCompanyID));
            cmd.Parameters.AddWithValue("@GTransferRequestID", DbValue.From(mmdl.GTransferRequestID));
            cmd.Parameters.AddWithValue("@GSaleRequestID", DbValue.From(mmdl.GSaleRequestID));
            cmd.Parameters.AddWithValue("@FinalStatusCode", mmdl.FinalStatusCode);
            cmd.Parameters.AddWithValue("@TahvilDate", DbValue.From(mmdl.TahvilDate));
            cmd.Parameters.AddWithValue("@TahvilTime", DbValue.From(mmdl.TahvilTime));
            cmd.Parameters.AddWithValue("@TahvilGirande", DbValue.From(mmdl.TahvilGirande));
            cmd.Parameters.AddWithValue("@TahvilDesc", DbValue.From(mmdl.TahvilDesc));
            cmd.Parameters.AddWithValue("@GSanadID", DbValue.From(mmdl.GSanadID));
            cmd.Parameters.AddWithValue("@SanadNo", DbValue.From(mmdl.SanadNo));
            cmd.Parameters.AddWithValue("@GCreatedBy", DbValue.From(mmdl.GCreatedBy));
            cmd.Parameters.AddWithValue("@CreatedDate", DbValue.From(mmdl.CreatedDate));
            cmd.Parameters.AddWithValue("@GLastUpDatedBy", DbValue.From(mmdl.GLastUpDatedBy));
            cmd.Parameters.AddWithValue("@LastUpdatedDate", DbValue.From(mmdl.LastUpdatedDate));
            cmd.Parameters.AddWithValue("@GOkBy", DbValue.From(mmdl.GOkBy));
            cmd.Parameters.AddWithValue("@OkDate", DbValue.From(mmdl.OkDate));
        }

        /// <summary>
        /// Reads each field by column name, so every name here must be in Columns; a name absent
        /// from the reader throws IndexOutOfRangeException. Strings, GUIDs, ints and the two SR
        /// flags are each converted through the matching DbValue method.
        /// </summary>
        private static TransferModel ConvertDataRowToObject(IDataReader dr)
        {
            TransferModel mmdl = new TransferModel();
            mmdl.GTransferID = DbValue.ToGuid(dr["GTransferID"]);
            mmdl.TransferID = DbValue.ToInt(dr["TransferID"]);
            mmdl.TransferNo = DbValue.ToStr(dr["TransferNo"]);
            mmdl.TransferDate = DbValue.ToStr(dr["TransferDate"]);
            mmdl.RegDate = DbValue.ToStr(dr["RegDate"]);
            mmdl.FinancialYear = DbValue.ToInt(dr["FinancialYear"]);
            mmdl.GFromInvID = DbValue.ToGuid(dr["GFromInvID"]);
            mmdl.GToInvID = DbValue.ToGuid(dr["GToInvID"]);
            mmdl.SRFromInv = DbValue.ToBool(dr["SRFromInv"]);
            mmdl.SRToInv = DbValue.ToBool(dr["SRToInv"]);
            mmdl.Description = DbValue.ToStr(dr["Description"]);
            mmdl.AtfNo = DbValue.ToStr(dr["AtfNo"]);
            mmdl.CenterProjectId1 = DbValue.ToGuid(dr["CenterProjectId1"]);
            mmdl.CenterProjectId2 = DbValue.ToGuid(dr["CenterProjectId2"]);
            mmdl.MasrafUnitId = DbValue.ToGuid(dr["MasrafUnitId"]);
            mmdl.GCompanyID = DbValue.ToGuid(dr["GCompanyID"]);
            mmdl.GTransferRequestID = DbValue.ToGuid(dr["GTransferRequestID"]);
            mmdl.GSaleRequestID = DbValue.ToGuid(dr["GSaleRequestID"]);
            mmdl.FinalStatusCode = DbValue.ToInt(dr["FinalStatusCode"]);
            mmdl.TahvilDate = DbValue.ToStr(dr["TahvilDate"]);
            mmdl.TahvilTime = DbValue.ToStr(dr["TahvilTime"]);
            mmdl.TahvilGirande = DbValue.ToStr(dr["TahvilGirande"]);
            mmdl.TahvilDesc = DbValue.ToStr(dr["TahvilDesc"]);
            mmdl.GSanadID = DbValue.ToGuid(dr["GSanadID"]);
            mmdl.SanadNo = DbValue.ToStr(dr["SanadNo"]);
            mmdl.GCreatedBy = DbValue.ToGuid(dr["GCreatedBy"]);
            mmdl.CreatedDate = DbValue.ToStr(dr["CreatedDate"]);
            mmdl.GLastUpDatedBy = DbValue.ToGuid(dr["GLastUpDatedBy"]);
            mmdl.LastUpdatedDate = DbValue.ToStr(dr["LastUpdatedDate"]);
            mmdl.GOkBy = DbValue.ToGuid(dr["GOkBy"]);
            mmdl.OkDate = DbValue.ToStr(dr["OkDate"]);
            return mmdl;
        }
    }
}
