/*
 * Reads one user's main-page rows from the MainPage table and turns each into a MainPageModel.
 * SelectAll gets its command from DorsanexConnectionManager, passing on the optional connection,
 * transaction and database name. It reads the result row by row through ConvertDataRowToObject,
 * closes the reader, and hands the connection back to DorsanexConnectionManager.CloseConnection
 * together with the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SecretariatModel;

using Dorsanex.Data;

namespace SecretariatDAL
{
    public class MainPageDAL
    {
        /// <summary>
        /// Returns the main-page items of one user in their order.
        /// </summary>
        public static List<MainPageModel> SelectAll(Guid GUserID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The caller's connection and transaction go to the manager so the query can run
            // inside a caller's open transaction; the manager decides what happens when they are
            // left null.
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"SELECT        GMainPageID, GUserID, Title, Description, OrderNo, CreatedBy, CreatedDate, LastUpdatedBy, LastUpdatedDate
FROM            MainPage
WHERE GUserID = @GUserID
ORDER BY OrderNo";
            // The user id is sent as a parameter, not written into the SQL text. A user with no
            // rows gets an empty list, not null.
            cmd.Parameters.AddWithValue("@GUserID", GUserID);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<MainPageModel>();
            while (MyReader.Read())
            {
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            MyReader.Close();
            // This runs only after the reader is closed. The transaction is passed along so the
            // manager can treat a caller-owned connection differently.
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }

        /// <summary>
        /// NULL columns are left at the model's defaults.
        /// </summary>
        private static MainPageModel ConvertDataRowToObject(IDataReader dr)
        {
            MainPageModel mmdl = new MainPageModel();

            // Each value is parsed from its string form. On NULL the property keeps its default:
            // Guid.Empty for ids, 0 for OrderNo, DateTime.MinValue for the dates.
            if (dr["GMainPageID"] != System.DBNull.Value) mmdl.GMainPageID = Guid.Parse(dr["GMainPageID"].ToString());
            if (dr["GUserID"] != System.DBNull.Value) mmdl.GUserID = Guid.Parse(dr["GUserID"].ToString());

            // Title and Description have no NULL check; DBNull.ToString() gives String.Empty, so a
            // NULL column becomes an empty string, never null.
            mmdl.Title = dr["Title"].ToString();
            mmdl.Description = dr["Description"].ToString();

            if (dr["OrderNo"] != System.DBNull.Value) mmdl.OrderNo = int.Parse(dr["OrderNo"].ToString());

            if (dr["CreatedDate"] != System.DBNull.Value) mmdl.CreatedDate = DateTime.Parse(dr["CreatedDate"].ToString());
            if (dr["CreatedBy"] != System.DBNull.Value) mmdl.CreatedBy = Guid.Parse(dr["CreatedBy"].ToString());
            if (dr["LastUpdatedDate"] != System.DBNull.Value) mmdl.LastUpdatedDate = DateTime.Parse(dr["LastUpdatedDate"].ToString());
            if (dr["LastUpdatedBy"] != System.DBNull.Value) mmdl.LastUpdatedBy = Guid.Parse(dr["LastUpdatedBy"].ToString());

            return mmdl;
        }
    }
}
