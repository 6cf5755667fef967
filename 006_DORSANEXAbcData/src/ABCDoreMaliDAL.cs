/*
 * Reads and writes rows of ABCDoreMali, one row per fiscal period, with one static method per SQL
 * statement. Every method gets its command from ConfigureCommand with the optional connection,
 * transaction and database name, runs a single statement, then hands the command's connection and
 * the transaction to CloseConnection. Every read maps rows through ConvertDataRowToObject. A
 * lookup that finds nothing returns a fresh model instead of null, and Insert creates the key
 * itself rather than taking it from the model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORSANEX.AbcModel;

using Dorsanex.Data;

namespace DORSANEX.AbcData
{
    public class ABCDoreMaliDAL
    {
        /// <summary>
        /// Returns every fiscal period, ordered by code.
        /// </summary>
        public static List<ABCDoreMaliModel> SelectAll(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // There is no WHERE clause, so every period is returned, sorted by DoreMaliCode in the
            // column's own order.
            cmd.CommandText = "SELECT        GDoreMaliID, DoreMaliCode, DoreMaliName, FromDate, ToDate, IsActive, IsJari\nFROM            ABCDoreMali ORDER BY DoreMaliCode";

            // Each row is mapped as it is read. The reader is closed before CloseConnection, so no
            // reader is still open on the connection when it is handed back.
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<ABCDoreMaliModel>();
            while (MyReader.Read())
            {
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }
        /// <summary>
        /// When no row matches, an empty model is returned rather than null.
        /// </summary>
        public static ABCDoreMaliModel Select(Guid GDoreMaliID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT        GDoreMaliID, DoreMaliCode, DoreMaliName, FromDate, ToDate, IsActive, IsJari\nFROM            ABCDoreMali" +
    " WHERE GDoreMaliID = @GDoreMaliID";
            // Parameterised on the id; only the first matching row, if any, is mapped.
            cmd.Parameters.AddWithValue("@GDoreMaliID", GDoreMaliID);
            var MyReader = cmd.ExecuteReader();
            // Starts as a fresh model, so a missing id yields that model rather than null. Callers
            // must inspect its fields to tell the two cases apart.
            var mylist = new ABCDoreMaliModel();
            if (MyReader.Read())
            {
                mylist = ConvertDataRowToObject(MyReader);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }
        /// <summary>
        /// The current period: active and marked current. When none is, an empty model is returned.
        /// </summary>
        public static ABCDoreMaliModel SelectJariActive(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // When several periods are both current and active, TOP (1) with the descending sort
            // picks the one with the greatest DoreMaliCode.
            cmd.CommandText = "SELECT TOP (1) GDoreMaliID, DoreMaliCode, DoreMaliName, FromDate, ToDate, IsActive, IsJari\nFROM            ABCDoreMali" +
    " WHERE IsJari = 1 AND IsActive = 1 ORDER BY DoreMaliCode DESC";
            var MyReader = cmd.ExecuteReader();
            var mylist = new ABCDoreMaliModel();
            if (MyReader.Read())
            {
                mylist = ConvertDataRowToObject(MyReader);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }
        /// <summary>
        /// One more than the largest all-digit code; 1 when there is none.
        /// </summary>
        public static string GetNextCode(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Only codes made entirely of digits and 1 to 18 characters long are counted, which
            // keeps the bigint cast in range. For example, codes 7, 12 and A3 give a MAX of 12 and
            // a result of 13, and 0012 counts as 12. With no qualifying code, ISNULL turns the
            // missing maximum into 0, giving 1.
            cmd.CommandText = @"SELECT ISNULL(MAX(CASE WHEN DoreMaliCode NOT LIKE '%[^0-9]%' AND LEN(DoreMaliCode) BETWEEN 1 AND 18 THEN CAST(DoreMaliCode AS bigint) END), 0) + 1
FROM [dbo].[ABCDoreMali]";
            // The scalar is a bigint and is returned as its decimal text, for example "13".
            string code = cmd.ExecuteScalar().ToString();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return code;
        }

        /// <summary>
        /// Text columns use ToString, so a NULL becomes an empty string. The flags and the id are
        /// set only when not NULL and otherwise keep the model's defaults.
        /// </summary>
        private static ABCDoreMaliModel ConvertDataRowToObject(IDataReader dr)
        {
            ABCDoreMaliModel mmdl = new ABCDoreMaliModel();

            mmdl.DoreMaliCode = dr["DoreMaliCode"].ToString();
            mmdl.DoreMaliName = dr["DoreMaliName"].ToString();
            // The dates are carried as text, in whatever form the column's value prints to.
            mmdl.FromDate = dr["FromDate"].ToString();
            mmdl.ToDate = dr["ToDate"].ToString();

            // bool.Parse accepts the True or False text that a bit column's bool prints as.
            if (dr["IsActive"] != System.DBNull.Value) mmdl.IsActive = bool.Parse(dr["IsActive"].ToString());
            if (dr["IsJari"] != System.DBNull.Value) mmdl.IsJari = bool.Parse(dr["IsJari"].ToString());
            // Parsing the value's text turns a uniqueidentifier back into a Guid.
            if (dr["GDoreMaliID"] != System.DBNull.Value) mmdl.GDoreMaliID = Guid.Parse(dr["GDoreMaliID"].ToString());

            return mmdl;
        }
        /// <summary>
        /// Writes the period under a new id and returns that id.
        /// </summary>
        public static Guid Insert(ABCDoreMaliModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"INSERT INTO [dbo].[ABCDoreMali]
           ([GDoreMaliID]
           ,[DoreMaliCode]
           ,[DoreMaliName]
           ,[FromDate]
           ,[ToDate]
           ,[IsActive]
           ,[IsJari])
     VALUES
           (@GDoreMaliID
           ,@DoreMaliCode
           ,@DoreMaliName
           ,@FromDate
           ,@ToDate
           ,@IsActive
           ,@IsJari)";
            // Any GDoreMaliID already on the model is ignored. A fresh Guid becomes the key and is
            // returned, and the caller needs it to find the row again.
            Guid id = Guid.NewGuid();
            cmd.Parameters.AddWithValue("GDoreMaliID", id);
            cmd.Parameters.AddWithValue("DoreMaliCode", mmdl.DoreMaliCode);
            cmd.Parameters.AddWithValue("DoreMaliName", mmdl.DoreMaliName);
            cmd.Parameters.AddWithValue("FromDate", mmdl.FromDate);
            cmd.Parameters.AddWithValue("ToDate", mmdl.ToDate);
            cmd.Parameters.AddWithValue("IsActive", mmdl.IsActive);
            cmd.Parameters.AddWithValue("IsJari", mmdl.IsJari);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return id;
        }
        /// <summary>
        /// Overwrites every column of the row whose GDoreMaliID matches the model. When no row
        /// matches, nothing changes and no error is raised, because the affected-row count is
        /// discarded.
        /// </summary>
        public static void Update(ABCDoreMaliModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE [dbo].[ABCDoreMali]
   SET [DoreMaliCode] = @DoreMaliCode
      ,[DoreMaliName] = @DoreMaliName
      ,[FromDate] = @FromDate
      ,[ToDate] = @ToDate
      ,[IsActive] = @IsActive
      ,[IsJari] = @IsJari
 WHERE GDoreMaliID = @GDoreMaliID";
            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);
            cmd.Parameters.AddWithValue("DoreMaliCode", mmdl.DoreMaliCode);
            cmd.Parameters.AddWithValue("DoreMaliName", mmdl.DoreMaliName);
            cmd.Parameters.AddWithValue("FromDate", mmdl.FromDate);
            cmd.Parameters.AddWithValue("ToDate", mmdl.ToDate);
            cmd.Parameters.AddWithValue("IsActive", mmdl.IsActive);
            cmd.Parameters.AddWithValue("IsJari", mmdl.IsJari);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
        /// <summary>
        /// Removes the period with this id; an unknown id deletes nothing and raises no error.
        /// </summary>
        public static void Delete(Guid GDoreMaliID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"DELETE FROM [dbo].[ABCDoreMali]
      WHERE GDoreMaliID = @GDoreMaliID";
            cmd.Parameters.AddWithValue("GDoreMaliID", GDoreMaliID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
