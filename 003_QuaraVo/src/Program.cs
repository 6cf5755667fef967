using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace QuaraVo
{
    static class Program
    {
        /// <summary>
        /// The database version this program brings the company database up to, and its batch.
        /// </summary>
        const int VersionId = 331;
        const int BatchID = 33101;

        /// <summary>
        /// Reads the session from TotalSystem.exe.config, brings the company database up to this
        /// version, then opens the main window for the configured edition.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string edition = ConfigurationManager.AppSettings["Edition"];
            CGolobalValue.sqlconectionString = ConfigurationManager.ConnectionStrings["TotalSystem"].ConnectionString;
            CGolobalValue.sqlcatalog = new SqlConnectionStringBuilder(CGolobalValue.sqlconectionString).InitialCatalog;
            CGolobalValue.ConfigDataBase = ConfigurationManager.AppSettings["ConfigDataBase"];
            CGolobalValue.User_ID = int.Parse(ConfigurationManager.AppSettings["UserID"]);
            CGolobalValue.User_Code = ConfigurationManager.AppSettings["UserCode"];
            CGolobalValue.GuCode = new Guid(ConfigurationManager.AppSettings["UserGuid"]);
            CGolobalValue.UserMenuStatus = int.Parse(ConfigurationManager.AppSettings["UserMenuStatus"]);
            CGolobalValue.CompName = ConfigurationManager.AppSettings["CompanyName"];
            CGolobalValue.GCompanyID = new Guid(ConfigurationManager.AppSettings["CompanyGuid"]);
            CGolobalValue.CustomerName = ConfigurationManager.AppSettings["CustomerName"];
            CGolobalValue.year = int.Parse(ConfigurationManager.AppSettings["Year"]);
            CGolobalValue.SystemVersion = Application.ProductVersion;
            JalnovoAccWin.CGolobalValue.SystemType = edition;
            Secretariat.CGlobalValue.User.GUserID = CGolobalValue.GuCode;

            // Each step of the upgrade may be rerun; it runs while the stored version is behind.
            SqlConnectionStringBuilder config = new SqlConnectionStringBuilder(CGolobalValue.sqlconectionString);
            config.InitialCatalog = CGolobalValue.ConfigDataBase;
            FixTables fixTables = new FixTables(CGolobalValue.sqlconectionString, config.ConnectionString);
            if (fixTables.GetVersionId() < VersionId || fixTables.GetBatchId() < BatchID)
            {
                fixTables.SetNewDataChange(edition);
                fixTables.InsertAdminMenuAccess();
                fixTables.SetNewDataChange(VersionId, BatchID);
            }

            Application.Run(new FormMain(edition));
        }
    }
}
