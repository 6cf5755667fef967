/*
 * Runs a set of read-only accounting checks against a chosen SQL Server database and returns each
 * finding as an AccountingAlertItem. GetAlerts checks its inputs, clamps the row limit and maps a
 * normalized agent code to one of the SQL constants. Query then opens a connection for that
 * database, binds only the parameters whose names appear in the chosen SQL text, and reads each
 * row by column position. Every SQL constant must return the same fifteen columns in the same
 * order, because the reader fills the item fields by ordinal and never by column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Accounting
{
    /// <summary>
    /// Has no per-call state: the only field is the root connection factory, and each call to
    /// GetAlerts builds its own connection, command and result list.
    /// </summary>
    public sealed class FinancialAccountingRepository : IFinancialAccountingRepository
    {
        /// <summary>
        /// Root factory set once by the constructor; Query derives a per-database factory from it
        /// on every call and leaves the root unchanged.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        private const string SqlUnbalanced = @"
SELECT TOP (@MaxRows)
 s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0))-SUM(ISNULL(r.Credit,0)),
 N'',N'',ISNULL(s.SanadDesc,N''),ISNULL(s.Status,N''),CONVERT(nvarchar(20),s.OperKind),N'',
 COUNT(*),ABS(SUM(ISNULL(r.Debit,0))-SUM(ISNULL(r.Credit,0)))
FROM dbo.tblSanad s WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
GROUP BY s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.SanadDesc,s.Status,s.OperKind
HAVING ABS(SUM(ISNULL(r.Debit,0))-SUM(ISNULL(r.Credit,0)))>@Threshold
ORDER BY ABS(SUM(ISNULL(r.Debit,0))-SUM(ISNULL(r.Credit,0))) DESC,s.SanadDate DESC
OPTION (MAXDOP 1);";

        private const string SqlDraftAging = @"
SELECT TOP (@MaxRows)
 s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,
 ISNULL(SUM(r.Debit),0),ISNULL(SUM(r.Credit),0),ISNULL(SUM(r.Debit-r.Credit),0),
 N'',N'',ISNULL(s.SanadDesc,N''),ISNULL(s.Status,N''),CONVERT(nvarchar(20),s.OperKind),N'',
 COUNT(r.GSanadradID),0
FROM dbo.tblSanad s WITH (NOLOCK)
LEFT JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
WHERE s.FinancialYear=@FinancialYear AND s.Status='0' AND s.SanadDate<=@BeforeDate
GROUP BY s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.SanadDesc,s.Status,s.OperKind
ORDER BY s.SanadDate,s.SanadNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// V totals each voucher; D groups those totals by date, OperKind, description, debit,
        /// credit and line count, and keeps groups with more than one voucher. Joining V back to D
        /// returns every member of each group, with the group size in the Count1 column, so three
        /// matching vouchers give three rows, each with count 3.
        /// </summary>
        private const string SqlDuplicateVoucher = @"
;WITH V AS
(
 SELECT s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.SanadDesc,s.Status,s.OperKind,
        SUM(ISNULL(r.Debit,0)) Debit,SUM(ISNULL(r.Credit,0)) Credit,COUNT(*) LineCount
 FROM dbo.tblSanad s WITH (NOLOCK)
 INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
 WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND s.SanadDate>=@FromDate
 GROUP BY s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.SanadDesc,s.Status,s.OperKind
),
D AS
(
 SELECT SanadDate,OperKind,ISNULL(SanadDesc,N'') SanadDesc,Debit,Credit,LineCount,COUNT(*) Cnt
 FROM V
 GROUP BY SanadDate,OperKind,ISNULL(SanadDesc,N''),Debit,Credit,LineCount
 HAVING COUNT(*)>1
)
SELECT TOP (@MaxRows)
 v.GSanadID,CONVERT(nvarchar(50),v.SanadID),v.SanadNo,v.SanadDate,
 v.Debit,v.Credit,v.Debit-v.Credit,N'',N'',ISNULL(v.SanadDesc,N''),ISNULL(v.Status,N''),
 CONVERT(nvarchar(20),v.OperKind),N'تعداد اسناد مشابه: '+CONVERT(nvarchar(20),d.Cnt),d.Cnt,v.Debit
FROM V v
INNER JOIN D d ON d.SanadDate=v.SanadDate AND d.OperKind=v.OperKind
 AND d.SanadDesc=ISNULL(v.SanadDesc,N'') AND d.Debit=v.Debit AND d.Credit=v.Credit AND d.LineCount=v.LineCount
ORDER BY d.Cnt DESC,v.SanadDate DESC,v.SanadNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// NoInt is the trimmed voucher number as an int, or NULL when it is blank or not numeric;
        /// LAG gives the previous number in numeric order. Rows are reported when the number is
        /// unusable, or when it jumps over values. Example: 101 followed by 105 gives a gap of
        /// 105-101-1 = 3. Equal numbers give no gap and are not reported. A row whose PrevNo is
        /// NULL is only reported when its own number is unusable.
        /// </summary>
        private const string SqlMissingVoucherNumber = @"
;WITH N AS
(
 SELECT s.GSanadID,s.SanadID,s.SanadNo,s.SanadDate,s.SanadDesc,s.Status,
        TRY_CONVERT(int,NULLIF(LTRIM(RTRIM(s.SanadNo)),'')) NoInt,
        LAG(TRY_CONVERT(int,NULLIF(LTRIM(RTRIM(s.SanadNo)),'')))
          OVER(ORDER BY TRY_CONVERT(int,NULLIF(LTRIM(RTRIM(s.SanadNo)),'')),s.SanadID) PrevNo
 FROM dbo.tblSanad s WITH (NOLOCK)
 WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
)
SELECT TOP (@MaxRows)
 GSanadID,CONVERT(nvarchar(50),SanadID),SanadNo,SanadDate,
 0,0,0,N'',N'',ISNULL(SanadDesc,N''),ISNULL(Status,N''),
 CASE WHEN NoInt IS NULL THEN N'شماره سند خالی یا غیرعددی است'
      ELSE N'شماره قبلی: '+CONVERT(nvarchar(20),PrevNo) END,
 CASE WHEN NoInt IS NULL THEN N'' ELSE N'فاصله شماره: '+CONVERT(nvarchar(20),NoInt-PrevNo-1) END,
 CASE WHEN NoInt IS NULL THEN 1 ELSE NoInt-PrevNo-1 END,0
FROM N
WHERE NoInt IS NULL OR (PrevNo IS NOT NULL AND NoInt>PrevNo+1)
ORDER BY CASE WHEN NoInt IS NULL THEN 0 ELSE NoInt END
OPTION (MAXDOP 1);";

        private const string SqlVoucherDateAnomaly = @"
SELECT TOP (@MaxRows)
 s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,
 0,0,0,N'',N'',ISNULL(s.SanadDesc,N''),ISNULL(s.Status,N''),
 N'سال مالی رکورد: '+CONVERT(nvarchar(10),ISNULL(s.FinancialYear,0)),N'',1,0
FROM dbo.tblSanad s WITH (NOLOCK)
WHERE ISNULL(s.Status,'')<>'9' AND ISNULL(s.FinancialYear,@FinancialYear)=@FinancialYear AND
(
 s.FinancialYear IS NULL
 OR LEN(ISNULL(s.SanadDate,''))<>10
 OR SUBSTRING(ISNULL(s.SanadDate,''),5,1)<>'/'
 OR SUBSTRING(ISNULL(s.SanadDate,''),8,1)<>'/'
 OR TRY_CONVERT(int,LEFT(ISNULL(s.SanadDate,''),4))<>@FinancialYear
 OR TRY_CONVERT(int,SUBSTRING(ISNULL(s.SanadDate,''),6,2)) NOT BETWEEN 1 AND 12
 OR TRY_CONVERT(int,RIGHT(ISNULL(s.SanadDate,''),2)) NOT BETWEEN 1 AND 31
)
ORDER BY s.SanadDate,s.SanadNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Reports one row per voucher line. The CASE gives the first reason that applies: no
        /// account on the line, an account missing from tblCoding, or an account whose Status is
        /// '0'. A NULL coding Status counts as '1' and is not reported.
        /// </summary>
        private const string SqlVoucherAccountAnomaly = @"
SELECT TOP (@MaxRows)
 r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
 ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
 CASE WHEN r.GAccID IS NULL THEN N'حساب در آرتیکل تعیین نشده'
      WHEN c.GAccID IS NULL THEN N'حساب آرتیکل در کدینگ وجود ندارد'
      WHEN ISNULL(c.Status,'1')='0' THEN N'از حساب غیرفعال استفاده شده'
      ELSE N'' END,
 N'',1,ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND (r.GAccID IS NULL OR c.GAccID IS NULL OR ISNULL(c.Status,'1')='0')
ORDER BY s.SanadDate DESC,s.SanadNo,r.SanadradID
OPTION (MAXDOP 1);";

        private const string SqlUnusualAccountUsage = @"
;WITH G AS
(
 SELECT c.GAccID,c.AccCode,c.AccName,
  SUM(CASE WHEN s.SanadDate>=@FromDate AND s.SanadDate<=@ReferenceDate THEN 1 ELSE 0 END) RecentCnt,
  SUM(CASE WHEN s.SanadDate<@FromDate THEN 1 ELSE 0 END) BaselineCnt,
  MAX(s.SanadDate) LastDate
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 INNER JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
 WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
   AND s.SanadDate>=@BeforeDate AND s.SanadDate<=@ReferenceDate
 GROUP BY c.GAccID,c.AccCode,c.AccName
)
SELECT TOP (@MaxRows)
 GAccID,CONVERT(nvarchar(50),GAccID),AccCode,LastDate,
 0,0,0,AccCode,AccName,N'',N'',
 N'تعداد دوره اخیر: '+CONVERT(nvarchar(20),RecentCnt),
 N'تعداد دوره مبنا: '+CONVERT(nvarchar(20),BaselineCnt),
 RecentCnt,CONVERT(decimal(26,4),BaselineCnt)
FROM G
WHERE RecentCnt>=@MinCount
 AND BaselineCnt>0
 AND CONVERT(decimal(26,4),RecentCnt) >
     (CONVERT(decimal(26,4),BaselineCnt) * @RecentDays / NULLIF(CONVERT(decimal(26,4),@BaselineDays),0)) * @Multiplier
ORDER BY RecentCnt DESC
OPTION (MAXDOP 1);";

        private const string SqlUnexpectedDebit = @"
SELECT TOP (@MaxRows)
 c.GAccID,CONVERT(nvarchar(50),c.AccID),c.AccCode,MAX(s.SanadDate),
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)),
 c.AccCode,c.AccName,N'',ISNULL(c.CredKind,N''),N'ماهیت حساب: بستانکار',N'',COUNT(*),
 ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))
FROM dbo.tblCoding c WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND c.CredKind='2'
GROUP BY c.GAccID,c.AccID,c.AccCode,c.AccName,c.CredKind
HAVING SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))>@MinimumAmount
ORDER BY SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlUnexpectedCredit = @"
SELECT TOP (@MaxRows)
 c.GAccID,CONVERT(nvarchar(50),c.AccID),c.AccCode,MAX(s.SanadDate),
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)),
 c.AccCode,c.AccName,N'',ISNULL(c.CredKind,N''),N'ماهیت حساب: بدهکار',N'',COUNT(*),
 ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))
FROM dbo.tblCoding c WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND c.CredKind='1'
GROUP BY c.GAccID,c.AccID,c.AccCode,c.AccName,c.CredKind
HAVING SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))<(-1*@MinimumAmount)
ORDER BY SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
OPTION (MAXDOP 1);";

        private const string SqlTemporaryBalance = @"
SELECT TOP (@MaxRows)
 c.GAccID,CONVERT(nvarchar(50),c.AccID),c.AccCode,MAX(s.SanadDate),
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)),
 c.AccCode,c.AccName,N'',ISNULL(c.TempKind,N''),N'حساب موقت',N'',COUNT(*),
 ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))
FROM dbo.tblCoding c WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND c.TempKind='1'
GROUP BY c.GAccID,c.AccID,c.AccCode,c.AccName,c.TempKind
HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@MinimumAmount
ORDER BY ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Picks accounts only by substring matches on AccName against three fixed phrases, then
        /// applies the same absolute-balance threshold as the other balance checks. Renaming an
        /// account changes whether it is checked.
        /// </summary>
        private const string SqlSuspenseBalance = @"
SELECT TOP (@MaxRows)
 c.GAccID,CONVERT(nvarchar(50),c.AccID),c.AccCode,MAX(s.SanadDate),
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)),
 c.AccCode,c.AccName,N'',ISNULL(c.Status,N''),N'تشخیص بر اساس نام حساب واسط/معلق',N'',COUNT(*),
 ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))
FROM dbo.tblCoding c WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND (c.AccName LIKE N'%واسط%' OR c.AccName LIKE N'%معلق%' OR c.AccName LIKE N'%در انتظار%')
GROUP BY c.GAccID,c.AccID,c.AccCode,c.AccName,c.Status
HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@MinimumAmount
ORDER BY ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))) DESC
OPTION (MAXDOP 1);";

        private const string SqlOpenBalance = @"
SELECT TOP (@MaxRows)
 c.GAccID,CONVERT(nvarchar(50),c.AccID),c.AccCode,MAX(s.SanadDate),
 SUM(ISNULL(r.Debit,0)),SUM(ISNULL(r.Credit,0)),SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)),
 c.AccCode,c.AccName,N'',ISNULL(c.Status,N''),N'آخرین گردش قدیمی‌تر از حد تعیین‌شده',N'',COUNT(*),
 ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))
FROM dbo.tblCoding c WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
GROUP BY c.GAccID,c.AccID,c.AccCode,c.AccName,c.Status
HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@MinimumAmount
   AND MAX(s.SanadDate)<=@BeforeDate
ORDER BY MAX(s.SanadDate),ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))) DESC
OPTION (MAXDOP 1);";

        private const string SqlMonthClosing = @"
DECLARE @Month char(7);
SELECT @Month=MAX(LEFT(SanadDate,7))
FROM dbo.tblSanad WITH (NOLOCK)
WHERE FinancialYear=@FinancialYear AND ISNULL(Status,'')<>'9';

;WITH Issues AS
(
 SELECT N'DRAFT' Code,N'اسناد موقت دوره' Title,COUNT(*) Cnt
 FROM dbo.tblSanad WITH (NOLOCK)
 WHERE FinancialYear=@FinancialYear AND Status='0' AND LEFT(SanadDate,7)=@Month
 UNION ALL
 SELECT N'UNBALANCED',N'اسناد نامتوازن دوره',COUNT(*) FROM
 (
   SELECT s.GSanadID
   FROM dbo.tblSanad s WITH (NOLOCK)
   INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
   WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND LEFT(s.SanadDate,7)=@Month
   GROUP BY s.GSanadID
   HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@Threshold
 ) x
 UNION ALL
 SELECT N'NO_ACCOUNT',N'آرتیکل‌های بدون حساب معتبر',COUNT(*)
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
 WHERE s.FinancialYear=@FinancialYear AND LEFT(s.SanadDate,7)=@Month AND (r.GAccID IS NULL OR c.GAccID IS NULL)
 UNION ALL
 SELECT N'WEAK_DESC',N'آرتیکل‌های فاقد شرح مناسب',COUNT(*)
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 WHERE s.FinancialYear=@FinancialYear AND LEFT(s.SanadDate,7)=@Month
   AND LEN(LTRIM(RTRIM(ISNULL(r.Description,N''))))<@MinDescriptionLength
)
SELECT TOP (@MaxRows)
 CAST(NULL AS uniqueidentifier),Code,Code,ISNULL(@Month,N''),0,0,0,N'',N'',Title,N'',
 N'ماه: '+ISNULL(@Month,N''),N'',Cnt,CONVERT(decimal(26,4),Cnt)
FROM Issues WHERE Cnt>0
ORDER BY Cnt DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Year-wide version of the closing summary, with no month filter. TEMP_BALANCE puts the
        /// sum of the absolute balances in Value1, while the other issues repeat their count there.
        /// The date column carries the financial year as text.
        /// </summary>
        private const string SqlYearClosing = @"
;WITH Issues AS
(
 SELECT N'DRAFT' Code,N'اسناد موقت سال' Title,COUNT(*) Cnt,CONVERT(decimal(26,4),COUNT(*)) Val
 FROM dbo.tblSanad WITH (NOLOCK)
 WHERE FinancialYear=@FinancialYear AND Status='0'
 UNION ALL
 SELECT N'UNBALANCED',N'اسناد نامتوازن سال',COUNT(*),CONVERT(decimal(26,4),COUNT(*)) FROM
 (
   SELECT s.GSanadID
   FROM dbo.tblSanad s WITH (NOLOCK)
   INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
   WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
   GROUP BY s.GSanadID
   HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@Threshold
 ) x
 UNION ALL
 SELECT N'TEMP_BALANCE',N'حساب‌های موقت دارای مانده',COUNT(*),ISNULL(SUM(ABS(Balance)),0) FROM
 (
   SELECT c.GAccID,SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)) Balance
   FROM dbo.tblCoding c WITH (NOLOCK)
   INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GAccID=c.GAccID
   INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
   WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND c.TempKind='1'
   GROUP BY c.GAccID
   HAVING ABS(SUM(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)))>@MinimumAmount
 ) t
 UNION ALL
 SELECT N'NO_ACCOUNT',N'آرتیکل‌های بدون حساب معتبر',COUNT(*),CONVERT(decimal(26,4),COUNT(*))
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
 WHERE s.FinancialYear=@FinancialYear AND (r.GAccID IS NULL OR c.GAccID IS NULL)
)
SELECT TOP (@MaxRows)
 CAST(NULL AS uniqueidentifier),Code,Code,CONVERT(nvarchar(10),@FinancialYear),0,0,0,N'',N'',Title,N'',
 N'سال مالی: '+CONVERT(nvarchar(10),@FinancialYear),N'',Cnt,Val
FROM Issues WHERE Cnt>0
ORDER BY Cnt DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Invalid gives each tblCoding row its first failing rule, in CASE order: blank code,
        /// blank name, self-parent, then missing parent. Dup returns one row per non-blank AccCode
        /// that occurs more than once, using MIN for the identity columns, so the GUID shown is one
        /// of the duplicates and not all of them. The reason appears in both the description and
        /// the Extra1 columns.
        /// </summary>
        private const string SqlCodingValidation = @"
;WITH Invalid AS
(
 SELECT c.GAccID,CONVERT(nvarchar(50),c.AccID) EntityId,c.AccCode,c.AccName,c.Status,
   CASE WHEN NULLIF(LTRIM(RTRIM(c.AccCode)),'') IS NULL THEN N'کد حساب خالی است'
        WHEN NULLIF(LTRIM(RTRIM(c.AccName)),'') IS NULL THEN N'نام حساب خالی است'
        WHEN c.GParentID=c.GAccID THEN N'حساب والد خود حساب است'
        WHEN c.GParentID IS NOT NULL AND p.GAccID IS NULL THEN N'حساب والد وجود ندارد'
        ELSE N'' END Reason
 FROM dbo.tblCoding c WITH (NOLOCK)
 LEFT JOIN dbo.tblCoding p WITH (NOLOCK) ON p.GAccID=c.GParentID
 WHERE NULLIF(LTRIM(RTRIM(c.AccCode)),'') IS NULL
    OR NULLIF(LTRIM(RTRIM(c.AccName)),'') IS NULL
    OR c.GParentID=c.GAccID
    OR (c.GParentID IS NOT NULL AND p.GAccID IS NULL)
),
Dup AS
(
 SELECT MIN(c.GAccID) GAccID,MIN(CONVERT(nvarchar(50),c.AccID)) EntityId,c.AccCode,
        MIN(c.AccName) AccName,MIN(ISNULL(c.Status,N'')) Status,
        N'کد حساب تکراری است' Reason,COUNT(*) Cnt
 FROM dbo.tblCoding c WITH (NOLOCK)
 WHERE NULLIF(LTRIM(RTRIM(c.AccCode)),'') IS NOT NULL
 GROUP BY c.AccCode HAVING COUNT(*)>1
),
AllIssues AS
(
 SELECT GAccID,EntityId,AccCode,AccName,Status,Reason,1 Cnt FROM Invalid
 UNION ALL
 SELECT GAccID,EntityId,AccCode,AccName,Status,Reason,Cnt FROM Dup
)
SELECT TOP (@MaxRows)
 GAccID,EntityId,AccCode,N'',0,0,0,ISNULL(AccCode,N''),ISNULL(AccName,N''),Reason,ISNULL(Status,N''),
 Reason,N'',Cnt,CONVERT(decimal(26,4),Cnt)
FROM AllIssues
ORDER BY Cnt DESC,AccCode
OPTION (MAXDOP 1);";

        /// <summary>
        /// Flags voucher lines whose account is mapped to a detail group at level 4, 5 or 6, where
        /// that group has at least one entry with a CostKindID. The line is reported when the
        /// sub-detail column for that level is empty: GSubDetailID, GSubDetailID5 or GSubDetailID6.
        /// An account mapped at several levels can give one row per missing level.
        /// </summary>
        private const string SqlCostCenterValidation = @"
SELECT TOP (@MaxRows)
 r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
 ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
 N'سطح مرکز هزینه موردنیاز: '+CONVERT(nvarchar(10),m.LevelCode),
 N'گروه تفصیلی: '+CONVERT(nvarchar(36),m.GDetailID),1,ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
INNER JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
INNER JOIN dbo.Coding2DetailGroup m WITH (NOLOCK) ON m.GAccID=r.GAccID AND m.LevelCode IN (4,5,6)
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND EXISTS
 (
   SELECT 1 FROM dbo.tblSubDetailGroup sd WITH (NOLOCK)
   WHERE sd.GDetailID=m.GDetailID AND sd.CostKindID IS NOT NULL
 )
 AND ((m.LevelCode=4 AND r.GSubDetailID IS NULL)
   OR (m.LevelCode=5 AND r.GSubDetailID5 IS NULL)
   OR (m.LevelCode=6 AND r.GSubDetailID6 IS NULL))
ORDER BY s.SanadDate DESC,s.SanadNo,r.SanadradID
OPTION (MAXDOP 1);";

        /// <summary>
        /// For each mapped level, the CASE picks the matching sub-detail column from the line and
        /// LEFT JOINs it to tblSubDetailGroup. A line is reported when nothing matches or when the
        /// match belongs to a different detail group than the mapping requires. Extra2 holds the
        /// reason.
        /// </summary>
        private const string SqlSubledgerValidation = @"
SELECT TOP (@MaxRows)
 r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
 ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
 N'سطح تفصیلی: '+CONVERT(nvarchar(10),m.LevelCode),
 CASE WHEN chosen.GSubDetailID IS NULL THEN N'تفصیلی تعیین نشده/نامعتبر است'
      WHEN chosen.GDetailID<>m.GDetailID THEN N'تفصیلی از گروه مجاز حساب نیست' ELSE N'' END,
 1,ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
INNER JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
INNER JOIN dbo.Coding2DetailGroup m WITH (NOLOCK) ON m.GAccID=r.GAccID AND m.LevelCode IN (4,5,6)
LEFT JOIN dbo.tblSubDetailGroup chosen WITH (NOLOCK)
 ON chosen.GSubDetailID=CASE m.LevelCode WHEN 4 THEN r.GSubDetailID WHEN 5 THEN r.GSubDetailID5 WHEN 6 THEN r.GSubDetailID6 END
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND (chosen.GSubDetailID IS NULL OR chosen.GDetailID<>m.GDetailID)
ORDER BY s.SanadDate DESC,s.SanadNo,r.SanadradID
OPTION (MAXDOP 1);";

        private const string SqlDescriptionQuality = @"
SELECT TOP (@MaxRows)
 r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
 ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
 N'طول شرح: '+CONVERT(nvarchar(10),LEN(LTRIM(RTRIM(ISNULL(r.Description,N''))))),
 ISNULL(s.SanadDesc,N''),LEN(LTRIM(RTRIM(ISNULL(r.Description,N'')))),
 ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND LEN(LTRIM(RTRIM(ISNULL(r.Description,N''))))<@MinDescriptionLength
ORDER BY s.SanadDate DESC,s.SanadNo,r.SanadradID
OPTION (MAXDOP 1);";

        private const string SqlAmountAnomaly = @"
DECLARE @AvgAmount decimal(26,4);
SELECT @AvgAmount=AVG(CONVERT(decimal(26,4),CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END))
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND s.SanadDate>=@FromDate
 AND (CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END)>=@MinimumAmount;

SELECT TOP (@MaxRows)
 r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
 ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
 N'میانگین دوره: '+CONVERT(nvarchar(50),ISNULL(@AvgAmount,0)),
 N'ضریب: '+CONVERT(nvarchar(50),@Multiplier),1,
 CONVERT(decimal(26,4),CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END)
FROM dbo.tblSanadrad r WITH (NOLOCK)
INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
 AND s.SanadDate>=@FromDate
 AND @AvgAmount>0
 AND (CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END)>=@MinimumAmount
 AND (CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END)>=(@AvgAmount*@Multiplier)
ORDER BY (CASE WHEN ISNULL(r.Debit,0)>0 THEN r.Debit ELSE r.Credit END) DESC
OPTION (MAXDOP 1);";

        private const string SqlTrialBalance = @"
SELECT
 CAST(NULL AS uniqueidentifier),N'TRIAL_BALANCE',N'TRIAL_BALANCE',CONVERT(nvarchar(10),@FinancialYear),
 ISNULL(SUM(r.Debit),0),ISNULL(SUM(r.Credit),0),ISNULL(SUM(r.Debit-r.Credit),0),
 N'',N'',N'خلاصه تراز آزمایشی',N'',
 N'تعداد اسناد: '+CONVERT(nvarchar(20),COUNT(DISTINCT s.GSanadID)),
 N'تعداد حساب‌ها: '+CONVERT(nvarchar(20),COUNT(DISTINCT r.GAccID)),
 COUNT(DISTINCT s.GSanadID),ABS(ISNULL(SUM(r.Debit-r.Credit),0))
FROM dbo.tblSanad s WITH (NOLOCK)
INNER JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
OPTION (MAXDOP 1);";

        /// <summary>
        /// Combines three checks. Lines whose parent voucher does not exist are checked in every
        /// year, because the missing voucher carries no year. Vouchers with no lines are checked
        /// only within the year. Lines with a negative amount, with both sides positive, or with
        /// both sides zero are also checked within the year. Every branch names its columns in the
        /// first SELECT so that the outer query can sort all rows by Val.
        /// </summary>
        private const string SqlLedgerControl = @"
;WITH Issues AS
(
 SELECT r.GSanadradID EntityGuid,CONVERT(nvarchar(50),r.SanadradID) EntityId,N'' Number,N'' Dte,
        ISNULL(r.Debit,0) Debit,ISNULL(r.Credit,0) Credit,ISNULL(r.Debit,0)-ISNULL(r.Credit,0) Balance,
        N'' AccCode,N'' AccName,ISNULL(r.Description,N'') Descr,N'' St,
        N'آرتیکل بدون سند مادر' Reason,N'' Extra2,1 Cnt,ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0)) Val
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 LEFT JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 WHERE s.GSanadID IS NULL
 UNION ALL
 SELECT s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,0,0,0,N'',N'',ISNULL(s.SanadDesc,N''),ISNULL(s.Status,N''),
        N'سند بدون آرتیکل',N'',1,0
 FROM dbo.tblSanad s WITH (NOLOCK)
 LEFT JOIN dbo.tblSanadrad r WITH (NOLOCK) ON r.GSanadID=s.GSanadID
 WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9' AND r.GSanadradID IS NULL
 UNION ALL
 SELECT r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,
        ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),
        ISNULL(c.AccCode,N''),ISNULL(c.AccName,N''),ISNULL(r.Description,N''),ISNULL(s.Status,N''),
        CASE WHEN ISNULL(r.Debit,0)<0 OR ISNULL(r.Credit,0)<0 THEN N'مبلغ منفی در آرتیکل'
             WHEN ISNULL(r.Debit,0)>0 AND ISNULL(r.Credit,0)>0 THEN N'آرتیکل همزمان بدهکار و بستانکار'
             ELSE N'آرتیکل صفر' END,N'',1,ABS(ISNULL(r.Debit,0)-ISNULL(r.Credit,0))
 FROM dbo.tblSanadrad r WITH (NOLOCK)
 INNER JOIN dbo.tblSanad s WITH (NOLOCK) ON s.GSanadID=r.GSanadID
 LEFT JOIN dbo.tblCoding c WITH (NOLOCK) ON c.GAccID=r.GAccID
 WHERE s.FinancialYear=@FinancialYear AND ISNULL(s.Status,'')<>'9'
   AND (ISNULL(r.Debit,0)<0 OR ISNULL(r.Credit,0)<0
     OR (ISNULL(r.Debit,0)>0 AND ISNULL(r.Credit,0)>0)
     OR (ISNULL(r.Debit,0)=0 AND ISNULL(r.Credit,0)=0))
)
SELECT TOP (@MaxRows)
 EntityGuid,EntityId,Number,Dte,Debit,Credit,Balance,AccCode,AccName,Descr,St,Reason,Extra2,Cnt,Val
FROM Issues
ORDER BY Val DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Requires a root factory; a null argument fails here and not later inside Query.
        /// </summary>
        public FinancialAccountingRepository(SqlConnectionFactory rootFactory)
        {
            _rootFactory = rootFactory ?? throw new ArgumentNullException("rootFactory");
        }

        /// <summary>
        /// Returns the findings for one check. databaseName selects the target database, agentCode
        /// selects the SQL, and the date strings and options feed whichever parameters that SQL
        /// uses. A blank database name or code throws ArgumentException, and an unknown code throws
        /// NotSupportedException.
        /// </summary>
        public IReadOnlyList<AccountingAlertItem> GetAlerts(
            string databaseName,
            string agentCode,
            int financialYear,
            string referenceDate,
            string fromDate,
            string beforeDate,
            AccountingQueryOptions options)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
            {
                throw new ArgumentException("Database name is required.", "databaseName");
            }
            if (string.IsNullOrWhiteSpace(agentCode))
            {
                throw new ArgumentException("Agent code is required.", "agentCode");
            }

            // A null options argument is replaced with defaults. A non-null one is changed in
            // place by the clamping below, so the caller sees the adjusted MaxRows.
            options = options ?? new AccountingQueryOptions();
            // Keeps TOP (@MaxRows) between 1 and 5000. Example: 0 becomes 1 and 9000 becomes 5000.
            if (options.MaxRows <= 0) options.MaxRows = 1;
            if (options.MaxRows > 5000) options.MaxRows = 5000;

            // Matching ignores surrounding spaces and letter case, so "
            // accounting.voucher.unbalanced " selects SqlUnbalanced.
            string code = agentCode.Trim().ToUpperInvariant();
            string sql;

            switch (code)
            {
                case "ACCOUNTING.VOUCHER.UNBALANCED": sql = SqlUnbalanced; break;
                case "ACCOUNTING.VOUCHER.DRAFT_AGING": sql = SqlDraftAging; break;
                case "ACCOUNTING.VOUCHER.DUPLICATE": sql = SqlDuplicateVoucher; break;
                case "ACCOUNTING.VOUCHER.MISSING_NUMBER": sql = SqlMissingVoucherNumber; break;
                case "ACCOUNTING.VOUCHER.DATE_ANOMALY": sql = SqlVoucherDateAnomaly; break;
                case "ACCOUNTING.VOUCHER.ACCOUNT_ANOMALY": sql = SqlVoucherAccountAnomaly; break;
                case "ACCOUNTING.ACCOUNT.UNUSUAL_USAGE": sql = SqlUnusualAccountUsage; break;
                case "ACCOUNTING.ACCOUNT.UNEXPECTED_DEBIT": sql = SqlUnexpectedDebit; break;
                case "ACCOUNTING.ACCOUNT.UNEXPECTED_CREDIT": sql = SqlUnexpectedCredit; break;
                case "ACCOUNTING.ACCOUNT.TEMP_BALANCE": sql = SqlTemporaryBalance; break;
                case "ACCOUNTING.ACCOUNT.SUSPENSE": sql = SqlSuspenseBalance; break;
                case "ACCOUNTING.ACCOUNT.OPEN_BALANCE": sql = SqlOpenBalance; break;
                case "ACCOUNTING.CLOSING.MONTH": sql = SqlMonthClosing; break;
                case "ACCOUNTING.CLOSING.YEAR": sql = SqlYearClosing; break;
                case "ACCOUNTING.CODING.VALIDATION": sql = SqlCodingValidation; break;
                case "ACCOUNTING.COSTCENTER.VALIDATION": sql = SqlCostCenterValidation; break;
                case "ACCOUNTING.SUBLEDGER.VALIDATION": sql = SqlSubledgerValidation; break;
                case "ACCOUNTING.DESCRIPTION.QUALITY": sql = SqlDescriptionQuality; break;
                case "ACCOUNTING.AMOUNT.ANOMALY": sql = SqlAmountAnomaly; break;
                case "ACCOUNTING.TRIAL_BALANCE.ANALYSIS": sql = SqlTrialBalance; break;
                case "ACCOUNTING.LEDGER.CONTROL": sql = SqlLedgerControl; break;
                // The error message repeats the code as the caller passed it, before trimming or
                // upper-casing.
                default:
                    throw new NotSupportedException("Financial accounting agent is not implemented: " + agentCode);
            }

            // Passes the normalized code, which Query also uses to label the connection's
            // application name.
            return Query(databaseName, code, sql, financialYear, referenceDate, fromDate, beforeDate, options);
        }

        /// <summary>
        /// Runs the chosen SQL and turns each row into an AccountingAlertItem. An empty result
        /// returns an empty list, never null. Connection, command and reader are all disposed by
        /// the using blocks, including when an exception is thrown.
        /// </summary>
        private IReadOnlyList<AccountingAlertItem> Query(string databaseName, string app, string sql,
            int financialYear, string referenceDate, string fromDate, string beforeDate, AccountingQueryOptions o)
        {
            List<AccountingAlertItem> result = new List<AccountingAlertItem>();
            // The application name, for example "Torrevan.Agent/ACCOUNTING.VOUCHER.UNBALANCED",
            // comes from the normalized agent code.
            SqlConnectionFactory factory = _rootFactory.ForDatabase(databaseName, "Torrevan.Agent/" + app);
            using (SqlConnection cn = factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, cn))
            {
                // Each query gets 30 seconds before the command is cancelled with an exception.
                cmd.CommandTimeout = 30;
                // Each parameter is bound only when its name occurs in the SQL text. Date strings
                // bind as char(10), and a null date becomes DBNull. Options with no matching name
                // in any query, such as @AgingDays, are skipped.
                AddIfUsed(cmd, sql, "@FinancialYear", SqlDbType.Int, financialYear);
                AddIfUsed(cmd, sql, "@MaxRows", SqlDbType.Int, o.MaxRows);
                AddIfUsed(cmd, sql, "@ReferenceDate", SqlDbType.Char, 10, referenceDate);
                AddIfUsed(cmd, sql, "@FromDate", SqlDbType.Char, 10, fromDate);
                AddIfUsed(cmd, sql, "@BeforeDate", SqlDbType.Char, 10, beforeDate);
                AddIfUsed(cmd, sql, "@AgingDays", SqlDbType.Int, o.AgingDays);
                AddIfUsed(cmd, sql, "@LookbackDays", SqlDbType.Int, o.LookbackDays);
                AddIfUsed(cmd, sql, "@RecentDays", SqlDbType.Int, o.RecentDays);
                AddIfUsed(cmd, sql, "@BaselineDays", SqlDbType.Int, o.BaselineDays);
                AddIfUsed(cmd, sql, "@StaleDays", SqlDbType.Int, o.StaleDays);
                AddIfUsed(cmd, sql, "@MinCount", SqlDbType.Int, o.MinCount);
                AddIfUsed(cmd, sql, "@MinDescriptionLength", SqlDbType.Int, o.MinDescriptionLength);
                AddDecimalIfUsed(cmd, sql, "@MinimumAmount", o.MinimumAmount);
                AddDecimalIfUsed(cmd, sql, "@Threshold", o.Threshold);
                AddDecimalIfUsed(cmd, sql, "@Multiplier", o.Multiplier);

                // The connection is opened only after all parameters are bound, so a failure while
                // building the command never opens a connection.
                cn.Open();
                // SequentialAccess requires columns to be read in increasing ordinal order. The
                // initializer below reads 0 through 14 in order, and each helper calls IsDBNull
                // before GetValue on the same column. Reordering these reads would fail at
                // runtime.
                using (SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (rd.Read())
                    {
                        // Column ordinals map to fields as follows: 0 GUID, 1 id, 2 number, 3
                        // date, 4–6 debit, credit and balance, 7–8 account, 9 description, 10
                        // status, 11–12 extras, 13 count, 14 value. Every SQL constant has to keep
                        // this layout.
                        result.Add(new AccountingAlertItem
                        {
                            EntityGuid = ToGuid(rd, 0),
                            EntityId = ToString(rd, 1),
                            Number = ToString(rd, 2),
                            Date = ToString(rd, 3),
                            Debit = ToDecimal(rd, 4),
                            Credit = ToDecimal(rd, 5),
                            Balance = ToDecimal(rd, 6),
                            AccountCode = ToString(rd, 7),
                            AccountName = ToString(rd, 8),
                            Description = ToString(rd, 9),
                            Status = ToString(rd, 10),
                            Extra1 = ToString(rd, 11),
                            Extra2 = ToString(rd, 12),
                            Count1 = ToInt(rd, 13),
                            Value1 = ToDecimal(rd, 14)
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks with a case-insensitive substring search, so the name only has to appear
        /// somewhere in the text. A null value is sent as DBNull.
        /// </summary>
        private static void AddIfUsed(SqlCommand cmd, string sql, string name, SqlDbType type, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Same check as the overload above, with an explicit size; Query uses it to bind the date
        /// strings as fixed-length char(10).
        /// </summary>
        private static void AddIfUsed(SqlCommand cmd, string sql, string name, SqlDbType type, int size, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type, size).Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Binds decimals as decimal(26,4) to match the CONVERTs used inside the queries. The value
        /// is a non-nullable decimal, so it is never DBNull.
        /// </summary>
        private static void AddDecimalIfUsed(SqlCommand cmd, string sql, string name, decimal value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            SqlParameter p = cmd.Parameters.Add(name, SqlDbType.Decimal);
            p.Precision = 26;
            p.Scale = 4;
            p.Value = value;
        }

        /// <summary>
        /// Returns Guid.Empty for NULL, as in the summary rows that cast NULL to uniqueidentifier,
        /// and also for text that does not parse as a GUID.
        /// </summary>
        private static Guid ToGuid(IDataRecord rd, int index)
        {
            if (rd.IsDBNull(index)) return Guid.Empty;
            object value = rd.GetValue(index);
            if (value is Guid) return (Guid)value;
            Guid parsed;
            return Guid.TryParse(Convert.ToString(value), out parsed) ? parsed : Guid.Empty;
        }

        /// <summary>
        /// NULL becomes null rather than an empty string; any other value is converted to text and
        /// trimmed, so char columns lose their padding.
        /// </summary>
        private static string ToString(IDataRecord rd, int index)
        {
            return rd.IsDBNull(index) ? null : Convert.ToString(rd.GetValue(index)).Trim();
        }

        /// <summary>
        /// NULL becomes 0, so a missing amount cannot be told apart from a real zero.
        /// </summary>
        private static decimal ToDecimal(IDataRecord rd, int index)
        {
            return rd.IsDBNull(index) ? 0M : Convert.ToDecimal(rd.GetValue(index));
        }

        /// <summary>
        /// NULL becomes 0; other values go through Convert.ToInt32, so a decimal count such as
        /// Value-style data would be rounded.
        /// </summary>
        private static int ToInt(IDataRecord rd, int index)
        {
            return rd.IsDBNull(index) ? 0 : Convert.ToInt32(rd.GetValue(index));
        }
    }
}
