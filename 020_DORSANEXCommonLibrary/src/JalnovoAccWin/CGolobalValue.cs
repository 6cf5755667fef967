using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;
using Dorsanex.Data;

namespace JalnovoAccWin
{
    /// <summary>
    /// Session values of the accounting windows.
    /// </summary>
    public static class CGolobalValue
    {
        /// <summary>
        /// The edition name the main window was started with.
        /// </summary>
        public static string SystemType;

        /// <summary>
        /// True while the program runs without a licence.
        /// </summary>
        public static bool SystemDemo = true;

        /// <summary>
        /// Status of the session's financial year for its company, read from dbo.Years of the config
        /// database ("3" is a closed year; empty when the year has no row). databaseName empty means
        /// ::CGolobalValue.ConfigDataBase. With showMessage a closed year is announced with message,
        /// or a standard text when message is empty.
        /// </summary>
        public static string GetYearStatus(string databaseName, bool showMessage, string message)
        {
            if (string.IsNullOrEmpty(databaseName)) databaseName = global::CGolobalValue.ConfigDataBase;
            SqlConnection con = DorsanexConnectionManager.GetConnection(databaseName);
            string status;
            try
            {
                SqlCommand cmd = con.CreateCommand();
                cmd.CommandText = @"SELECT Y.Status FROM dbo.Years AS Y INNER JOIN dbo.Company AS C ON C.CompanyID = Y.CompanyID
WHERE C.GCompanyID = @GCompanyID AND CAST(Y.yYear AS INT) = @Year";
                cmd.Parameters.AddWithValue("@GCompanyID", global::CGolobalValue.GCompanyID);
                cmd.Parameters.AddWithValue("@Year", global::CGolobalValue.year);
                object value = cmd.ExecuteScalar();
                status = value == null || value == DBNull.Value ? string.Empty : value.ToString().Trim();
            }
            finally
            {
                DorsanexConnectionManager.CloseConnection(con, null);
            }
            if (showMessage && status == "3")
                FMessageBox.Show(string.IsNullOrEmpty(message) ? "سال مالی بسته شده است و امکان ثبت وجود ندارد" : message, "اخطار", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return status;
        }
    }
}
