/*
 * Reads and writes the item rows of stock transfers in tblTransferItems. Names fixes the nineteen
 * columns once, and Columns turns it into the column list for the INSERT and both SELECTs.
 * ConvertDataRowToObject reads those columns back by name, so a new column has to be added in
 * three places together: Names, the hand-written VALUES list and the mapper. Each method gets its
 * command from DorsanexConnectionManager.ConfigureCommand with the caller's connection,
 * transaction and database name, then hands the connection back to CloseConnection after running.
 * Both SELECTs end in Read, which turns every row into a model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Inventory.Entity;

using Dorsanex.Data;

namespace Inventory.Data
{
    public class TransferItemsDAL
    {
        /// <summary>
        /// Order matters only for the INSERT, whose VALUES list is written by hand in this same
        /// order, so the two must stay aligned. Readers look columns up by name.
        /// </summary>
        private static readonly string[] Names = { "GTransferItemID", "GTransferID", "GKalaID", "Quantityv1", "QuantityDesc", "UnitPrice", "KalaMojodi", "GKalaSecUnitID",
            "SecUnitQuantity", "TransferItemsDesc", "SefareshNo", "RadyabiNo", "QualityCode", "CenterProjectId1", "CenterProjectId2", "MasrafUnitId", "GCompanyID",
            "GRequestKalaDetailID", "GSaleRequestID" };

        /// <summary>
        /// Puts the prefix before every name, including the first. With "ti." it gives
        /// "ti.GTransferItemID, ti.GTransferID, …, ti.GSaleRequestID"; with an empty prefix it
        /// gives the bare list.
        /// </summary>
        private static string Columns(string prefix)
        {
            return prefix + string.Join(", " + prefix, Names);
        }

        /// <summary>
        /// Inserts the item under a new GUID and returns it.
        /// </summary>
        public static Guid Insert(TransferItemsModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The key is made here rather than in SQL so it can be returned without reading the
            // row back.
            Guid GTransferItemID = Guid.NewGuid();
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "INSERT INTO tblTransferItems (" + Columns("") + @")
VALUES (@GTransferItemID, @GTransferID, @GKalaID, @Quantityv1, @QuantityDesc, @UnitPrice, @KalaMojodi, @GKalaSecUnitID, @SecUnitQuantity,
        @TransferItemsDesc, @SefareshNo, @RadyabiNo, @QualityCode, @CenterProjectId1, @CenterProjectId2, @MasrafUnitId, @GCompanyID, @GRequestKalaDetailID, @GSaleRequestID)";
            cmd.Parameters.AddWithValue("@GTransferItemID", GTransferItemID);
            cmd.Parameters.AddWithValue("@GTransferID", mmdl.GTransferID);
            cmd.Parameters.AddWithValue("@GKalaID", mmdl.GKalaID);
            cmd.Parameters.AddWithValue("@Quantityv1", mmdl.Quantityv1);
            // Keys, amounts and QualityCode go in as they are, while the optional texts and
            // references go through DbValue.From.
            cmd.Parameters.AddWithValue("@QuantityDesc", DbValue.From(mmdl.QuantityDesc));
            cmd.Parameters.AddWithValue("@UnitPrice", mmdl.UnitPrice);
            cmd.Parameters.AddWithValue("@KalaMojodi", mmdl.KalaMojodi);
            cmd.Parameters.AddWithValue("@GKalaSecUnitID", DbValue.From(mmdl.GKalaSecUnitID));
            cmd.Parameters.AddWithValue("@SecUnitQuantity", mmdl.SecUnitQuantity);
            cmd.Parameters.AddWithValue("@TransferItemsDesc", DbValue.From(mmdl.TransferItemsDesc));
            cmd.Parameters.AddWithValue("@SefareshNo", DbValue.From(mmdl.SefareshNo));
            cmd.Parameters.AddWithValue("@RadyabiNo", DbValue.From(mmdl.RadyabiNo));
            cmd.Parameters.AddWithValue("@QualityCode", mmdl.QualityCode);
            cmd.Parameters.AddWithValue("@CenterProjectId1", DbValue.From(mmdl.CenterProjectId1));
            cmd.Parameters.AddWithValue("@CenterProjectId2", DbValue.From(mmdl.CenterProjectId2));
            cmd.Parameters.AddWithValue("@MasrafUnitId", DbValue.From(mmdl.MasrafUnitId));
            cmd.Parameters.AddWithValue("@GCompanyID", DbValue.From(mmdl.GCompanyID));
            cmd.Parameters.AddWithValue("@GRequestKalaDetailID", DbValue.From(mmdl.GRequestKalaDetailID));
            cmd.Parameters.AddWithValue("@GSaleRequestID", DbValue.From(mmdl.GSaleRequestID));
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return GTransferItemID;
        }

        public static void DeleteByGTransferID(Guid GTransferID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Removes every item of the transfer at once; a transfer with no items touches no rows
            // and raises nothing.
            cmd.CommandText = "DELETE FROM tblTransferItems WHERE GTransferID = @GTransferID";
            cmd.Parameters.AddWithValue("@GTransferID", GTransferID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        public static List<TransferItemsModel> SelectByGTransferID(Guid GTransferID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Unit prices come back as stored, unlike in SelectAllByStatement.
            cmd.CommandText = "SELECT " + Columns("") + " FROM tblTransferItems WHERE GTransferID = @GTransferID";
            cmd.Parameters.AddWithValue("@GTransferID", GTransferID);
            return Read(cmd, sqlTran);
        }

        /// <summary>
        /// The items with UnitPrice taken from the kardex: the average cost of the item in the source
        /// warehouse over the stock rows up to the transfer date.
        /// </summary>
        public static List<TransferItemsModel> SelectAllByStatement(Guid GTransferID, string TransferDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Swaps the stored price for the computed one under the same alias, so Read maps it
            // into UnitPrice like any other column. The average is signed receipts minus issues
            // over net quantity, taken from the source warehouse (t.GFromInvID) in the same
            // financial year up to the date, leaving out the transfer's own stock rows. Example: a
            // receipt of 10 units for 1000 and an issue of 4 for 400 give (1000 − 400) / (10 − 4)
            // = 100. Zero net quantity makes NULLIF yield NULL, so the item gets 0; OUTER APPLY
            // keeps items with no stock rows, also at 0.
            cmd.CommandText = "SELECT " + Columns("ti.").Replace("ti.UnitPrice", "ISNULL(k.AvgPrice, 0) AS UnitPrice") + @"
  FROM tblTransferItems ti
 INNER JOIN tblTransfer t ON t.GTransferID = ti.GTransferID
 OUTER APPLY (SELECT SUM(CASE WHEN s.Varede > 0 THEN s.TotalPrice ELSE -s.TotalPrice END) / NULLIF(SUM(s.Varede - s.Sadere), 0) AS AvgPrice
                FROM SanadKala s
               WHERE s.GKalaID = ti.GKalaID AND s.GInvID = t.GFromInvID AND s.FinancialYear = t.FinancialYear
                 AND s.OperDate <= @TransferDate AND s.GOperID <> t.GTransferID) k
 WHERE ti.GTransferID = @GTransferID";
            cmd.Parameters.AddWithValue("@GTransferID", GTransferID);
            cmd.Parameters.AddWithValue("@TransferDate", DbValue.From(TransferDate));
            return Read(cmd, sqlTran);
        }

        private static List<TransferItemsModel> Read(System.Data.SqlClient.SqlCommand cmd, System.Data.SqlClient.SqlTransaction sqlTran)
        {
            // Rows are mapped one by one as they stream; a query with no rows gives an empty list.
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<TransferItemsModel>();
            while (MyReader.Read())
            {
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            // The reader is closed before the connection is handed back, since an open reader
            // keeps the connection busy.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// Looks every column up by name, so any query passed to Read must expose all nineteen
        /// names, aliases included; a missing name makes the reader's indexer throw.
        /// </summary>
        private static TransferItemsModel ConvertDataRowToObject(IDataReader dr)
        {
            TransferItemsModel mmdl = new TransferItemsModel();
            mmdl.GTransferItemID = DbValue.ToGuid(dr["GTransferItemID"]);
            mmdl.GTransferID = DbValue.ToGuid(dr["GTransferID"]);
            mmdl.GKalaID = DbValue.ToGuid(dr["GKalaID"]);
            mmdl.Quantityv1 = DbValue.ToDecimal(dr["Quantityv1"]);
            mmdl.QuantityDesc = DbValue.ToStr(dr["QuantityDesc"]);
            mmdl.UnitPrice = DbValue.ToDecimal(dr["UnitPrice"]);
            mmdl.KalaMojodi = DbValue.ToDecimal(dr["KalaMojodi"]);
            mmdl.GKalaSecUnitID = DbValue.ToGuid(dr["GKalaSecUnitID"]);
            mmdl.SecUnitQuantity = DbValue.ToDecimal(dr["SecUnitQuantity"]);
            mmdl.TransferItemsDesc = DbValue.ToStr(dr["TransferItemsDesc"]);
            mmdl.SefareshNo = DbValue.ToStr(dr["SefareshNo"]);
            mmdl.RadyabiNo = DbValue.ToStr(dr["RadyabiNo"]);
            mmdl.QualityCode = DbValue.ToInt(dr["QualityCode"]);
            mmdl.CenterProjectId1 = DbValue.ToGuid(dr["CenterProjectId1"]);
            mmdl.CenterProjectId2 = DbValue.ToGuid(dr["CenterProjectId2"]);
            mmdl.MasrafUnitId = DbValue.ToGuid(dr["MasrafUnitId"]);
            mmdl.GCompanyID = DbValue.ToGuid(dr["GCompanyID"]);
            mmdl.GRequestKalaDetailID = DbValue.ToGuid(dr["GRequestKalaDetailID"]);
            mmdl.GSaleRequestID = DbValue.ToGuid(dr["GSaleRequestID"]);
            return mmdl;
        }
    }
}
