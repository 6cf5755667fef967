using System.Data;
using System.Data.SqlClient;

namespace Dorsanex.Data
{
    /// <summary>
    /// Opens connections from CGolobalValue.sqlconectionString and hands out commands that share a
    /// caller's connection and transaction.
    /// </summary>
    public static class DorsanexConnectionManager
    {
        /// <summary>
        /// An open connection, switched to databaseName when one is given.
        /// </summary>
        public static SqlConnection GetConnection(string databaseName)
        {
            SqlConnection con = new SqlConnection(global::CGolobalValue.sqlconectionString);
            con.Open();
            if (!string.IsNullOrEmpty(databaseName)) con.ChangeDatabase(databaseName);
            return con;
        }

        /// <summary>
        /// A command on con within tran; with no con, on a new open connection to databaseName.
        /// </summary>
        public static SqlCommand ConfigureCommand(SqlConnection con, SqlTransaction tran, string databaseName)
        {
            if (con == null) con = GetConnection(databaseName);
            else if (con.State == ConnectionState.Closed) con.Open();
            SqlCommand cmd = con.CreateCommand();
            cmd.Transaction = tran;
            return cmd;
        }

        /// <summary>
        /// Closes con unless it carries a transaction, which its owner commits and closes.
        /// </summary>
        public static void CloseConnection(SqlConnection con, SqlTransaction tran)
        {
            if (tran == null && con != null) con.Close();
        }
    }
}
