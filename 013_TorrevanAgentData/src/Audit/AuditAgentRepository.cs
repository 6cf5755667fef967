/*
 * Turns an audit agent code into one of ten fixed SQL Server queries, runs it against a named
 * database and maps each row into a ControlAlertItem. GetAlerts picks the query text and clamps
 * the row limit. It then binds only the parameters whose names appear in that text and streams the
 * rows through ReadItem. Every query returns the same seventeen columns in the same order, so one
 * positional reader serves all of them. The class keeps only the root connection factory, and each
 * call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Data.Audit
{
    public sealed class AuditAgentRepository:IAuditAgentRepository
    {
        private readonly SqlConnectionFactory _rootFactory;
        /// <summary>
        /// V totals the debit, credit and line count of each voucher that is not deleted. D keeps
        /// each combination of date, description (null read as empty), debit, credit and line count
        /// that is shared by more than one voucher. Joining back lists every member of each group:
        /// three vouchers on one date with empty descriptions, 500 debit, 500 credit and 2 lines
        /// each give three rows, each with count 3.
        /// </summary>
        private const string SqlDuplicate=@"
;WITH V AS(
 SELECT s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.CreatedBy,s.SanadDesc,
        SUM(ISNULL(r.Debit,0)) Debit,SUM(ISNULL(r.Credit,0)) Credit,COUNT(*) Lines
 FROM dbo.tblSanad s WITH(NOLOCK) INNER JOIN dbo.tblSanadrad r WITH(NOLOCK) ON r.GSanadID=s.GSanadID
 WHERE s.FinancialYear=@FinancialYear AND s.DeletedBy IS NULL AND s.SanadDate>=@FromDate
 GROUP BY s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.CreatedBy,s.SanadDesc
),D AS(
 SELECT SanadDate,ISNULL(SanadDesc,N'') Descr,Debit,Credit,Lines,COUNT(*) Cnt FROM V
 GROUP BY SanadDate,ISNULL(SanadDesc,N''),Debit,Credit,Lines HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows) v.GSanadID,CONVERT(nvarchar(50),v.SanadID),v.SanadNo,v.SanadDate,N'سند حسابداری',CONVERT(nvarchar(36),v.CreatedBy),N'AUDIT',
 v.Debit+v.Credit,v.Debit,v.Credit,d.Cnt,d.Cnt,0,N'',ISNULL(v.SanadDesc,N''),N'تعداد مشابه: '+CONVERT(nvarchar(20),d.Cnt),N''
FROM V v INNER JOIN D d ON d.SanadDate=v.SanadDate AND d.Descr=ISNULL(v.SanadDesc,N'') AND d.Debit=v.Debit AND d.Credit=v.Credit AND d.Lines=v.Lines
ORDER BY d.Cnt DESC,v.SanadDate DESC OPTION(MAXDOP 1);";
        private const string SqlUserActivity=@"
;WITH U AS(
 SELECT CreatedBy UserId,COUNT(*) Cnt,COUNT(DISTINCT OperKind) Kinds
 FROM dbo.tblSanad WITH(NOLOCK)
 WHERE FinancialYear=@FinancialYear AND SanadDate>=@FromDate AND CreatedBy IS NOT NULL
 GROUP BY CreatedBy
),A AS(SELECT AVG(CONVERT(decimal(28,6),Cnt)) AvgCnt FROM U)
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),u.UserId),CONVERT(nvarchar(50),u.UserId),@ReferenceDate,
 N'فعالیت کاربر',CONVERT(nvarchar(36),u.UserId),N'AUDIT',u.Cnt,ISNULL(a.AvgCnt,0),u.Cnt-ISNULL(a.AvgCnt,0),
 CASE WHEN ISNULL(a.AvgCnt,0)>0 THEN u.Cnt/a.AvgCnt ELSE 0 END,u.Cnt,u.Kinds,N'',N'حجم فعالیت غیرعادی کاربر',
 N'میانگین کاربران: '+CONVERT(nvarchar(50),ISNULL(a.AvgCnt,0)),N''
FROM U u CROSS JOIN A a WHERE a.AvgCnt>0 AND u.Cnt>=a.AvgCnt*@ActivityMultiplier ORDER BY u.Cnt DESC;";
        private const string SqlAfterHours=@"
SELECT TOP(@MaxRows) s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,N'سند حسابداری',CONVERT(nvarchar(36),s.CreatedBy),N'AUDIT',
 ISNULL(x.Amount,0),0,0,0,1,0,N'',ISNULL(s.SanadDesc,N''),N'زمان ثبت: '+ISNULL(s.SanadTime,N''),N''
FROM dbo.tblSanad s WITH(NOLOCK)
OUTER APPLY(SELECT SUM(ABS(ISNULL(r.Debit,0))+ABS(ISNULL(r.Credit,0))) Amount FROM dbo.tblSanadrad r WITH(NOLOCK) WHERE r.GSanadID=s.GSanadID)x
WHERE s.FinancialYear=@FinancialYear AND s.SanadDate>=@FromDate AND s.CreatedBy IS NOT NULL
 AND TRY_CONVERT(int,LEFT(ISNULL(s.SanadTime,N''),2)) IS NOT NULL
 AND (TRY_CONVERT(int,LEFT(s.SanadTime,2))<@StartHour OR TRY_CONVERT(int,LEFT(s.SanadTime,2))>=@EndHour)
ORDER BY s.SanadDate DESC,s.SanadTime DESC;";
        private const string SqlMassDeletion=@"
;WITH X AS(
 SELECT DeletedBy UserId,DeletedDate Dte,COUNT(*) Cnt FROM dbo.tblSanad WITH(NOLOCK)
 WHERE DeletedBy IS NOT NULL AND DeletedDate>=@FromDate GROUP BY DeletedBy,DeletedDate
 UNION ALL
 SELECT TRY_CONVERT(uniqueidentifier,DeletedBy),DeletedDate,COUNT(*) FROM dbo.tblCustomer WITH(NOLOCK)
 WHERE NULLIF(DeletedBy,N'') IS NOT NULL AND DeletedDate>=@FromDate GROUP BY DeletedBy,DeletedDate
)
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),UserId),CONVERT(nvarchar(50),UserId),Dte,N'حذف گروهی',
 CONVERT(nvarchar(36),UserId),N'AUDIT',Cnt,0,Cnt,0,Cnt,0,N'',N'حذف گروهی مشکوک',N'تعداد حذف در روز',N''
FROM X WHERE Cnt>=@MassCount ORDER BY Cnt DESC,Dte DESC;";
        /// <summary>
        /// Has the same shape as the deletion query but groups by LastUpdatedBy and
        /// LastUpdatedDate. A record updated several times is counted once, at its latest update.
        /// </summary>
        private const string SqlMassModification=@"
;WITH X AS(
 SELECT LastUpdatedBy UserId,LastUpdatedDate Dte,COUNT(*) Cnt FROM dbo.tblSanad WITH(NOLOCK)
 WHERE LastUpdatedBy IS NOT NULL AND LastUpdatedDate>=@FromDate GROUP BY LastUpdatedBy,LastUpdatedDate
 UNION ALL
 SELECT TRY_CONVERT(uniqueidentifier,LastUpdatedBy),LastUpdatedDate,COUNT(*) FROM dbo.tblCustomer WITH(NOLOCK)
 WHERE NULLIF(LastUpdatedBy,N'') IS NOT NULL AND LastUpdatedDate>=@FromDate GROUP BY LastUpdatedBy,LastUpdatedDate
)
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),UserId),CONVERT(nvarchar(50),UserId),Dte,N'ویرایش گروهی',
 CONVERT(nvarchar(36),UserId),N'AUDIT',Cnt,0,Cnt,0,Cnt,0,N'',N'ویرایش گروهی مشکوک',N'تعداد ویرایش در روز',N''
FROM X WHERE Cnt>=@MassCount ORDER BY Cnt DESC,Dte DESC;";
        private const string SqlBackdated=@"
SELECT TOP(@MaxRows) s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,N'سند حسابداری',CONVERT(nvarchar(36),s.CreatedBy),N'AUDIT',
 ISNULL(x.Amount,0),0,0,0,1,0,N'',ISNULL(s.SanadDesc,N''),
 N'تاریخ ثبت: '+ISNULL(s.CreatedDate,N''),N'تاریخ سند: '+ISNULL(s.SanadDate,N'')
FROM dbo.tblSanad s WITH(NOLOCK)
OUTER APPLY(SELECT SUM(ABS(ISNULL(r.Debit,0))+ABS(ISNULL(r.Credit,0))) Amount FROM dbo.tblSanadrad r WITH(NOLOCK) WHERE r.GSanadID=s.GSanadID)x
WHERE s.FinancialYear=@FinancialYear AND s.CreatedDate>=@FromDate
 AND NULLIF(s.CreatedDate,N'') IS NOT NULL AND NULLIF(s.SanadDate,N'') IS NOT NULL AND s.SanadDate<s.CreatedDate
ORDER BY s.CreatedDate DESC,s.SanadDate;";
        private const string SqlHighValue=@"
SELECT TOP(@MaxRows) s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,N'سند با مبلغ بالا',CONVERT(nvarchar(36),s.CreatedBy),N'AUDIT',
 x.Amount,0,x.Amount,0,1,0,N'',ISNULL(s.SanadDesc,N''),N'',N''
FROM dbo.tblSanad s WITH(NOLOCK)
CROSS APPLY(SELECT SUM(ABS(ISNULL(r.Debit,0))+ABS(ISNULL(r.Credit,0)))/2.0 Amount FROM dbo.tblSanadrad r WITH(NOLOCK) WHERE r.GSanadID=s.GSanadID)x
WHERE s.FinancialYear=@FinancialYear AND s.SanadDate>=@FromDate AND x.Amount>=@MinimumAmount
ORDER BY x.Amount DESC;";
        private const string SqlCancelRecreate=@"
;WITH C AS(
 SELECT sf.GCustomerID,sf.SaleFactorDate,COUNT(*) CancelCount
 FROM dbo.SaleFactorMaster sf WITH(NOLOCK)
 WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate AND (sf.DeletedBy IS NOT NULL OR ISNULL(sf.EbtalDate,N'')<>N'')
 GROUP BY sf.GCustomerID,sf.SaleFactorDate HAVING COUNT(*)>=2
)
SELECT TOP(@MaxRows) c.GCustomerID,CONVERT(nvarchar(50),c.GCustomerID),ISNULL(tc.CustNo,N''),c.SaleFactorDate,
 ISNULL(tc.CustName,N''),ISNULL(tc.CustNo,N''),N'AUDIT',c.CancelCount,0,c.CancelCount,0,c.CancelCount,0,N'',N'ابطال/حذف مکرر فاکتور',
 N'تعداد در یک روز: '+CONVERT(nvarchar(20),c.CancelCount),N''
FROM C c LEFT JOIN dbo.tblCustomer tc WITH(NOLOCK) ON tc.GCustomerID=c.GCustomerID
WHERE c.CancelCount>=@MassCount ORDER BY c.CancelCount DESC,c.SaleFactorDate DESC;";
        private const string SqlPermissionAbuse=@"
;WITH U AS(
 SELECT CreatedBy UserId,COUNT(*) Cnt,COUNT(DISTINCT OperKind) Kinds,COUNT(DISTINCT SanadDate) Days
 FROM dbo.tblSanad WITH(NOLOCK)
 WHERE FinancialYear=@FinancialYear AND SanadDate>=@FromDate AND CreatedBy IS NOT NULL
 GROUP BY CreatedBy
)
SELECT TOP(@MaxRows) CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),UserId),CONVERT(nvarchar(50),UserId),@ReferenceDate,
 N'الگوی دسترسی/عملیات',CONVERT(nvarchar(36),UserId),N'AUDIT',Cnt,Kinds,Cnt-Kinds,
 CASE WHEN Days>0 THEN CONVERT(decimal(28,6),Cnt)/Days ELSE 0 END,Cnt,Kinds,N'',N'الگوی گسترده عملیات کاربر نیازمند بازبینی دسترسی',
 N'تعداد OperKind متفاوت: '+CONVERT(nvarchar(20),Kinds),N''
FROM U WHERE Kinds>=8 AND Cnt>=@MassCount ORDER BY Kinds DESC,Cnt DESC;";
        private const string SqlMasterDataChange=@"
SELECT TOP(@MaxRows) c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,c.LastUpdatedDate,c.CustName,c.CustNo,N'CUSTOMER',
 0,0,0,0,1,0,ISNULL(c.Status,N''),N'تغییر اطلاعات پایه مشتری',N'ویرایشگر: '+ISNULL(c.LastUpdatedBy,N''),ISNULL(c.Address,N'')
FROM dbo.tblCustomer c WITH(NOLOCK)
WHERE c.LastUpdatedDate>=@FromDate AND NULLIF(c.LastUpdatedBy,N'') IS NOT NULL
ORDER BY c.LastUpdatedDate DESC,c.CustNo;";
        public AuditAgentRepository(SqlConnectionFactory rootFactory)
        {
            _rootFactory=rootFactory?? throw new ArgumentNullException(nameof(rootFactory));
        }

        /// <summary>
        /// agentCode is matched without regard to case, and null becomes empty and is rejected. An
        /// unknown code throws NotSupportedException before any connection is opened. A null
        /// options object is replaced with defaults.
        /// </summary>
        public IReadOnlyList<ControlAlertItem> GetAlerts(
            string databaseName,string agentCode,int financialYear,string referenceDate,string fromDate,AuditQueryOptions o)
        {
            o=o??new AuditQueryOptions();
            // Writes the clamped limit back into the caller's options object, so 0 is stored as 1
            // and 9000 as 5000.
            if(o.MaxRows<1)o.MaxRows=1; if(o.MaxRows>5000)o.MaxRows=5000;
            string sql; switch((agentCode??"").ToUpperInvariant()){
                case "AUDIT.DUPLICATE.TRANSACTION":sql=SqlDuplicate;break;
                case "AUDIT.USER.UNUSUAL_ACTIVITY":sql=SqlUserActivity;break;
                case "AUDIT.AFTER_HOURS.TRANSACTION":sql=SqlAfterHours;break;
                case "AUDIT.MASS.DELETION":sql=SqlMassDeletion;break;
                case "AUDIT.MASS.MODIFICATION":sql=SqlMassModification;break;
                case "AUDIT.BACKDATED.TRANSACTION":sql=SqlBackdated;break;
                case "AUDIT.HIGH_VALUE.TRANSACTION":sql=SqlHighValue;break;
                case "AUDIT.REPEATED.CANCEL_RECREATE":sql=SqlCancelRecreate;break;
                case "AUDIT.PERMISSION.ABUSE":sql=SqlPermissionAbuse;break;
                case "AUDIT.MASTER_DATA.CHANGE":sql=SqlMasterDataChange;break;
                default:throw new NotSupportedException("Audit agent is not implemented: "+agentCode);
            }
            var items=new List<ControlAlertItem>();
            // Narrows the factory to the requested database, with a label built from agentCode as
            // it was passed, not upper-cased.
            SqlConnectionFactory factory=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/"+agentCode);
            using(SqlConnection conn=factory.Create())
            using(SqlCommand cmd=new SqlCommand(sql,conn))
            {
                cmd.CommandTimeout=30;
                // Each helper binds a parameter only if its name appears in the chosen query text,
                // so one list serves all ten queries; @StartHour, for example, is bound only for
                // the after-hours query.
                Add(cmd,sql,"@FinancialYear",SqlDbType.Int,financialYear);
                Add(cmd,sql,"@ReferenceDate",SqlDbType.Char,10,referenceDate);
                Add(cmd,sql,"@FromDate",SqlDbType.Char,10,fromDate);
                Add(cmd,sql,"@MaxRows",SqlDbType.Int,o.MaxRows);
                Add(cmd,sql,"@StartHour",SqlDbType.Int,o.StartHour);
                Add(cmd,sql,"@EndHour",SqlDbType.Int,o.EndHour);
                Add(cmd,sql,"@MassCount",SqlDbType.Int,o.MassCount);
                AddDecimal(cmd,sql,"@MinimumAmount",o.MinimumAmount);
                AddDecimal(cmd,sql,"@ActivityMultiplier",o.ActivityMultiplier);
                conn.Open();
                // SequentialAccess requires columns to be read in ascending order, which ReadItem
                // does from 0 to 16.
                using(SqlDataReader rd=cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    while(rd.Read()) items.Add(ReadItem(rd));
            }
            return items;
        }

        /// <summary>
        /// The name search ignores case, and a null value is sent as DBNull.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,object value)
        {
            if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;
            cmd.Parameters.Add(name,type).Value=value??DBNull.Value;
        }
        /// <summary>
        /// Takes an explicit size, used for the fixed-length char date parameters.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,int size,object value)
        {
            if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;
            cmd.Parameters.Add(name,type,size).Value=value??DBNull.Value;
        }
        /// <summary>
        /// Precision 28 and scale 6 match the decimal(28,6) conversions in the queries.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd,string sql,string name,decimal value)
        {
            if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;
            var p=cmd.Parameters.Add(name,SqlDbType.Decimal); p.Precision=28; p.Scale=6; p.Value=value;
        }
        /// <summary>
        /// Returns Guid.Empty for null or for text that is not a GUID. Values that are not Guid are
        /// parsed from their string form, so text ids can still map.
        /// </summary>
        private static Guid ToGuid(IDataRecord r,int i)
        {
            if(r.IsDBNull(i))return Guid.Empty;
            var o=r.GetValue(i); if(o is Guid)return (Guid)o; Guid g;
            return Guid.TryParse(Convert.ToString(o),out g)?g:Guid.Empty;
        }
        /// <summary>
        /// Trims text and keeps null as null rather than making it empty.
        /// </summary>
        private static string ToString(IDataRecord r,int i){return r.IsDBNull(i)?null:Convert.ToString(r.GetValue(i)).Trim();}
        private static decimal ToDecimal(IDataRecord r,int i){return r.IsDBNull(i)?0m:Convert.ToDecimal(r.GetValue(i));}
        private static int ToInt(IDataRecord r,int i){return r.IsDBNull(i)?0:Convert.ToInt32(r.GetValue(i));}
        /// <summary>
        /// Column positions are fixed: 0 is the guid; 1 to 6 are id, number, date, name, code and
        /// group; 7 to 10 are amount, compare amount, difference and percent; 11 and 12 are two
        /// counts; 13 to 16 are status, description and two extras. Every query must emit them in
        /// this order.
        /// </summary>
        private static ControlAlertItem ReadItem(IDataRecord rd)
        {
            return new ControlAlertItem{
                EntityGuid=ToGuid(rd,0),EntityId=ToString(rd,1),Number=ToString(rd,2),Date=ToString(rd,3),Name=ToString(rd,4),Code=ToString(rd,5),GroupName=ToString(rd,6),Amount=ToDecimal(rd,7),CompareAmount=ToDecimal(rd,8),Difference=ToDecimal(rd,9),PercentValue=ToDecimal(rd,10),Count1=ToInt(rd,11),Count2=ToInt(rd,12),Status=ToString(rd,13),Description=ToString(rd,14),Extra1=ToString(rd,15),Extra2=ToString(rd,16)};
        }
    }
}
