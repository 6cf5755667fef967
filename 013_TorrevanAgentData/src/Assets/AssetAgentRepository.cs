/*
 * Runs one fixed SQL query per asset alert code against a named database and turns each result row
 * into an AssetAlertItem. GetAlerts normalizes its inputs, picks the query text for the code,
 * binds only the parameters that text mentions, opens a connection from the factory and reads the
 * rows by position. Every query returns the same 20 columns in the same order, so a single reader
 * loop serves them all. Most queries start with a shared prefix that totals DemolPrice and finds
 * the latest FactDate per GChattelsID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Data;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Assets
{
    /// <summary>
    /// Read-only asset-accounting analysis repository.
    /// </summary>
    public sealed class AssetAgentRepository : IAssetAgentRepository
    {
        /// <summary>
        /// Root factory; each call derives a per-database factory from it and does not store it.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;
        /// <summary>
        /// Rejects a null factory at construction so later calls can use the field without a check.
        /// </summary>
        public AssetAgentRepository(SqlConnectionFactory rootFactory) { _rootFactory = rootFactory ?? throw new ArgumentNullException("rootFactory"); }
        /// <summary>
        /// Returns at most options.MaxRows alerts for one agent code, or an empty list when nothing
        /// matches. The unknown-code check runs before any connection is made.
        /// </summary>
        public IReadOnlyList<AssetAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, int currentMonth, string referenceDate, string staleDate, AssetQueryOptions options)
        {
            // Only the database name is required; the year, month and date strings pass on as
            // given, and a null string becomes a SQL NULL parameter.
            if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.", "databaseName");
            // A null options argument gets the defaults of a new AssetQueryOptions.
            options = options ?? new AssetQueryOptions();
            // Clamps the row cap to 1..5000, so 0 becomes 1 and 9000 becomes 5000. The clamped
            // value is written back into the caller's options instance.
            if (options.MaxRows < 1) options.MaxRows = 1; if (options.MaxRows > 5000) options.MaxRows = 5000;
            // An out-of-range month such as 0 or 13 is treated as 12 rather than rejected.
            if (currentMonth < 1 || currentMonth > 12) currentMonth = 12;
            string sql;
            // Matching ignores case and surrounding spaces, so " asset.idle " selects SqlIdle. A
            // null code becomes empty and falls to the NotSupportedException.
            switch ((agentCode ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "ASSET.DEPRECIATION.DUE": sql = SqlDepDue; break;
                case "ASSET.DEPRECIATION.CONTROL": sql = SqlDepControl; break;
                case "ASSET.DEPRECIATION.MISSING": sql = SqlDepMissing; break;
                case "ASSET.TRANSFER": sql = SqlTransfer; break;
                case "ASSET.DISPOSAL": sql = SqlDisposal; break;
                case "ASSET.SALE": sql = SqlSale; break;
                case "ASSET.REVALUATION": sql = SqlRevaluation; break;
                case "ASSET.LOCATION": sql = SqlLocation; break;
                case "ASSET.CUSTODIAN": sql = SqlCustodian; break;
                case "ASSET.IDLE": sql = SqlIdle; break;
                case "ASSET.AGE": sql = SqlAge; break;
                case "ASSET.BOOK_VALUE.ANOMALY": sql = SqlBookValue; break;
                case "ASSET.REGISTER.RECONCILIATION": sql = SqlRegister; break;
                default: throw new NotSupportedException("Asset agent is not implemented: " + agentCode);
            }
            var list = new List<AssetAlertItem>();
            // The label passes agentCode as the caller supplied it, not the trimmed upper-case
            // form used by the switch.
            var factory = _rootFactory.ForDatabase(databaseName, "Torrevan.Agent/" + agentCode);
            // Both usings dispose the command and connection even when reading throws partway
            // through.
            using (var conn = factory.Create())
            using (var cmd = new SqlCommand(sql, conn))
            {
                // Allows 30 seconds per query.
                cmd.CommandTimeout = 30;
                // Each Add checks the SQL text first, so queries that never mention
                // @FinancialYear, such as SqlTransfer, get no such parameter. The year is sent as
                // a four-character string.
                Add(cmd, sql, "@FinancialYear", SqlDbType.Char, 4, financialYear.ToString());
                // Formats the month with two digits, so 3 is sent as "03" and compares as text
                // against DemolMonth.
                Add(cmd, sql, "@CurrentMonth", SqlDbType.Char, 2, currentMonth.ToString("00"));
                // A null date string is bound as DBNull, which makes any comparison with it in the
                // SQL unknown.
                Add(cmd, sql, "@ReferenceDate", SqlDbType.Char, 10, referenceDate);
                Add(cmd, sql, "@StaleDate", SqlDbType.Char, 10, staleDate);
                Add(cmd, sql, "@MaxRows", SqlDbType.Int, options.MaxRows);
                Add(cmd, sql, "@AgeYears", SqlDbType.Int, options.AgeYears);
                // The decimal tolerances and the minimum are bound only when the chosen query uses
                // them.
                AddDecimal(cmd, sql, "@MinimumAmount", options.MinimumAmount);
                AddDecimal(cmd, sql, "@BookValueTolerance", options.BookValueTolerance);
                AddDecimal(cmd, sql, "@DepreciationTolerance", options.DepreciationTolerance);
                // The connection opens only after every parameter is bound.
                conn.Open();
                // SequentialAccess requires columns to be read in ascending order. The initializer
                // evaluates left to right, reading ordinals 0 to 19 in sequence, so reordering
                // these assignments or the SELECT lists would break the read.
                using (var r = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                while (r.Read()) list.Add(new AssetAlertItem { EntityGuid = ToGuid(r,0), EntityId = ToString(r,1), Number = ToString(r,2), Date = ToString(r,3), AssetName = ToString(r,4), PlaqueNo = ToString(r,5), AssetKindId = ToGuid(r,6), AssetKindName = ToString(r,7), PurchasePrice = ToDecimal(r,8), Depreciation = ToDecimal(r,9), BookValue = ToDecimal(r,10), CompareValue = ToDecimal(r,11), Count1 = ToInt(r,12), AgeYears = ToInt(r,13), Status = ToString(r,14), Location = ToString(r,15), Custodian = ToString(r,16), Description = ToString(r,17), Extra1 = ToString(r,18), Extra2 = ToString(r,19) });
            }
            // Rows are kept in the order the query's ORDER BY produced.
            return list;
        }
        /// <summary>
        /// Adds the parameter only when its name occurs in the SQL text, compared without case. A
        /// null value becomes DBNull.Value.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, object value) { if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return; cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value; }
        /// <summary>
        /// Same as the overload above, but it also fixes the parameter size, which the char
        /// parameters use.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, int size, object value) { if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return; cmd.Parameters.Add(name, type, size).Value = value ?? DBNull.Value; }
        private static void AddDecimal(SqlCommand cmd, string sql, string name, decimal value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            // Precision 28 and scale 6 set the decimal type the tolerances and the minimum are
            // sent as.
            var p = cmd.Parameters.Add(name, SqlDbType.Decimal); p.Precision = 28; p.Scale = 6; p.Value = value;
        }
        /// <summary>
        /// Returns Guid.Empty for NULL and for text that does not parse. A native Guid is returned
        /// directly, and any other value is parsed from its string form.
        /// </summary>
        private static Guid ToGuid(IDataRecord r,int i){ if(r.IsDBNull(i)) return Guid.Empty; var o=r.GetValue(i); if(o is Guid)return (Guid)o; Guid g; return Guid.TryParse(Convert.ToString(o),out g)?g:Guid.Empty; }
        /// <summary>
        /// Maps NULL to null and trims other values, so padded char columns come back without
        /// trailing spaces.
        /// </summary>
        private static string ToString(IDataRecord r,int i){ return r.IsDBNull(i)?null:Convert.ToString(r.GetValue(i)).Trim(); }
        /// <summary>
        /// NULL reads as 0, so a missing amount cannot be told apart from a real zero.
        /// </summary>
        private static decimal ToDecimal(IDataRecord r,int i){ return r.IsDBNull(i)?0m:Convert.ToDecimal(r.GetValue(i)); }
        /// <summary>
        /// NULL reads as 0 here as well, which covers the count and age columns.
        /// </summary>
        private static int ToInt(IDataRecord r,int i){ return r.IsDBNull(i)?0:Convert.ToInt32(r.GetValue(i)); }

        // Each SQL below uses TOP(@MaxRows); accounting tables are never mutated.
        private const string AssetBase = @"
;WITH D AS
(
 SELECT GChattelsID,SUM(ISNULL(DemolPrice,0)) Dep
 FROM dbo.Demolition WITH(NOLOCK) GROUP BY GChattelsID
),
F AS
(
 SELECT vf.GChattelsID,MAX(vf.FactDate) LastFactDate
 FROM dbo.View_ChattelsFact vf WITH(NOLOCK) GROUP BY vf.GChattelsID
)";

        /// <summary>
        /// Lists assets whose status is not 2 (NULL counts as included), whose DemolTypeCode is
        /// non-zero and not NULL, and whose PayPrice still exceeds the summed DemolPrice. An asset
        /// qualifies only when no Demolition row exists for the given year and month. For example,
        /// PayPrice 1000 with 400 summed gives BookValue 600, and the asset is listed if that month
        /// is missing. The Extra1 message embeds the month and year parameters.
        /// </summary>
        private static readonly string SqlDepDue = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,
 1,0,CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'استهلاک ماه '+@CurrentMonth+N' سال '+@FinancialYear+N' ثبت نشده',
 N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2 AND c.DemolTypeCode<>0
 AND ISNULL(c.PayPrice,0)>ISNULL(d.Dep,0)
 AND NOT EXISTS(SELECT 1 FROM dbo.Demolition x WITH(NOLOCK)
   WHERE x.GChattelsID=c.GChattelsID AND x.DemolYear=@FinancialYear AND x.DemolMonth=@CurrentMonth)
ORDER BY c.ChattelsNo
OPTION(MAXDOP 1);";

        private static readonly string SqlDepControl = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),ISNULL(c.FixDemolPrice,0),
 1,0,CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 CASE WHEN ISNULL(d.Dep,0)>ISNULL(c.PayPrice,0)+@DepreciationTolerance THEN N'استهلاک انباشته بیش از بهای دارایی'
      WHEN EXISTS(SELECT 1 FROM dbo.Demolition x WITH(NOLOCK) WHERE x.GChattelsID=c.GChattelsID AND x.DemolPrice<0) THEN N'استهلاک منفی'
      ELSE N'کنترل استهلاک' END,N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(d.Dep,0)>ISNULL(c.PayPrice,0)+@DepreciationTolerance
 OR EXISTS(SELECT 1 FROM dbo.Demolition x WITH(NOLOCK) WHERE x.GChattelsID=c.GChattelsID AND x.DemolPrice<0)
ORDER BY ABS(ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0)) DESC
OPTION(MAXDOP 1);";

        private static readonly string SqlDepMissing = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,
 1,0,CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'برای سال مالی هیچ رکورد استهلاکی ثبت نشده',N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2 AND c.DemolTypeCode<>0 AND ISNULL(c.PayPrice,0)>=@MinimumAmount
 AND NOT EXISTS(SELECT 1 FROM dbo.Demolition x WITH(NOLOCK) WHERE x.GChattelsID=c.GChattelsID AND x.DemolYear=@FinancialYear)
ORDER BY c.ChattelsNo
OPTION(MAXDOP 1);";

        /// <summary>
        /// Has no shared prefix and reads one row per AssetsTransferDetail. A row is flagged when
        /// the detail has no GChattelsID, the header has no GTocbID, or TransferStatusCode is NULL
        /// or 0. Depreciation is reported as 0, so BookValue equals PayPrice. The Location column
        /// shows the target SubDetailName, and the newest DateLetter comes first.
        /// </summary>
        private static readonly string SqlTransfer = @"
SELECT TOP(@MaxRows)
 d.GAssetsTransferDetailID,CONVERT(nvarchar(50),d.AssetsTransferDetailID),t.AssetsTransferNo,dbo.DateMDToSHD2(t.DateLetter),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),0,ISNULL(c.PayPrice,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(t.TransferStatusCode,0)),ISNULL(vcp.SubDetailName,N''),N'',ISNULL(c.Description,N''),
 N'مرکز مقصد: '+ISNULL(vcp.SubDetailName,N''),N''
FROM dbo.AssetsTransferDetail d WITH(NOLOCK)
INNER JOIN dbo.AssetsTransfer t WITH(NOLOCK) ON t.GAssetsTransferID=d.GAssetsTransferID
LEFT JOIN dbo.ChattelsInfo c WITH(NOLOCK) ON c.GChattelsID=d.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
LEFT JOIN dbo.View_CenterProjects vcp WITH(NOLOCK) ON vcp.GID=t.GTocbID
WHERE d.GChattelsID IS NULL OR t.GTocbID IS NULL OR ISNULL(t.TransferStatusCode,0)=0
ORDER BY t.DateLetter DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Reads one row per AssetsEsghatDetail, totalling DemolPrice for that row's asset through
        /// OUTER APPLY. A row is flagged when the header has no GSanadId or the asset's status is
        /// not 2; a missing asset counts as status 0 and is flagged. Extra1 states which of the two
        /// header cases applies.
        /// </summary>
        private static readonly string SqlDisposal = @"
SELECT TOP(@MaxRows)
 d.GAssetsEsghatDetailID,CONVERT(nvarchar(50),d.AssetsEsghatDetailID),e.AssetsEsghatNo,dbo.DateMDToSHD2(e.DateLetter),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(x.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(x.Dep,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 CASE WHEN e.GSanadId IS NULL THEN N'اسقاط بدون سند حسابداری' ELSE N'اسقاط ثبت‌شده' END,N''
FROM dbo.AssetsEsghatDetail d WITH(NOLOCK)
INNER JOIN dbo.AssetsEsghat e WITH(NOLOCK) ON e.GAssetsEsghatID=d.GAssetsEsghatID
LEFT JOIN dbo.ChattelsInfo c WITH(NOLOCK) ON c.GChattelsID=d.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
OUTER APPLY(SELECT SUM(ISNULL(DemolPrice,0)) Dep FROM dbo.Demolition z WITH(NOLOCK) WHERE z.GChattelsID=d.GChattelsID)x
WHERE e.GSanadId IS NULL OR ISNULL(c.AssetsStatusCode,0)<>2
ORDER BY e.DateLetter DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Works like SqlDisposal over AssetsExitFromOrganDetail, but only for headers whose
        /// ForSale is 1. Status comes from the header's ExitStatusCode instead of the asset.
        /// </summary>
        private static readonly string SqlSale = @"
SELECT TOP(@MaxRows)
 d.GAssetsExitFromOrganDetailID,CONVERT(nvarchar(50),d.AssetsExitFromOrganDetailID),e.AssetsExitFromOrganNo,dbo.DateMDToSHD2(e.DateLetter),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(x.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(x.Dep,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(e.ExitStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 CASE WHEN e.GSanadID IS NULL THEN N'فروش/خروج بدون سند حسابداری' ELSE N'فروش/خروج ثبت‌شده' END,
 CASE WHEN ISNULL(e.ForSale,0)=1 THEN N'برای فروش' ELSE N'خروج سازمان' END
FROM dbo.AssetsExitFromOrganDetail d WITH(NOLOCK)
INNER JOIN dbo.AssetsExitFromOrgan e WITH(NOLOCK) ON e.GAssetsExitFromOrganID=d.GAssetsExitFromOrganID
LEFT JOIN dbo.ChattelsInfo c WITH(NOLOCK) ON c.GChattelsID=d.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
OUTER APPLY(SELECT SUM(ISNULL(DemolPrice,0)) Dep FROM dbo.Demolition z WITH(NOLOCK) WHERE z.GChattelsID=d.GChattelsID)x
WHERE ISNULL(e.ForSale,0)=1 AND (e.GSanadID IS NULL OR ISNULL(c.AssetsStatusCode,0)<>2)
ORDER BY e.DateLetter DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Flags revaluation detail rows with no GChattelsID or with a BuyPrice of 0 or less. The
        /// Number column is the header's AssetsRevaluationID as text, and CompareValue and Extra1
        /// both carry BuyPrice.
        /// </summary>
        private static readonly string SqlRevaluation = @"
SELECT TOP(@MaxRows)
 d.GAssetsRevaluationDetailID,CONVERT(nvarchar(50),d.AssetsRevaluationDetailID),CONVERT(nvarchar(50),r.AssetsRevaluationID),dbo.DateMDToSHD2(r.DateLetter),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),0,ISNULL(c.PayPrice,0),ISNULL(d.BuyPrice,0),1,0,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'ارزش تجدید ارزیابی: '+CONVERT(nvarchar(50),ISNULL(d.BuyPrice,0)),
 CASE WHEN ISNULL(d.BuyPrice,0)<=0 THEN N'ارزش نامعتبر' ELSE N'' END
FROM dbo.AssetsRevaluationDetail d WITH(NOLOCK)
INNER JOIN dbo.AssetsRevaluation r WITH(NOLOCK) ON r.GAssetsRevaluationID=d.GAssetsRevaluationID
LEFT JOIN dbo.ChattelsInfo c WITH(NOLOCK) ON c.GChattelsID=d.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE d.GChattelsID IS NULL OR ISNULL(d.BuyPrice,0)<=0
ORDER BY r.DateLetter DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Lists assets with status not 2 whose GMahalEsteghrarID, GcbID and GDivisionID are all
        /// NULL. Setting any one of the three excludes the asset.
        /// </summary>
        private static readonly string SqlLocation = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'محل استقرار/مرکز هزینه/تقسیم دارایی تعیین نشده',N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2 AND c.GMahalEsteghrarID IS NULL AND c.GcbID IS NULL AND c.GDivisionID IS NULL
ORDER BY c.ChattelsNo
OPTION(MAXDOP 1);";

        /// <summary>
        /// Lists assets with status not 2 that have no AssetsUseSurPlusDetail row whose header
        /// carries a non-NULL GSubDetailId. A header without GSubDetailId does not count.
        /// </summary>
        private static readonly string SqlCustodian = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'تحویل‌گیرنده فعال برای دارایی یافت نشد',N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2
 AND NOT EXISTS
 (
  SELECT 1 FROM dbo.AssetsUseSurPlusDetail ud WITH(NOLOCK)
  INNER JOIN dbo.AssetsUseSurPlus u WITH(NOLOCK) ON u.GAssetsUseSurPlusID=ud.GAssetsUseSurPlusID
  WHERE ud.GChattelsID=c.GChattelsID AND u.GSubDetailId IS NOT NULL
 )
ORDER BY c.ChattelsNo
OPTION(MAXDOP 1);";

        private static readonly string SqlIdle = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(f.LastFactDate,N''),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,1,0,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'آخرین رویداد: '+ISNULL(f.LastFactDate,N''),N'دارایی فاقد رویداد جدید'
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN F f ON f.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2 AND (f.LastFactDate IS NULL OR f.LastFactDate<=@StaleDate)
 AND ISNULL(c.PayPrice,0)>=@MinimumAmount
ORDER BY ISNULL(f.LastFactDate,N''),c.PayPrice DESC
OPTION(MAXDOP 1);";

        private static readonly string SqlAge = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),0,1,
 CASE WHEN TRY_CONVERT(int,LEFT(ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),4)) IS NULL THEN 0
      ELSE TRY_CONVERT(int,LEFT(@ReferenceDate,4))-TRY_CONVERT(int,LEFT(ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),4)) END,
 CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 N'سن دارایی بیش از حد تنظیم‌شده',N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.AssetsStatusCode,1)<>2
 AND TRY_CONVERT(int,LEFT(ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),4)) IS NOT NULL
 AND TRY_CONVERT(int,LEFT(@ReferenceDate,4))-TRY_CONVERT(int,LEFT(ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),4))>=@AgeYears
ORDER BY 14 DESC,c.PayPrice DESC
OPTION(MAXDOP 1);";

        private static readonly string SqlBookValue = AssetBase + @"
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(d.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0),ISNULL(c.FixDemolPrice,0),
 1,0,CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 CASE WHEN ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0)<-@BookValueTolerance THEN N'ارزش دفتری منفی'
      WHEN ISNULL(c.PayPrice,0)<0 THEN N'بهای ثبت دارایی منفی' ELSE N'ارزش دفتری غیرعادی' END,N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN D d ON d.GChattelsID=c.GChattelsID
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
WHERE ISNULL(c.PayPrice,0)<0 OR ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0)<-@BookValueTolerance
ORDER BY (ISNULL(c.PayPrice,0)-ISNULL(d.Dep,0))
OPTION(MAXDOP 1);";

        /// <summary>
        /// Dups counts each non-blank PlaqueNo that occurs more than once, and Count1 shows that
        /// count or 1. A row is flagged for a blank number, a blank plaque, a missing or unmatched
        /// kind, a shared plaque, or status 2 with neither an AssetsEsghatDetail nor an
        /// AssetsExitFromOrganDetail row. The CASE reports the first reason that applies, in that
        /// order. Three assets sharing one plaque each show 3 and sort before the others.
        /// </summary>
        private static readonly string SqlRegister = @"
;WITH Dups AS
(
 SELECT PlaqueNo,COUNT(*) Cnt FROM dbo.ChattelsInfo WITH(NOLOCK)
 WHERE NULLIF(LTRIM(RTRIM(PlaqueNo)),N'') IS NOT NULL
 GROUP BY PlaqueNo HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows)
 c.GChattelsID,CONVERT(nvarchar(50),c.ChattelsID),c.ChattelsNo,ISNULL(c.ChattelsBuyDate,dbo.DateMDToSHD2(c.BuyDate)),
 c.ChattelsName,c.PlaqueNo,c.GChattelsKindID,ISNULL(k.ChattelsKindName,N''),
 ISNULL(c.PayPrice,0),ISNULL(x.Dep,0),ISNULL(c.PayPrice,0)-ISNULL(x.Dep,0),0,
 ISNULL(d.Cnt,1),0,CONVERT(nvarchar(20),ISNULL(c.AssetsStatusCode,0)),N'',N'',ISNULL(c.Description,N''),
 CASE WHEN NULLIF(LTRIM(RTRIM(c.ChattelsNo)),N'') IS NULL THEN N'شماره دارایی خالی'
      WHEN NULLIF(LTRIM(RTRIM(c.PlaqueNo)),N'') IS NULL THEN N'پلاک دارایی خالی'
      WHEN c.GChattelsKindID IS NULL OR k.GChattelsKindID IS NULL THEN N'نوع دارایی نامعتبر'
      WHEN ISNULL(d.Cnt,0)>1 THEN N'پلاک تکراری'
      WHEN ISNULL(c.AssetsStatusCode,1)=2 AND NOT EXISTS(SELECT 1 FROM dbo.AssetsEsghatDetail ed WITH(NOLOCK) WHERE ed.GChattelsID=c.GChattelsID)
        AND NOT EXISTS(SELECT 1 FROM dbo.AssetsExitFromOrganDetail od WITH(NOLOCK) WHERE od.GChattelsID=c.GChattelsID) THEN N'وضعیت خروج بدون عملیات خروج/اسقاط'
      ELSE N'مغایرت ثبت دارایی' END,N''
FROM dbo.ChattelsInfo c WITH(NOLOCK)
LEFT JOIN dbo.ChattelsKind k WITH(NOLOCK) ON k.GChattelsKindID=c.GChattelsKindID
LEFT JOIN Dups d ON d.PlaqueNo=c.PlaqueNo
OUTER APPLY(SELECT SUM(ISNULL(DemolPrice,0)) Dep FROM dbo.Demolition z WITH(NOLOCK) WHERE z.GChattelsID=c.GChattelsID)x
WHERE NULLIF(LTRIM(RTRIM(c.ChattelsNo)),N'') IS NULL
 OR NULLIF(LTRIM(RTRIM(c.PlaqueNo)),N'') IS NULL
 OR c.GChattelsKindID IS NULL OR k.GChattelsKindID IS NULL OR ISNULL(d.Cnt,0)>1
 OR (ISNULL(c.AssetsStatusCode,1)=2
     AND NOT EXISTS(SELECT 1 FROM dbo.AssetsEsghatDetail ed WITH(NOLOCK) WHERE ed.GChattelsID=c.GChattelsID)
     AND NOT EXISTS(SELECT 1 FROM dbo.AssetsExitFromOrganDetail od WITH(NOLOCK) WHERE od.GChattelsID=c.GChattelsID))
ORDER BY ISNULL(d.Cnt,1) DESC,c.ChattelsNo
OPTION(MAXDOP 1);";
    }
}
