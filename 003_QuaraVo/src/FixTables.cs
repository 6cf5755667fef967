/*
 * Brings a SQL Server database up to the current schema and seed data. It creates tables such as
 * ReportFile, TUA_MenuTitle, ReleaseNote and VersionConfig, adds and widens columns, loads
 * FastReport .frx files from the application folder into ReportFile, records version and batch
 * numbers, and grants menu access to group '0000'. The two SetNewDataChange overloads run fixed
 * sequences of private steps, and other public methods handle admin access and reindexing. Most
 * steps ignore whether their statement succeeded, so a CREATE TABLE or ADD column that fails on an
 * already upgraded database does not stop later steps. The SqlCon field is shared: each method
 * that uses it directly opens it if needed and closes it at the end.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DORSANEX.CommonLibrary;

namespace QuaraVo
{
    public partial class FixTables
    {
        /// <summary>
        /// Connection used directly by the report loaders and GetReIndexTime; each of them opens it
        /// when it is not already open and closes it when done.
        /// </summary>
        SqlConnection SqlCon;
        SqlConnection SqlConfig;

        public FixTables(string SqlConnectionString, string SqlConfigConnectionString)
        {
            SqlCon = new SqlConnection(SqlConnectionString);
            SqlConfig = new SqlConnection(SqlConfigConnectionString);
        }

        /// <summary>
        /// Order matters: CreateFastReportTable adds the ChangeDate column that the ERP query in
        /// InsertStandardReportFilesIntoDB refers to. The root-folder files load before the
        /// Standards files, so for a standard file with the same name, the Standards copy replaces
        /// the root copy (outside ERP).
        /// </summary>
        private void FixReport(string SystemType)
        {
            CreateFastReportTable();
            InsertReportFilesIntoDB();
            InsertStandardReportFilesIntoDB(SystemType);
        }

        /// <summary>
        /// Loads every .frx in ReportFiles\Standards, replacing rows of the same name instead of
        /// skipping them as InsertReportFilesIntoDB does.
        /// </summary>
        private void InsertStandardReportFilesIntoDB(string SystemType)
        {
            // Outside ERP, every row with the name is deleted and one fresh row is inserted, so
            // repeated runs leave a single current copy.
            String query = @"DELETE FROM ReportFile WHERE ReportFileName = @ReportFileName 

INSERT INTO ReportFile (ReportFileName, ReportFileDoc, GCreatedBy, CreatedDate, GLastUpdatedBy, LastUpdatedDate) 
          VALUES (@ReportFileName, @ReportFileDoc, @GCreatedBy, @CreatedDate, @GLastUpdatedBy, @LastUpdatedDate)";
            //استانداردی سازی فرمت در نمونه های مالی
            //در تاریخ 97/05/06
            if (SystemType.ToLower() == "erp")
                query = @"DELETE FROM ReportFile WHERE ReportFileName = @ReportFileName AND ChangeDate IS NULL

IF NOT EXISTS (SELECT * FROM ReportFile WHERE ReportFileName = @ReportFileName)
INSERT INTO ReportFile (ReportFileName, ReportFileDoc, GCreatedBy, CreatedDate, GLastUpdatedBy, LastUpdatedDate) 
          VALUES (@ReportFileName, @ReportFileDoc, @GCreatedBy, @CreatedDate, @GLastUpdatedBy, @LastUpdatedDate)";



            // If the folder is missing, the method returns before opening the connection, so
            // nothing is changed.
            DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath + @"\ReportFiles\Standards");
            if (!Directory.Exists(dirInfo.FullName))
                return;
            // The search is not recursive: only files directly in the folder are loaded.
            FileInfo[] fileInfos = dirInfo.GetFiles("*.frx");

            // One command object is reused for every file, with its parameters rebuilt on each
            // pass.
            SqlCommand command = new SqlCommand(query, SqlCon);
            if (SqlCon.State != ConnectionState.Open)
                SqlCon.Open();
            foreach (FileInfo file in fileInfos)
            {
                // Any failure for a single file, such as a read error or a name longer than the
                // 50-character column, is swallowed and the loop moves on to the next file.
                try
                {
                    byte[] Fileread;
                    FileStream fs = new FileStream(file.FullName, FileMode.Open);
                    Fileread = new byte[fs.Length];
                    // Reads the whole file in one call into a buffer sized to the file length.
                    int numBytes = fs.Read(Fileread, 0, (int)fs.Length);
                    fs.Close();
                    
                    // Parameters must be cleared each pass, or the second file would add duplicate
                    // parameter names.
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("ReportFileName", file.Name);
                    command.Parameters.AddWithValue("ReportFileDoc", Fileread);
                    command.Parameters.AddWithValue("GCreatedBy", new Guid());
                    // CreatedDate receives the result of AHelper.ToShamsi and is stored in the
                    // nvarchar(10) column.
                    command.Parameters.AddWithValue("CreatedDate", AHelper.ToShamsi(DateTime.Now));
                    command.Parameters.AddWithValue("GLastUpdatedBy", new Guid());
                    command.Parameters.AddWithValue("LastUpdatedDate", string.Empty);
                    command.ExecuteNonQuery();
                }
                catch
                {}
            }
            SqlCon.Close();
        }

        /// <summary>
        /// Loads each .frx directly under ReportFiles into ReportFile, but only for names not
        /// already present, so existing rows are never overwritten.
        /// </summary>
        private void InsertReportFilesIntoDB()
        {
            // The IF NOT EXISTS guard makes reruns harmless: a file already stored under its name
            // is skipped.
            String query = @"IF NOT EXISTS (SELECT * FROM ReportFile WHERE ReportFileName = @ReportFileName)
INSERT INTO ReportFile (ReportFileName, ReportFileDoc, GCreatedBy, CreatedDate, GLastUpdatedBy, LastUpdatedDate) 
          VALUES (@ReportFileName, @ReportFileDoc, @GCreatedBy, @CreatedDate, @GLastUpdatedBy, @LastUpdatedDate)";
            DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath + @"\ReportFiles");
            if (!Directory.Exists(dirInfo.FullName))
                return;
            FileInfo[] fileInfos = dirInfo.GetFiles("*.frx");

            SqlCommand command = new SqlCommand(query, SqlCon);
            if (SqlCon.State != ConnectionState.Open)
                SqlCon.Open();
            foreach (FileInfo file in fileInfos)
            {
                try
                {
                    byte[] Fileread;
                    FileStream fs = new FileStream(file.FullName, FileMode.Open);
                    Fileread = new byte[fs.Length];
                    int numBytes = fs.Read(Fileread, 0, (int)fs.Length);
                    fs.Close();
                    
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("ReportFileName", file.Name);
                    command.Parameters.AddWithValue("ReportFileDoc", Fileread);
                    command.Parameters.AddWithValue("GCreatedBy", new Guid());
                    command.Parameters.AddWithValue("CreatedDate", AHelper.ToShamsi(DateTime.Now));
                    command.Parameters.AddWithValue("GLastUpdatedBy", new Guid());
                    command.Parameters.AddWithValue("LastUpdatedDate", string.Empty);
                    command.ExecuteNonQuery();
                }
                catch
                {}
            }
            SqlCon.Close();
        }

        /// <summary>
        /// Repeats the ReportFile creation from CreateReportFiles and also adds ChangeDate. When
        /// the table already exists, SQL Server rejects the CREATE and the default constraint, but
        /// the ChangeDate ALTER still runs.
        /// </summary>
        private void CreateFastReportTable() 
        {
            String CreateTableQuery = @"CREATE TABLE [dbo].[ReportFile](
	[ReportFileID] [int] IDENTITY(1,1) NOT NULL,
	[GReportFileID] [uniqueidentifier] ROWGUIDCOL  NOT NULL,
	[ReportFileName] [nvarchar](50) NOT NULL,
	[ReportFileDoc] [varbinary](max) NOT NULL,
	[GCreatedBy] [uniqueidentifier] NOT NULL,
	[CreatedDate] [nvarchar](10) NOT NULL,
	[GLastUpdatedBy] [uniqueidentifier] NULL,
	[LastUpdatedDate] [nvarchar](10) NULL,
 CONSTRAINT [PK_ReportFile] PRIMARY KEY CLUSTERED 
(
	[GReportFileID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]";
            ExecuteCommand(CreateTableQuery);

            // GReportFileID is the primary key, yet the inserts never supply it; this newid()
            // default is what fills it.
            CreateTableQuery = @"ALTER TABLE [dbo].[ReportFile] ADD  CONSTRAINT [DF_ReportFile_GReportFileID]  DEFAULT (newid()) FOR [GReportFileID]";
            ExecuteCommand(CreateTableQuery);
            //اضافه کردن فیلد ChangeDate جهت تعیین وضعیت اعمال تغییرات گزارشات استاندارد
            CreateTableQuery = @"ALTER TABLE [dbo].[ReportFile] ADD ChangeDate nvarchar(10) NULL";
            ExecuteCommand(CreateTableQuery);

        }

        /// <summary>
        /// Main upgrade sequence for a system type. CreateReportFiles runs before FixReport, so
        /// ReportFile normally exists before the report loaders run.
        /// </summary>
        public void SetNewDataChange(string SystemType)
        {
            CreateReportFiles();
            AlterTable_TuaUser();
            Create_MenuTitle();
            Delete_SystemMenu();
            CreateOrUpdate_SystemMenuWithURL_AllSystem_ByFentelio();

            PersianMenu();
            EnglishMenu();
            FixReport(SystemType);

            SmsSetting();
            ReleaseNote();
            View_Menu();
        }

        /// <summary>
        /// Creates TUA_MenuTitle and seeds it once with every TUA_Menu title under the fixed
        /// language ID.
        /// </summary>
        private void Create_MenuTitle()
        {
            String query = @"CREATE TABLE [dbo].[TUA_MenuTitle](
	[MCode] [char](4) NOT NULL,
	[GLanguageID] [uniqueidentifier] NOT NULL,
	[Title2] [nvarchar](200) NOT NULL
) ON [PRIMARY]";

            ExecuteMenu(query);

            // Guarded on that language ID, so a second run inserts nothing even if TUA_Menu has
            // gained rows since the first run.
            query = @"
IF NOT EXISTS (SELECT TOP 1 1 FROM TUA_MenuTitle WHERE GLanguageID = '11111111-1111-1111-1111-111111111111')
BEGIN

INSERT INTO [dbo].[TUA_MenuTitle]
           ([GLanguageID]
           ,[mCode]
           ,[Title2])
           (SELECT '11111111-1111-1111-1111-111111111111'
           ,[mCode]
           ,[mTitle] FROM TUA_Menu)
END";
            ExecuteMenu(query);


        }

        private void View_Menu()
        {
            // SystemOrder maps mType H, S, M and L to 0 to 3; any other type gives NULL. The view
            // lists only menus reachable by the user 'admin'.
            string query = @"CREATE VIEW [dbo].[View_MenuAccess]
AS
SELECT gma.mCode, gma.gCode, uu.[uID], tm.mParentCode, tm.mTitle, tm.mType, tm.mActive, tm.mOrder, tm.mPrgCode,
   CASE tm.mType When 'H' Then 0 When 'S' Then 1 When 'M' Then 2 When 'L' Then 3 End As SystemOrder
FROM  dbo.TUA_GroupUser AS gu INNER JOIN
      dbo.TUA_User AS uu ON gu.[uID] = uu.[uID] INNER JOIN
      dbo.TUA_GroupMenuAccess AS gma ON gu.gCode = gma.gCode INNER JOIN
      dbo.TUA_Menu AS tm ON gma.mCode = tm.mCode
WHERE  (uu.[uID] = N'admin')";
            ExecuteCommand(query);
        }

        /// <summary>
        /// Creates ReleaseNote and then always widens SubSystemCode from tinyint to int, so a table
        /// created on an earlier run is converted as well.
        /// </summary>
        private void ReleaseNote()
        {
            String query = @"CREATE TABLE [dbo].[ReleaseNote](
	[ReleaseNoteID] [int] IDENTITY(1,1) NOT NULL,
	[VersionNumber] [int] NOT NULL,
	[VersionDate] [nvarchar](10) NOT NULL,
	[SubSystemCode] [tinyint] NOT NULL,
	[RDesc] [nvarchar](max) NOT NULL,
 CONSTRAINT [PK_ReleaseNote] PRIMARY KEY CLUSTERED 
(
	[ReleaseNoteID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]";
            ExecuteCommand(query);

            query = @"ALTER TABLE [dbo].[ReleaseNote] ALTER COLUMN [SubSystemCode] INT NOT NULL";
            ExecuteCommand(query);
        
        }

        /// <summary>
        /// Adds the SmsConCurrentNo column and then sets WebServiceAddress on every SmsSetting row,
        /// since the UPDATE has no WHERE clause.
        /// </summary>
        private void SmsSetting()
        {
            string query = @"ALTER TABLE SmsSetting ADD SmsConCurrentNo int";
            ExecuteCommand(query);

            query = @"UPDATE SmsSetting SET WebServiceAddress = 'sms.example/smsservices.asmx'";
            ExecuteCommand(query);
        }

        /// <summary>
        /// Creates ReportFile with its newid() default for GReportFileID; it does not add
        /// ChangeDate.
        /// </summary>
        private void CreateReportFiles()
        {
            String query = @"CREATE TABLE [dbo].[ReportFile](
	[ReportFileID] [int] IDENTITY(1,1) NOT NULL,
	[GReportFileID] [uniqueidentifier] ROWGUIDCOL  NOT NULL,
	[ReportFileName] [nvarchar](50) NOT NULL,
	[ReportFileDoc] [varbinary](max) NOT NULL,
	[GCreatedBy] [uniqueidentifier] NOT NULL,
	[CreatedDate] [nvarchar](10) NOT NULL,
	[GLastUpdatedBy] [uniqueidentifier] NULL,
	[LastUpdatedDate] [nvarchar](10) NULL,
 CONSTRAINT [PK_ReportFile] PRIMARY KEY CLUSTERED 
(
	[GReportFileID] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]";
            ExecuteCommand(query);

            query = @"ALTER TABLE [dbo].[ReportFile] ADD  CONSTRAINT [DF_ReportFile_GReportFileID]  DEFAULT (newid()) FOR [GReportFileID]";
            ExecuteCommand(query);

        }

        /// <summary>
        /// Call order matters: UpdateVersionId sets BatchID to the version number the first time
        /// the column is added, and UpdateBatchID then overwrites it with the real batch.
        /// </summary>
        public void SetNewDataChange(int VersionId, int BatchID)
        {
            UpdateVersionId(VersionId);
            UpdateBatchID(BatchID);
        }   

        /// <summary>
        /// Creates VersionConfig if needed, adds the UpdateTime and BatchID columns, and stamps
        /// VersionId on every row.
        /// </summary>
        private void UpdateVersionId(int VersionId)
        { 
            string sqlCommandText = @"CREATE TABLE [dbo].[VersionConfig](
	[VersionConfigId] [int] IDENTITY(1,1) NOT NULL,
	[VersionId] [int] NOT NULL,
	[Description] [nvarchar](50) NULL,
 CONSTRAINT [PK_VersionConfig] PRIMARY KEY CLUSTERED 
(
	[VersionConfigId] ASC
)) ON [PRIMARY]";
            // The seed row is inserted only when ExecuteCommand returns true for the CREATE TABLE,
            // so it is added only on the run that creates the table.
            if (ExecuteCommand(sqlCommandText))
            {
                sqlCommandText = @"INSERT INTO VersionConfig (VersionId) Values (" + VersionId.ToString()  + ")";
                ExecuteCommand(sqlCommandText);
            }

            sqlCommandText = @"ALTER TABLE dbo.VersionConfig ADD UpdateTime datetime NOT NULL CONSTRAINT DF_VersionConfig_UpdateTime DEFAULT GETDATE()";
            ExecuteCommand(sqlCommandText);

            sqlCommandText = @"ALTER TABLE dbo.VersionConfig ADD BatchID int NOT NULL CONSTRAINT DF_VersionConfig_BatchID DEFAULT 0";
            // When the BatchID column is added on this run, existing rows get VersionId as their
            // batch. Example: with VersionId 12 and BatchID 3 on a fresh database, a row is
            // inserted with VersionId 12, BatchID becomes 0, then 12, and UpdateBatchID finally
            // sets it to 3.
            if (ExecuteCommand(sqlCommandText))
            {
                sqlCommandText = @"UPDATE VersionConfig SET BatchID = " + VersionId.ToString();
                ExecuteCommand(sqlCommandText);
            }

            // Has no WHERE clause, so every VersionConfig row gets this VersionId and a new
            // UpdateTime.
            sqlCommandText = @"UPDATE VersionConfig SET UpdateTime = GETDATE(), VersionId = " + VersionId.ToString();
            ExecuteCommand(sqlCommandText);
        }

        private void UpdateBatchID(int BatchID) 
        {
            string sqlCommandText = @"UPDATE VersionConfig SET BatchID = " + BatchID.ToString();
            ExecuteCommand(sqlCommandText);
        }

        /// <summary>
        /// Widens TUA_Menu.mTitle to 70 characters and adds the HasMessage and MessageKind columns
        /// to TUA_User. The text after -- is an SQL comment and does not run.
        /// </summary>
        private void AlterTable_TuaUser()
        {
            string sqlComm = @"ALTER TABLE TUA_Menu ALTER COLUMN mTitle NVARCHAR(70);
                                --Delete From TUA_Menu ";
            ExecuteCommand(sqlComm);
            sqlComm = @"ALTER TABLE dbo.TUA_User ADD HasMessage bit NULL";
            ExecuteCommand(sqlComm);
            sqlComm = @"ALTER TABLE dbo.TUA_User ADD MessageKind nvarchar(50) NULL";
            ExecuteCommand(sqlComm);
        }

        /// <summary>
        /// Puts two fixed users into group '0000', then gives that group a TUA_GroupMenuAccess row
        /// for every menu it lacks. Each insert is guarded, so reruns add only what is missing.
        /// </summary>
        public void InsertAdminMenuAccess()
        {
            string sqlComm = @"IF NOT EXISTS (SELECT TOP 1 1 FROM [TUA_GroupUser] WHERE [gCode] = '0000' AND [uID] = 'admin')
INSERT INTO [TUA_GroupUser] ([gCode], [uID], [guDate]) VALUES ('0000', 'admin', '1390/10/28')";
            ExecuteCommand(sqlComm);

            sqlComm = @"IF NOT EXISTS (SELECT TOP 1 1 FROM [TUA_GroupUser] WHERE [gCode] = '0000' AND [uID] = 'jalnovo')
INSERT INTO [TUA_GroupUser] ([gCode], [uID], [guDate]) VALUES ('0000', 'jalnovo', '1390/10/28')";
            ExecuteCommand(sqlComm);

            sqlComm = @"INSERT INTO [TUA_GroupMenuAccess] ([mCode],[gCode],[aType],[aDate])
SELECT [mCode]
       ,'0000' AS [gCode]
       ,'11111111' AS [aType]
       ,'1391/01/01' AS [aDate]
FROM TUA_Menu
WHERE NOT EXISTS (SELECT TOP 1 * FROM [TUA_GroupMenuAccess] WHERE mCode = TUA_Menu.MCode AND gCode = '0000')";
            ExecuteCommand(sqlComm);
        }

        /// <summary>
        /// Returns the last reindex time stored in VersionConfig, first adding the ReIndexTime
        /// column if it is absent.
        /// </summary>
        public DateTime GetReIndexTime()
        {
            string sqlComm = @"ALTER TABLE dbo.VersionConfig ADD ReIndexTime datetime NULL";
            ExecuteCommand(sqlComm);

            // Fallback value: if the query fails, finds no row (ExecuteScalar returns null) or
            // reads NULL (an empty string that DateTime.Parse rejects), the method returns now
            // minus 10 days.
            DateTime reIndextime = DateTime.Now.AddDays(-10);
            try
            {
                sqlComm = "SELECT TOP 1 ReIndexTime FROM VersionConfig";
                SqlCommand command = new SqlCommand(sqlComm, SqlCon);
                if (SqlCon.State != ConnectionState.Open)
                    SqlCon.Open();
                reIndextime = DateTime.Parse(command.ExecuteScalar().ToString()); ;
            }
            catch
            { }
            finally
            {
                SqlCon.Close();
            }

            return reIndextime;
        }

        /// <summary>
        /// Runs usp_FragmentedIndexes, then stamps ReIndexTime. The stamp is written even if the
        /// procedure call did not succeed, because its result is not checked.
        /// </summary>
        public void ReIndexAllTables()
        {
            string sqlComm = @"EXEC [dbo].[usp_FragmentedIndexes]";
            ExecuteCommand(sqlComm);

            //به روز رسانی زمان ایندکس گذاری جداول
            sqlComm = @"UPDATE VersionConfig SET ReIndexTime = GETDATE()";
            ExecuteCommand(sqlComm);
        }

        /// <summary>
        /// Removes the listed menu codes one call each, including the full range 5000 to 5016, and
        /// then calls Delete_Accessibility.
        /// </summary>
        private void Delete_SystemMenu()
        {            
            //Menu 0493: گزارش يادآوري مستمر
            Delete_Unuse_Menu("0493"); 
            //Menu 0494: گزارش نحوه تغيير وضعيت متولي دارايي
            Delete_Unuse_Menu("0494");
            //Menu 0606: ارسال پيامک کارمندان با تولد در ماه جاري
            Delete_Unuse_Menu("0606");
            
            //گزارش تفضیلی اساتید 
            Delete_Unuse_Menu("5019");

            //System Menu
            Delete_Unuse_Menu("5000");
            Delete_Unuse_Menu("5001");
            Delete_Unuse_Menu("5002");
            Delete_Unuse_Menu("5003");
            Delete_Unuse_Menu("5004");
            Delete_Unuse_Menu("5005");
            Delete_Unuse_Menu("5006");
            Delete_Unuse_Menu("5007");
            Delete_Unuse_Menu("5008");
            Delete_Unuse_Menu("5009");
            Delete_Unuse_Menu("5010");
            Delete_Unuse_Menu("5011");
            Delete_Unuse_Menu("5012");
            Delete_Unuse_Menu("5013");
            Delete_Unuse_Menu("5014");
            Delete_Unuse_Menu("5015");
            Delete_Unuse_Menu("5016");

            //حذف دسترسی های امنیتی گزارشات و فعالیت های حذف شده
            Delete_Accessibility();
        }
    }
}
