/*
 * Runs one SQL Server health check, chosen by agent code, and returns its rows as
 * ControlAlertItem. GetAlerts maps the code to a constant query and picks a connection. Checks of
 * the database's own files, backups and state use a factory from ForDatabase; checks of Agent
 * tables use the injected factory. It binds only the parameters that query text names and maps
 * each row through ReadItem. Every query is laid out as the same 17 positional columns that
 * ReadItem reads, so a new check must keep that layout. Most checks return rows only when a
 * threshold in SystemHealthQueryOptions is exceeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.SystemHealth
{
    /// <summary>
    /// Thresholds for the checks. When the caller passes null they are all zero: QueueThreshold 0
    /// then reports any pending execution, while DiskFreePercent 0 never reports, because a free
    /// percentage cannot be below zero.
    /// </summary>
    public sealed class SystemHealthQueryOptions
    {
        public int MaxRows { get; set; }
        /// <summary>
        /// Hours since the last full backup (type 'D') beyond which both backup checks report.
        /// </summary>
        public int BackupMaxAgeHours { get; set; }
        /// <summary>
        /// Allowed age of a heartbeat, in seconds against SYSUTCDATETIME.
        /// </summary>
        public int HeartbeatMaxAgeSeconds { get; set; }
        /// <summary>
        /// Window, measured back from now, for the failure, timeout and long-query checks.
        /// </summary>
        public int FailureLookbackHours { get; set; }
        /// <summary>
        /// DurationMs at or above this value is reported.
        /// </summary>
        public int TimeoutMs { get; set; }
        /// <summary>
        /// DatabaseTimeMs at or above this value is reported.
        /// </summary>
        public int LongQueryMs { get; set; }
        /// <summary>
        /// Executions with status 1 or 2 above this count produce a backlog row.
        /// </summary>
        public int QueueThreshold { get; set; }
        /// <summary>
        /// A file whose free space percentage is below this value is reported; bound as
        /// decimal(28,6).
        /// </summary>
        public decimal DiskFreePercent { get; set; }
        /// <summary>
        /// Hours since the newest RemotePolicy ReceivedDate beyond which a connectivity row is
        /// returned.
        /// </summary>
        public int RemotePolicyMaxAgeHours { get; set; }
        public SystemHealthQueryOptions() { }
    }

    public sealed class SystemHealthAgentRepository : ISystemHealthAgentRepository
    {
        private readonly SqlConnectionFactory _agentDbFactory;
        /// <summary>
        /// Aggregates sys.database_files without GROUP BY, so it always returns one row, even when
        /// healthy. The row holds data and log size in MB (8 KB pages * 8 / 1024), the file count
        /// in Count1, the status, and recovery and user-access settings.
        /// </summary>
        private const string SqlDbHealth = @"
SELECT CAST(NULL AS uniqueidentifier),DB_NAME(),DB_NAME(),CONVERT(nvarchar(30),GETDATE(),126),N'سلامت دیتابیس',DB_NAME(),N'SYSTEM',
 SUM(CASE WHEN type_desc='ROWS' THEN size*8.0/1024 ELSE 0 END),
 SUM(CASE WHEN type_desc='LOG' THEN size*8.0/1024 ELSE 0 END),0,0,COUNT(*),0,
 CONVERT(nvarchar(30),DATABASEPROPERTYEX(DB_NAME(),'Status')),N'بررسی وضعیت فایل‌های دیتابیس',
 N'Recovery='+CONVERT(nvarchar(30),DATABASEPROPERTYEX(DB_NAME(),'Recovery')),
 N'UserAccess='+CONVERT(nvarchar(30),DATABASEPROPERTYEX(DB_NAME(),'UserAccess'))
FROM sys.database_files;";
        /// <summary>
        /// One row per file, largest first. A max_size of -1 is kept as -1. Page-based growth is
        /// integer-divided, so 1280 pages shows as 10 MB.
        /// </summary>
        private const string SqlDbGrowth = @"
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),name,name,N'',N'فایل دیتابیس',name,type_desc,
 size*8.0/1024,CASE WHEN max_size=-1 THEN -1 ELSE max_size*8.0/1024 END,growth,0,1,0,type_desc,
 N'اندازه و تنظیم رشد فایل دیتابیس',
 N'Growth='+CASE WHEN is_percent_growth=1 THEN CONVERT(nvarchar(20),growth)+N'%' ELSE CONVERT(nvarchar(20),growth*8/1024)+N' MB' END,N''
FROM sys.database_files ORDER BY size DESC;";
        /// <summary>
        /// With the last full backup 30 hours ago and BackupMaxAgeHours at 24, this yields Amount
        /// 30, CompareAmount 24 and Difference 6. If no backup exists, LastBackup is NULL and the
        /// row still returns with zero amounts after ToDecimal.
        /// </summary>
        private const string SqlBackupHealth = @"
;WITH B AS(
 SELECT MAX(backup_finish_date) LastBackup FROM msdb.dbo.backupset WITH(NOLOCK) WHERE database_name=DB_NAME() AND type='D'
)
SELECT CAST(NULL AS uniqueidentifier),DB_NAME(),DB_NAME(),CONVERT(nvarchar(30),LastBackup,126),N'سلامت پشتیبان‌گیری',DB_NAME(),N'SYSTEM',
 DATEDIFF(HOUR,LastBackup,GETDATE()),@BackupMaxAgeHours,DATEDIFF(HOUR,LastBackup,GETDATE())-@BackupMaxAgeHours,0,1,0,N'',
 N'آخرین Full Backup دیتابیس',N'',N''
FROM B WHERE LastBackup IS NULL OR DATEDIFF(HOUR,LastBackup,GETDATE())>@BackupMaxAgeHours;";
        /// <summary>
        /// Returns a single fixed row when no full backup finished within the last
        /// BackupMaxAgeHours; with 0 the window starts at the current time.
        /// </summary>
        private const string SqlBackupMissing = @"
SELECT CAST(NULL AS uniqueidentifier),DB_NAME(),DB_NAME(),N'',N'پشتیبان‌گیری انجام نشده',DB_NAME(),N'SYSTEM',
 0,0,0,0,1,0,N'',N'Full Backup معتبر در بازه تعیین‌شده یافت نشد',N'',N''
WHERE NOT EXISTS(
 SELECT 1 FROM msdb.dbo.backupset WITH(NOLOCK)
 WHERE database_name=DB_NAME() AND type='D' AND backup_finish_date>=DATEADD(HOUR,-@BackupMaxAgeHours,GETDATE())
);";
        /// <summary>
        /// Lists heartbeats older than the limit or whose Status is not 1, oldest first. Difference
        /// holds seconds over the limit and Count1 holds the queue length.
        /// </summary>
        private const string SqlServiceHealth = @"
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),ServiceInstanceID),MachineName,CONVERT(nvarchar(30),LastHeartbeat,126),
 N'سرویس ایجنت',AgentServiceVersion,N'SYSTEM',DATEDIFF(SECOND,LastHeartbeat,SYSUTCDATETIME()),@HeartbeatMaxAgeSeconds,
 DATEDIFF(SECOND,LastHeartbeat,SYSUTCDATETIME())-@HeartbeatMaxAgeSeconds,0,QueueLength,0,CONVERT(nvarchar(20),Status),
 N'Heartbeat سرویس ایجنت',N'حافظه MB='+CONVERT(nvarchar(50),ISNULL(MemoryMB,0)),N''
FROM Agent.ServiceHeartbeat WITH(NOLOCK)
WHERE DATEDIFF(SECOND,LastHeartbeat,SYSUTCDATETIME())>@HeartbeatMaxAgeSeconds OR Status<>1
ORDER BY LastHeartbeat;";
        /// <summary>
        /// Lists executions that ended in the lookback with a status other than 3, or that carry an
        /// ErrorMessage, newest first. GExecutionID fills EntityGuid.
        /// </summary>
        private const string SqlAgentFailure = @"
SELECT TOP(@MaxRows) e.GExecutionID,CONVERT(nvarchar(50),e.GExecutionID),d.AgentCode,CONVERT(nvarchar(30),e.EndDate,126),
 d.AgentName,d.AgentCode,N'SYSTEM',ISNULL(e.DurationMs,0),0,0,0,ISNULL(e.FindingsCount,0),0,CONVERT(nvarchar(20),e.ExecutionStatus),
 ISNULL(e.ErrorMessage,N'خطای اجرای Agent'),ISNULL(e.ErrorCode,N''),e.DatabaseName
FROM Agent.AgentExecution e WITH(NOLOCK) INNER JOIN Agent.AgentDefinition d WITH(NOLOCK) ON d.GAgentID=e.GAgentID
WHERE e.EndDate>=DATEADD(HOUR,-@FailureLookbackHours,SYSUTCDATETIME()) AND (e.ExecutionStatus NOT IN(3) OR e.ErrorMessage IS NOT NULL)
ORDER BY e.EndDate DESC;";
        /// <summary>
        /// A NULL DurationMs counts as 0, so such rows appear only when TimeoutMs is 0 or less;
        /// longest runs come first.
        /// </summary>
        private const string SqlAgentTimeout = @"
SELECT TOP(@MaxRows) e.GExecutionID,CONVERT(nvarchar(50),e.GExecutionID),d.AgentCode,CONVERT(nvarchar(30),e.EndDate,126),
 d.AgentName,d.AgentCode,N'SYSTEM',ISNULL(e.DurationMs,0),@TimeoutMs,ISNULL(e.DurationMs,0)-@TimeoutMs,0,ISNULL(e.RowsRead,0),0,
 CONVERT(nvarchar(20),e.ExecutionStatus),N'زمان اجرای Agent بیش از حد تنظیم‌شده است',e.DatabaseName,N''
FROM Agent.AgentExecution e WITH(NOLOCK) INNER JOIN Agent.AgentDefinition d WITH(NOLOCK) ON d.GAgentID=e.GAgentID
WHERE e.EndDate>=DATEADD(HOUR,-@FailureLookbackHours,SYSUTCDATETIME()) AND ISNULL(e.DurationMs,0)>=@TimeoutMs
ORDER BY e.DurationMs DESC;";
        /// <summary>
        /// Same shape as the timeout check, but on DatabaseTimeMs against LongQueryMs.
        /// </summary>
        private const string SqlLongQuery = @"
SELECT TOP(@MaxRows) e.GExecutionID,CONVERT(nvarchar(50),e.GExecutionID),d.AgentCode,CONVERT(nvarchar(30),e.EndDate,126),
 d.AgentName,d.AgentCode,N'SYSTEM',ISNULL(e.DatabaseTimeMs,0),@LongQueryMs,ISNULL(e.DatabaseTimeMs,0)-@LongQueryMs,0,ISNULL(e.RowsRead,0),0,
 CONVERT(nvarchar(20),e.ExecutionStatus),N'زمان دسترسی به دیتابیس Agent طولانی است',e.DatabaseName,N''
FROM Agent.AgentExecution e WITH(NOLOCK) INNER JOIN Agent.AgentDefinition d WITH(NOLOCK) ON d.GAgentID=e.GAgentID
WHERE e.EndDate>=DATEADD(HOUR,-@FailureLookbackHours,SYSUTCDATETIME()) AND ISNULL(e.DatabaseTimeMs,0)>=@LongQueryMs
ORDER BY e.DatabaseTimeMs DESC;";
        /// <summary>
        /// HAVING over an ungrouped COUNT gives zero or one row. With a threshold of 50 and 63
        /// waiting executions, the row holds Amount 63, CompareAmount 50 and Difference 13.
        /// </summary>
        private const string SqlQueueBacklog = @"
SELECT CAST(NULL AS uniqueidentifier),N'QUEUE',N'QUEUE',CONVERT(nvarchar(30),SYSUTCDATETIME(),126),N'صف Agent',N'',N'SYSTEM',
 COUNT(*),@QueueThreshold,COUNT(*)-@QueueThreshold,0,COUNT(*),0,N'',N'تعداد اجرای منتظر/درحال اجرا از حد گذشته است',N'',N''
FROM Agent.AgentExecution WITH(NOLOCK)
WHERE ExecutionStatus IN(1,2) HAVING COUNT(*)>@QueueThreshold;";
        /// <summary>
        /// Returns one row when no RemotePolicy has been received or the newest is older than
        /// RemotePolicyMaxAgeHours; Count1 holds the total policy count.
        /// </summary>
        private const string SqlJalnovoConnectivity = @"
;WITH P AS(SELECT MAX(ReceivedDate) LastReceived,COUNT(*) Cnt FROM Agent.RemotePolicy WITH(NOLOCK))
SELECT CAST(NULL AS uniqueidentifier),N'JALNOVO',N'JALNOVO',CONVERT(nvarchar(30),LastReceived,126),N'ارتباط با سایت dalroro',N'',N'SYSTEM',
 DATEDIFF(HOUR,LastReceived,SYSUTCDATETIME()),@RemotePolicyMaxAgeHours,0,0,Cnt,0,N'',
 N'سنجش سلامت ارتباط بر اساس زمان دریافت آخرین RemotePolicy',
 CASE WHEN LastReceived IS NULL THEN N'هنوز RemotePolicy دریافت نشده' ELSE N'آخرین دریافت Policy' END,N''
FROM P WHERE LastReceived IS NULL OR DATEDIFF(HOUR,LastReceived,SYSUTCDATETIME())>@RemotePolicyMaxAgeHours;";
        /// <summary>
        /// Returns one row only when at least one policy is disabled or force-disabled. Amount
        /// holds that count and CompareAmount the total.
        /// </summary>
        private const string SqlLicenseStatus = @"
SELECT CAST(NULL AS uniqueidentifier),N'LICENSE',N'LICENSE',CONVERT(nvarchar(30),SYSUTCDATETIME(),126),N'وضعیت مجوز Agent',N'',N'SYSTEM',
 SUM(CASE WHEN IsForceDisabled=1 OR IsEnabled=0 THEN 1 ELSE 0 END),COUNT(*),0,0,COUNT(*),0,N'',
 N'کنترل محدودیت‌های مرکزی و Policyهای غیرفعال‌کننده',
 N'Policyهای غیرفعال/ForceDisabled='+CONVERT(nvarchar(20),SUM(CASE WHEN IsForceDisabled=1 OR IsEnabled=0 THEN 1 ELSE 0 END)),N''
FROM Agent.RemotePolicy WITH(NOLOCK)
HAVING SUM(CASE WHEN IsForceDisabled=1 OR IsEnabled=0 THEN 1 ELSE 0 END)>0;";
        /// <summary>
        /// Reports active definitions whose AgentVersion is NULL, empty or '0.0.0'.
        /// </summary>
        private const string SqlAgentVersion = @"
SELECT TOP(@MaxRows) d.GAgentID,CONVERT(nvarchar(50),d.GAgentID),d.AgentCode,CONVERT(nvarchar(30),d.ModifiedDate,126),
 d.AgentName,d.AgentCode,N'SYSTEM',0,0,0,0,1,0,d.AgentVersion,N'نسخه Agent ثبت‌شده در کاتالوگ',
 N'MinTorrevanVersion='+ISNULL(d.MinTorrevanVersion,N''),N''
FROM Agent.AgentDefinition d WITH(NOLOCK)
WHERE d.IsActive=1 AND (NULLIF(d.AgentVersion,N'') IS NULL OR d.AgentVersion=N'0.0.0');";
        /// <summary>
        /// Example: a file of 12800 pages with 11520 used has 100 MB in total and 10 MB (10%) free,
        /// so it is reported when DiskFreePercent is 15. ORDER BY 10 sorts on the tenth column,
        /// free MB, smallest first.
        /// </summary>
        private const string SqlDiskSpace = @"
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),name,name,N'',N'فضای فایل دیتابیس',physical_name,type_desc,
 size*8.0/1024,
 CAST(FILEPROPERTY(name,'SpaceUsed') AS bigint)*8.0/1024,
 (size-CAST(FILEPROPERTY(name,'SpaceUsed') AS bigint))*8.0/1024,
 CASE WHEN size>0 THEN (size-CAST(FILEPROPERTY(name,'SpaceUsed') AS bigint))*100.0/size ELSE 0 END,
 1,0,type_desc,N'فضای آزاد فایل دیتابیس',
 physical_name,N''
FROM sys.database_files
WHERE size>0 AND (size-CAST(FILEPROPERTY(name,'SpaceUsed') AS bigint))*100.0/size<@DiskFreePercent
ORDER BY 10;";
        /// <summary>
        /// Returns a row only when the current database is not ONLINE, not MULTI_USER, or
        /// read-only.
        /// </summary>
        private const string SqlSqlHealth = @"
SELECT CAST(NULL AS uniqueidentifier),DB_NAME(),DB_NAME(),N'',N'SQL Server / Database',DB_NAME(),N'SYSTEM',
 0,0,0,0,1,0,state_desc,
 N'کنترل state، recovery و log reuse wait دیتابیس',
 N'Recovery='+recovery_model_desc,
 N'LogReuseWait='+log_reuse_wait_desc
FROM sys.databases WHERE name=DB_NAME() AND (state_desc<>N'ONLINE' OR user_access_desc<>N'MULTI_USER' OR is_read_only=1);";

        /// <summary>
        /// Takes the concrete SqlConnectionFactory because GetAlerts calls ForDatabase on it.
        /// </summary>
        public SystemHealthAgentRepository(SqlConnectionFactory agentDbFactory)
        {
            _agentDbFactory = agentDbFactory ?? throw new ArgumentNullException("agentDbFactory");
        }

        /// <summary>
        /// Runs the check named by agentCode and returns every row it yields; a healthy state
        /// usually gives an empty list.
        /// </summary>
        public IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode,
            int financialYear, SystemHealthQueryOptions o)
        {
            // Null options become all zeros. The MaxRows clamp writes back into the caller's
            // object, for example turning 0 into 1.
            o = o ?? new SystemHealthQueryOptions();
            if (o.MaxRows < 1) o.MaxRows = 1;
            if (o.MaxRows > 5000) o.MaxRows = 5000;
            string a = (agentCode ?? "").ToUpperInvariant();
            // These six checks read DB_NAME(), sys.database_files, sys.databases or msdb for the
            // current database, so they need a connection to databaseName.
            bool businessRead = a == "SYSTEM.DATABASE.HEALTH" || a == "SYSTEM.DATABASE.GROWTH" ||
                a == "SYSTEM.BACKUP.HEALTH" || a == "SYSTEM.BACKUP.MISSING" || a == "SYSTEM.DISK.SPACE" || a == "SYSTEM.SQLSERVER.HEALTH";
            string sql;
            switch (a)
            {
                case "SYSTEM.DATABASE.HEALTH": sql = SqlDbHealth; break;
                case "SYSTEM.DATABASE.GROWTH": sql = SqlDbGrowth; break;
                case "SYSTEM.BACKUP.HEALTH": sql = SqlBackupHealth; break;
                case "SYSTEM.BACKUP.MISSING": sql = SqlBackupMissing; break;
                case "SYSTEM.AGENT_SERVICE.HEALTH": sql = SqlServiceHealth; break;
                case "SYSTEM.AGENT.FAILURE": sql = SqlAgentFailure; break;
                case "SYSTEM.AGENT.TIMEOUT": sql = SqlAgentTimeout; break;
                case "SYSTEM.LONG_QUERY": sql = SqlLongQuery; break;
                case "SYSTEM.QUEUE.BACKLOG": sql = SqlQueueBacklog; break;
                case "SYSTEM.JALNOVO.CONNECTIVITY": sql = SqlJalnovoConnectivity; break;
                case "SYSTEM.LICENSE.STATUS": sql = SqlLicenseStatus; break;
                case "SYSTEM.AGENT.VERSION": sql = SqlAgentVersion; break;
                case "SYSTEM.DISK.SPACE": sql = SqlDiskSpace; break;
                case "SYSTEM.SQLSERVER.HEALTH": sql = SqlSqlHealth; break;
                // An unknown or null code throws, and the message carries the code exactly as
                // passed.
                default: throw new NotSupportedException("System-health agent is not implemented: " + agentCode);
            }
            var list = new List<ControlAlertItem>();
            // The tag passed to ForDatabase uses agentCode in its original casing, not the
            // upper-cased copy.
            SqlConnectionFactory factory = businessRead
                ? _agentDbFactory.ForDatabase(databaseName, "Torrevan.Agent/" + agentCode)
                : _agentDbFactory;
            using (SqlConnection cn = factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                cmd.CommandTimeout = 30;
                // Every candidate is listed, but Add skips names absent from the query text.
                // SqlDbHealth therefore gets no parameters, and SqlBackupHealth gets only
                // @BackupMaxAgeHours.
                Add(cmd, sql, "@DatabaseName", SqlDbType.NVarChar, 128, databaseName);
                Add(cmd, sql, "@FinancialYear", SqlDbType.Int, financialYear);
                Add(cmd, sql, "@MaxRows", SqlDbType.Int, o.MaxRows);
                Add(cmd, sql, "@BackupMaxAgeHours", SqlDbType.Int, o.BackupMaxAgeHours);
                Add(cmd, sql, "@HeartbeatMaxAgeSeconds", SqlDbType.Int, o.HeartbeatMaxAgeSeconds);
                Add(cmd, sql, "@FailureLookbackHours", SqlDbType.Int, o.FailureLookbackHours);
                Add(cmd, sql, "@TimeoutMs", SqlDbType.Int, o.TimeoutMs);
                Add(cmd, sql, "@LongQueryMs", SqlDbType.Int, o.LongQueryMs);
                Add(cmd, sql, "@QueueThreshold", SqlDbType.Int, o.QueueThreshold);
                Add(cmd, sql, "@RemotePolicyMaxAgeHours", SqlDbType.Int, o.RemotePolicyMaxAgeHours);
                AddDecimal(cmd, sql, "@DiskFreePercent", o.DiskFreePercent);
                cn.Open();
                // ReadItem reads ordinals 0 to 16 in ascending order, as SequentialAccess
                // requires.
                using (SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (rd.Read()) list.Add(ReadItem(rd));
                }
            }
            return list;
        }

        /// <summary>
        /// Adds the parameter only when its name appears in the SQL, using a case-insensitive
        /// substring search; a null value is sent as DBNull.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }
        /// <summary>
        /// Sized overload, used for NVarChar values.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, int size, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type, size).Value = value ?? DBNull.Value;
        }
        /// <summary>
        /// Binds as decimal(28,6), so a threshold such as 12.5 is sent without rounding.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd, string sql, string name, decimal value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            SqlParameter p = cmd.Parameters.Add(name, SqlDbType.Decimal);
            p.Precision = 28;
            p.Scale = 6;
            p.Value = value;
        }
        /// <summary>
        /// Accepts a Guid or text that parses as one; NULL or unparseable values give Guid.Empty,
        /// as do the checks that select CAST(NULL AS uniqueidentifier).
        /// </summary>
        private static Guid ToGuid(IDataRecord r, int i)
        {
            if (r.IsDBNull(i)) return Guid.Empty;
            object v = r.GetValue(i);
            if (v is Guid) return (Guid)v;
            Guid g;
            return Guid.TryParse(Convert.ToString(v), out g) ? g : Guid.Empty;
        }
        /// <summary>
        /// Converts any column type to trimmed text; NULL stays null.
        /// </summary>
        private static string ToString(IDataRecord r, int i)
        { return r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i)).Trim(); }
        /// <summary>
        /// Converts numeric SQL results such as DATEDIFF ints or MB expressions to decimal, with
        /// NULL read as 0.
        /// </summary>
        private static decimal ToDecimal(IDataRecord r, int i)
        { return r.IsDBNull(i) ? 0M : Convert.ToDecimal(r.GetValue(i)); }
        /// <summary>
        /// Convert.ToInt32 rounds fractional values to the nearest even integer and throws
        /// OverflowException outside the int range.
        /// </summary>
        private static int ToInt(IDataRecord r, int i)
        { return r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetValue(i)); }
        /// <summary>
        /// Maps the 17 positional columns to fields: identity and text at 0–6, Amount,
        /// CompareAmount, Difference and PercentValue at 7–10, counts at 11–12, then status,
        /// description and two extras.
        /// </summary>
        private static ControlAlertItem ReadItem(IDataRecord rd)
        {
            return new ControlAlertItem
            {
                EntityGuid = ToGuid(rd, 0),
                EntityId = ToString(rd, 1),
                Number = ToString(rd, 2),
                Date = ToString(rd, 3),
                Name = ToString(rd, 4),
                Code = ToString(rd, 5),
                GroupName = ToString(rd, 6),
                Amount = ToDecimal(rd, 7),
                CompareAmount = ToDecimal(rd, 8),
                Difference = ToDecimal(rd, 9),
                PercentValue = ToDecimal(rd, 10),
                Count1 = ToInt(rd, 11),
                Count2 = ToInt(rd, 12),
                Status = ToString(rd, 13),
                Description = ToString(rd, 14),
                Extra1 = ToString(rd, 15),
                Extra2 = ToString(rd, 16)
            };
        }
    }
}
