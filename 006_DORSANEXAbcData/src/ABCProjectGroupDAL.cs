/*
 * Reads and writes rows of ABCProjectGroup, where each project group belongs to a fiscal period
 * through GDoreMaliID. Every method follows one pattern: a command from ConfigureCommand, one
 * parameterised statement, then CloseConnection with the command's connection and the transaction.
 * Rows are mapped by ConvertDataRowToObject, and a missing group comes back as a fresh model.
 * Insert creates the group's key but takes the period from the model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORSANEX.AbcModel;

using Dorsanex.Data;

namespace DORSANEX.AbcData
{
    public class ABCProjectGroupDAL
    {
        /// <summary>
        /// Returns the project groups of one fiscal period, ordered by code.
        /// </summary>
        public static List<ABCProjectGroupModel> SelectByGDoreMaliID(Guid GDoreMaliID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Filters by period, so groups of other periods never appear; an unknown period gives
            // an empty list.
            cmd.CommandText = "SELECT        GDoreMaliID, ProjectGroupID, ProjectGroupCode, ProjectGroupName\nFROM            ABCProjectGroup" +
    " WHERE GDoreMaliID = @GDoreMaliID ORDER BY ProjectGroupCode";
            cmd.Parameters.AddWithValue("@GDoreMaliID", GDoreMaliID);

            // Each row is mapped as it is read, and the reader is closed before CloseConnection is
            // called.
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<ABCProjectGroupModel>();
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
        public static ABCProjectGroupModel Select(Guid ProjectGroupID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT        GDoreMaliID, ProjectGroupID, ProjectGroupCode, ProjectGroupName\nFROM            ABCProjectGroup" +
    " WHERE ProjectGroupID = @ProjectGroupID";
            cmd.Parameters.AddWithValue("@ProjectGroupID", ProjectGroupID);
            var MyReader = cmd.ExecuteReader();
            // A fresh model is returned when no group has this id, so callers cannot test for
            // null.
            var mylist = new ABCProjectGroupModel();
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
        public static string SelectNewCode(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The maximum runs over the whole table, not one period: with code 5 in one period and
            // 9 in another, the next code is 10 for both. Only all-digit codes of 1 to 18
            // characters are cast to bigint, and a table with no such code gives 1.
            cmd.CommandText = @"SELECT ISNULL(MAX(CASE WHEN ProjectGroupCode NOT LIKE '%[^0-9]%' AND LEN(ProjectGroupCode) BETWEEN 1 AND 18 THEN CAST(ProjectGroupCode AS bigint) END), 0) + 1
FROM [dbo].[ABCProjectGroup]";
            // ExecuteScalar returns the bigint, which is turned into text such as "10".
            string code = cmd.ExecuteScalar().ToString();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return code;
        }

        /// <summary>
        /// Code and name use ToString, so a NULL gives an empty string. The two Guids are parsed
        /// from their text only when not NULL and otherwise keep the model's defaults.
        /// </summary>
        private static ABCProjectGroupModel ConvertDataRowToObject(IDataReader dr)
        {
            ABCProjectGroupModel mmdl = new ABCProjectGroupModel();

            mmdl.ProjectGroupCode = dr["ProjectGroupCode"].ToString();
            mmdl.ProjectGroupName = dr["ProjectGroupName"].ToString();

            if (dr["GDoreMaliID"] != System.DBNull.Value) mmdl.GDoreMaliID = Guid.Parse(dr["GDoreMaliID"].ToString());
            if (dr["ProjectGroupID"] != System.DBNull.Value) mmdl.ProjectGroupID = Guid.Parse(dr["ProjectGroupID"].ToString());

            return mmdl;
        }
        /// <summary>
        /// Writes the group under a new id and returns that id.
        /// </summary>
        public static Guid Insert(ABCProjectGroupModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"INSERT INTO [dbo].[ABCProjectGroup]
           ([GDoreMaliID]
           ,[ProjectGroupID]
           ,[ProjectGroupCode]
           ,[ProjectGroupName])
     VALUES
           (@GDoreMaliID
           ,@ProjectGroupID
           ,@ProjectGroupCode
           ,@ProjectGroupName)";
            // The new Guid becomes ProjectGroupID and is returned, and any ProjectGroupID on the
            // model is ignored. GDoreMaliID is taken from the model, so the period must be set
            // before inserting.
            Guid id = Guid.NewGuid();
            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);
            cmd.Parameters.AddWithValue("ProjectGroupID", id);
            cmd.Parameters.AddWithValue("ProjectGroupCode", mmdl.ProjectGroupCode);
            cmd.Parameters.AddWithValue("ProjectGroupName", mmdl.ProjectGroupName);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return id;
        }
        /// <summary>
        /// Code and name change; the group stays in its period.
        /// </summary>
        public static void Update(ABCProjectGroupModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE [dbo].[ABCProjectGroup]
   SET [ProjectGroupCode] = @ProjectGroupCode
      ,[ProjectGroupName] = @ProjectGroupName
 WHERE ProjectGroupID = @ProjectGroupID";
            // Matches on ProjectGroupID. An id with no row updates nothing, and since the
            // affected-row count is discarded, the caller is not told.
            cmd.Parameters.AddWithValue("ProjectGroupID", mmdl.ProjectGroupID);
            cmd.Parameters.AddWithValue("ProjectGroupCode", mmdl.ProjectGroupCode);
            cmd.Parameters.AddWithValue("ProjectGroupName", mmdl.ProjectGroupName);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
        /// <summary>
        /// Deletes by ProjectGroupID; an id with no row deletes nothing and is not an error.
        /// </summary>
        public static void Delete(Guid ProjectGroupID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"DELETE FROM [dbo].[ABCProjectGroup]
      WHERE ProjectGroupID = @ProjectGroupID";
            cmd.Parameters.AddWithValue("ProjectGroupID", ProjectGroupID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
