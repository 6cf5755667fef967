/*
 * Runs one of fifteen fixed read-only T-SQL checks against payroll tables in a named database and
 * turns each result row into a PayrollAlertItem. GetAlerts normalises its inputs, picks the
 * statement text by agent code, binds only the parameters that text mentions, then reads the rows
 * by column position. Because reading is positional, every statement returns the same nineteen
 * columns in the same order: identity and period, employee fields, four amounts, hours, days, a
 * count, then status, description and two extra texts. Statements share no state, and each call
 * opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Payroll
{
    public sealed class PayrollAgentRepository : IPayrollAgentRepository
    {
        /// <summary>
        /// Base factory from which a database-specific factory is derived on every GetAlerts call;
        /// the constructor rejects null, so it is never null.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        // TOP(n) is applied inside every statement to keep scans bounded.
        private const string EmpJoin = @"
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
LEFT JOIN dbo.tblEmpWorkPlace w WITH(NOLOCK) ON w.GEmpWorkPlaceID=e.GempWorkPlaceID";

        /// <summary>
        /// Lists salary rows of the year that have any negative total, deduction, tax or insurance,
        /// or a day count outside 0..31. The CASE tests conditions in order and reports only the
        /// first match, so a row with both a negative total and a negative tax is labelled by the
        /// total. Difference is total minus deductions, and newest months come first.
        /// </summary>
        private const string SqlCalculationControl = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTotalPrice,0),ISNULL(s.sSumKosor,0),ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0),0,
 ISNULL(s.sWrkHrs,0),ISNULL(s.sWrkDay,0),1,N'',
 N'کنترل سازگاری مقادیر محاسبه حقوق',
 CASE WHEN s.sTotalPrice<0 THEN N'جمع حقوق منفی'
      WHEN s.sSumKosor<0 THEN N'جمع کسورات منفی'
      WHEN s.sTax<0 THEN N'مالیات منفی'
      WHEN s.sKargarInsurance<0 OR s.sKarfarInsurance<0 OR s.sBikaryInsurance<0 THEN N'بیمه منفی'
      WHEN s.sWrkDay<0 OR s.sWrkDay>31 THEN N'کارکرد روز نامعتبر'
      ELSE N'مقدار غیرعادی' END,N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear
 AND (s.sTotalPrice<0 OR s.sSumKosor<0 OR s.sTax<0 OR s.sKargarInsurance<0 OR s.sKarfarInsurance<0 OR s.sBikaryInsurance<0 OR s.sWrkDay<0 OR s.sWrkDay>31)
ORDER BY TRY_CONVERT(int,s.sMonth) DESC,ABS(ISNULL(s.sTotalPrice,0)) DESC
OPTION(MAXDOP 1);";

        private const string SqlSalaryChange = @"
;WITH X AS
(
 SELECT s.*,LAG(s.sTotalPrice) OVER(PARTITION BY s.GEmpID ORDER BY TRY_CONVERT(int,s.sMonth),s.SalaryID) PrevSalary
 FROM dbo.tblSalary s WITH(NOLOCK) WHERE s.sYear=@FinancialYear
)
SELECT TOP(@MaxRows)
 x.GSalaryID,CONVERT(nvarchar(50),x.SalaryID),CONVERT(nvarchar(50),x.SalaryID),x.sYear+N'/'+RIGHT(N'0'+x.sMonth,2),
 x.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(x.sTotalPrice,0),ISNULL(x.PrevSalary,0),ISNULL(x.sTotalPrice,0)-ISNULL(x.PrevSalary,0),
 CASE WHEN ISNULL(x.PrevSalary,0)<>0 THEN (x.sTotalPrice-x.PrevSalary)*100.0/ABS(x.PrevSalary) ELSE 0 END,
 ISNULL(x.sWrkHrs,0),ISNULL(x.sWrkDay,0),1,N'',N'تغییر غیرعادی حقوق نسبت به ماه قبل',N'',N''
FROM X x LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=x.GEmpID
WHERE ISNULL(x.PrevSalary,0)<>0 AND ABS(x.sTotalPrice-x.PrevSalary)>=@MinimumAmount
 AND ABS(x.sTotalPrice-x.PrevSalary)*100.0/ABS(x.PrevSalary)>=@ChangePercent
ORDER BY ABS((x.sTotalPrice-x.PrevSalary)*100.0/NULLIF(x.PrevSalary,0)) DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// The CTE finds employee/year/month keys with more than one salary row. The join then
        /// lists every row of each such key, not one per key, with the key's row count in the count
        /// column and in the extra text.
        /// </summary>
        private const string SqlDuplicate = @"
;WITH D AS
(
 SELECT GEmpID,sYear,sMonth,COUNT(*) Cnt FROM dbo.tblSalary WITH(NOLOCK)
 WHERE sYear=@FinancialYear GROUP BY GEmpID,sYear,sMonth HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTotalPrice,0),0,0,0,ISNULL(s.sWrkHrs,0),ISNULL(s.sWrkDay,0),d.Cnt,N'',N'حقوق تکراری برای یک پرسنل/ماه',
 N'تعداد رکورد: '+CONVERT(nvarchar(20),d.Cnt),N''
FROM dbo.tblSalary s WITH(NOLOCK)
INNER JOIN D d ON d.GEmpID=s.GEmpID AND d.sYear=s.sYear AND d.sMonth=s.sMonth
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
ORDER BY TRY_CONVERT(int,s.sMonth) DESC,d.Cnt DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// The INNER JOIN keeps only salary rows whose employee exists. A row is flagged when
        /// status is null or 0, or when the exit date is earlier than the first day of the salary
        /// month. That comparison is string ordering against 'Y/MM/01', so it depends on exit dates
        /// being stored in the same zero-padded year/month/day form.
        /// </summary>
        private const string SqlUnexpectedSalary = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTotalPrice,0),0,0,0,ISNULL(s.sWrkHrs,0),ISNULL(s.sWrkDay,0),1,CONVERT(nvarchar(20),ISNULL(e.empStatus,0)),
 N'حقوق برای پرسنل غیرفعال/خارج‌شده',
 N'تاریخ خروج: '+ISNULL(e.empExitDate,N''),N''
FROM dbo.tblSalary s WITH(NOLOCK)
INNER JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND s.sTotalPrice>=@MinimumAmount
 AND (ISNULL(e.empStatus,0)=0 OR (NULLIF(e.empExitDate,N'') IS NOT NULL AND e.empExitDate < s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2)+N'/01'))
ORDER BY TRY_CONVERT(int,s.sMonth) DESC,s.sTotalPrice DESC
OPTION(MAXDOP 1);";

        private const string SqlOvertime = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sExtraPubPrice,0)+ISNULL(s.sExtraTatilPrice,0),0,0,0,
 ISNULL(s.sExtraPub,0)+ISNULL(s.sExtraTatil,0),ISNULL(s.sWrkDay,0),1,N'',N'اضافه‌کاری بیش از حد تنظیم‌شده',
 N'عادی='+CONVERT(nvarchar(50),ISNULL(s.sExtraPub,0))+N' | تعطیل='+CONVERT(nvarchar(50),ISNULL(s.sExtraTatil,0)),N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND (ISNULL(s.sExtraPub,0)+ISNULL(s.sExtraTatil,0))>=@MaxOvertimeHours
ORDER BY (ISNULL(s.sExtraPub,0)+ISNULL(s.sExtraTatil,0)) DESC
OPTION(MAXDOP 1);";

        private const string SqlAbsence = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sAbsent,0),0,0,0,0,31-ISNULL(s.sWrkDay,0),1,N'',N'غیبت/کسرکار غیرعادی',
 N'مبلغ کسر غیبت: '+CONVERT(nvarchar(50),ISNULL(s.sAbsent,0)),N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND ISNULL(s.sAbsent,0)>=@MaxAbsenceAmount AND @MaxAbsenceAmount>0
ORDER BY s.sAbsent DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// The CTE counts, for each employee, attendance rows whose clock card matches and whose
        /// first seven date characters equal year/month, e.g. 'Y/03'. Only current-month salary
        /// rows with a clock card and more than zero worked days but no attendance at all are
        /// reported. Rows with partial attendance are not flagged.
        /// </summary>
        private const string SqlAttendance = @"
;WITH A AS
(
 SELECT e.GempID,COUNT(a.GAttendanceID) AttCount
 FROM dbo.tblEmploy e WITH(NOLOCK)
 LEFT JOIN dbo.Attendance a WITH(NOLOCK)
   ON a.uID=e.ClockCardNumber AND LEFT(a.AttendanceDate,7)=@FinancialYear+N'/'+@CurrentMonth
 GROUP BY e.GempID
)
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sWrkDay,0),ISNULL(a.AttCount,0),ISNULL(s.sWrkDay,0)-ISNULL(a.AttCount,0),0,
 ISNULL(s.sWrkHrs,0),ISNULL(s.sWrkDay,0),ISNULL(a.AttCount,0),N'',N'مغایرت حضور و غیاب با کارکرد حقوق',
 N'شماره کارت: '+ISNULL(e.ClockCardNumber,N''),N''
FROM dbo.tblSalary s WITH(NOLOCK)
INNER JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
LEFT JOIN A a ON a.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND s.sMonth=@CurrentMonth AND NULLIF(e.ClockCardNumber,N'') IS NOT NULL
 AND ISNULL(s.sWrkDay,0)>0 AND ISNULL(a.AttCount,0)=0
ORDER BY s.sWrkDay DESC
OPTION(MAXDOP 1);";

        private const string SqlTax = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTax,0),ISNULL(s.TaxCalcedSystem,0),ISNULL(s.TaxDif,ISNULL(s.sTax,0)-ISNULL(s.TaxCalcedSystem,0)),
 CASE WHEN ISNULL(s.TaxCalcedSystem,0)<>0 THEN ABS(ISNULL(s.sTax,0)-s.TaxCalcedSystem)*100.0/ABS(s.TaxCalcedSystem) ELSE 0 END,
 0,ISNULL(s.sWrkDay,0),1,N'',N'مغایرت مالیات حقوق',
 N'مالیات دارایی='+CONVERT(nvarchar(50),ISNULL(s.sDaraiiTax,0)),
 N'محاسبه سیستم='+CONVERT(nvarchar(50),ISNULL(s.TaxCalcedSystem,0))
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear
 AND ABS(ISNULL(s.TaxDif,ISNULL(s.sTax,0)-ISNULL(s.TaxCalcedSystem,0)))>@TaxTolerance
ORDER BY ABS(ISNULL(s.TaxDif,0)) DESC
OPTION(MAXDOP 1);";

        private const string SqlInsurance = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),ISNULL(ep.name,N''),
 ISNULL(s.sKargarInsurance,0),
 ISNULL(s.MainIncludeInsurance,0)*ISNULL(ep.kargar,0)/100.0,
 ISNULL(s.sKargarInsurance,0)-(ISNULL(s.MainIncludeInsurance,0)*ISNULL(ep.kargar,0)/100.0),
 0,0,ISNULL(s.sWrkDay,0),1,N'',N'مغایرت بیمه سهم کارگر',
 N'نرخ بیمه کارگر: '+CONVERT(nvarchar(50),ISNULL(ep.kargar,0)),
 N'مشمول بیمه: '+CONVERT(nvarchar(50),ISNULL(s.MainIncludeInsurance,0))
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
LEFT JOIN dbo.tblEmpParam ep WITH(NOLOCK) ON ep.GEmpParamID=s.GEmpParamID
WHERE s.sYear=@FinancialYear AND ep.GEmpParamID IS NOT NULL
 AND ABS(ISNULL(s.sKargarInsurance,0)-(ISNULL(s.MainIncludeInsurance,0)*ISNULL(ep.kargar,0)/100.0))>@InsuranceTolerance
ORDER BY ABS(ISNULL(s.sKargarInsurance,0)-(ISNULL(s.MainIncludeInsurance,0)*ISNULL(ep.kargar,0)/100.0)) DESC
OPTION(MAXDOP 1);";

        private const string SqlLoan = @"
;WITH L AS
(
 SELECT l.GEmpID,SUM(CASE WHEN ISNULL(l.lRemender,0)>0 AND ISNULL(l.lKasrFlg,0)=1 THEN ISNULL(l.lMabGhest,0) ELSE 0 END) ExpectedInstallment,
 COUNT(*) LoanCount
 FROM dbo.tblLoans l WITH(NOLOCK)
 WHERE ISNULL(l.lRemender,0)>0 AND ISNULL(l.lKasrFlg,0)=1
 GROUP BY l.GEmpID
)
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sSumLoan,0),ISNULL(l.ExpectedInstallment,0),ISNULL(s.sSumLoan,0)-ISNULL(l.ExpectedInstallment,0),0,
 0,ISNULL(s.sWrkDay,0),ISNULL(l.LoanCount,0),N'',N'کنترل کسر اقساط وام',
 N'قسط مورد انتظار: '+CONVERT(nvarchar(50),ISNULL(l.ExpectedInstallment,0)),
 N'CalcLoan='+CONVERT(nvarchar(5),ISNULL(s.CalcLoan,0))
FROM dbo.tblSalary s WITH(NOLOCK)
INNER JOIN L l ON l.GEmpID=s.GEmpID
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND s.sMonth=@CurrentMonth
 AND ISNULL(s.CalcLoan,1)=1
 AND ABS(ISNULL(s.sSumLoan,0)-ISNULL(l.ExpectedInstallment,0))>@LoanTolerance
ORDER BY ABS(ISNULL(s.sSumLoan,0)-ISNULL(l.ExpectedInstallment,0)) DESC
OPTION(MAXDOP 1);";

        private const string SqlPayment = @"
;WITH P AS
(
 SELECT d.GSalaryId,SUM(ISNULL(d.PardakhtPrice,0)) Paid,COUNT(*) PayCount
 FROM dbo.PayrollPardakhtDetail d WITH(NOLOCK)
 INNER JOIN dbo.PayrollPardakht p WITH(NOLOCK) ON p.PayrollPardakhtId=d.PayrollPardakhtId
 WHERE p.PYear=@FinancialYearInt
 GROUP BY d.GSalaryId
)
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0),ISNULL(p.Paid,0),
 ISNULL(p.Paid,0)-(ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0)),0,0,ISNULL(s.sWrkDay,0),ISNULL(p.PayCount,0),N'',
 N'کنترل پرداخت حقوق با خالص محاسبه‌شده',N'',N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN P p ON p.GSalaryId=s.GSalaryID
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND ABS(ISNULL(p.Paid,0)-(ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0)))>@PaymentTolerance
ORDER BY ABS(ISNULL(p.Paid,0)-(ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0))) DESC
OPTION(MAXDOP 1);";

        private const string SqlUnpaid = @"
SELECT TOP(@MaxRows)
 s.GSalaryID,CONVERT(nvarchar(50),s.SalaryID),CONVERT(nvarchar(50),s.SalaryID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 s.GEmpID,ISNULL(e.empCode,N''),LTRIM(RTRIM(ISNULL(e.empName,N'')+N' '+ISNULL(e.empFamily,N''))),N'',
 ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0),0,ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0),0,
 0,ISNULL(s.sWrkDay,0),0,N'',N'حقوق محاسبه شده ولی پرداختی برای آن ثبت نشده',
 N'',N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblEmploy e WITH(NOLOCK) ON e.GempID=s.GEmpID
WHERE s.sYear=@FinancialYear AND (ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0))>=@MinimumAmount
 AND NOT EXISTS(SELECT 1 FROM dbo.PayrollPardakhtDetail d WITH(NOLOCK) WHERE d.GSalaryId=s.GSalaryID)
ORDER BY TRY_CONVERT(int,s.sMonth) DESC,(ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0)) DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Month totals come from grouping on the numeric month. LAG over month order then supplies
        /// the prior month's total. The first month has a null prior total and is excluded. For
        /// example, 1,000 to 1,200 gives a difference of 200 and 20 percent, and it passes if both
        /// thresholds are met. NULLIF guards the division when the prior total is zero.
        /// </summary>
        private const string SqlCostTrend = @"
;WITH M AS
(
 SELECT TRY_CONVERT(int,sMonth) Mn,SUM(ISNULL(sTotalPrice,0)) Amount,COUNT(*) EmpCount
 FROM dbo.tblSalary WITH(NOLOCK) WHERE sYear=@FinancialYear
 GROUP BY TRY_CONVERT(int,sMonth)
),
X AS
(
 SELECT *,LAG(Amount) OVER(ORDER BY Mn) PrevAmount FROM M
)
SELECT TOP(@MaxRows)
 CAST(NULL AS uniqueidentifier),CONVERT(nvarchar(50),Mn),CONVERT(nvarchar(50),Mn),@FinancialYear+N'/'+RIGHT(N'0'+CONVERT(nvarchar(2),Mn),2),
 CAST(NULL AS uniqueidentifier),N'',N'',N'',
 Amount,ISNULL(PrevAmount,0),Amount-ISNULL(PrevAmount,0),
 CASE WHEN ISNULL(PrevAmount,0)<>0 THEN (Amount-PrevAmount)*100.0/ABS(PrevAmount) ELSE 0 END,
 0,0,EmpCount,N'',N'روند هزینه حقوق پرسنل',N'',N''
FROM X
WHERE PrevAmount IS NOT NULL AND ABS(Amount-PrevAmount)>=@MinimumAmount
 AND ABS(Amount-PrevAmount)*100.0/NULLIF(ABS(PrevAmount),0)>=@ChangePercent
ORDER BY Mn DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// Aggregates current-month salary per cost centre. NEWID() gives each row a fresh
        /// identifier, and null centre names are replaced by fixed text. The count column holds the
        /// number of salary rows in the group.
        /// </summary>
        private const string SqlDepartment = @"
SELECT TOP(@MaxRows)
 NEWID(),CONVERT(nvarchar(50),s.GCenterBaseID),CONVERT(nvarchar(50),s.GCenterBaseID),s.sYear+N'/'+RIGHT(N'0'+s.sMonth,2),
 CAST(NULL AS uniqueidentifier),N'',N'',ISNULL(cb.cbName,N'بدون مرکز'),
 SUM(ISNULL(s.sTotalPrice,0)),SUM(ISNULL(s.sSumKosor,0)),SUM(ISNULL(s.sTotalPrice,0)-ISNULL(s.sSumKosor,0)),0,
 SUM(ISNULL(s.sWrkHrs,0)),SUM(ISNULL(s.sWrkDay,0)),COUNT(*),N'',N'تحلیل هزینه حقوق به تفکیک مرکز',
 N'تعداد پرسنل/رکورد: '+CONVERT(nvarchar(20),COUNT(*)),N''
FROM dbo.tblSalary s WITH(NOLOCK)
LEFT JOIN dbo.tblCenterBase cb WITH(NOLOCK) ON cb.GcbID=s.GCenterBaseID
WHERE s.sYear=@FinancialYear AND s.sMonth=@CurrentMonth
GROUP BY s.GCenterBaseID,cb.cbName,s.sYear,s.sMonth
ORDER BY SUM(ISNULL(s.sTotalPrice,0)) DESC
OPTION(MAXDOP 1);";

        /// <summary>
        /// UNION ALL merges four independent counts (duplicate keys, unpaid rows, tax differences,
        /// payments with null GSanadId), each with a summary amount. Only checks with a count above
        /// zero are returned, largest count first. For DUPLICATE, the amount is the count cast to
        /// decimal. The TAX check here uses ISNULL(TaxDif,0), so unlike SqlTax it does not fall
        /// back to tax minus system tax.
        /// </summary>
        private const string SqlClosing = @"
;WITH I AS
(
 SELECT N'DUPLICATE' Code,N'حقوق تکراری' Title,COUNT(*) Cnt,CONVERT(decimal(28,2),COUNT(*)) Amount
 FROM (SELECT GEmpID,sMonth FROM dbo.tblSalary WITH(NOLOCK) WHERE sYear=@FinancialYear GROUP BY GEmpID,sMonth HAVING COUNT(*)>1)x
 UNION ALL
 SELECT N'UNPAID',N'حقوق پرداخت نشده',COUNT(*),ISNULL(SUM(s.sTotalPrice-s.sSumKosor),0)
 FROM dbo.tblSalary s WITH(NOLOCK)
 WHERE s.sYear=@FinancialYear AND NOT EXISTS(SELECT 1 FROM dbo.PayrollPardakhtDetail d WITH(NOLOCK) WHERE d.GSalaryId=s.GSalaryID)
 UNION ALL
 SELECT N'TAX',N'مغایرت مالیات',COUNT(*),ISNULL(SUM(ABS(ISNULL(s.TaxDif,0))),0)
 FROM dbo.tblSalary s WITH(NOLOCK) WHERE s.sYear=@FinancialYear AND ABS(ISNULL(s.TaxDif,0))>@TaxTolerance
 UNION ALL
 SELECT N'NO_SANAD',N'پرداخت حقوق بدون سند حسابداری',COUNT(*),ISNULL(SUM(p.CashPrice+p.BankPrice),0)
 FROM dbo.PayrollPardakht p WITH(NOLOCK) WHERE p.PYear=@FinancialYearInt AND p.GSanadId IS NULL
)
SELECT TOP(@MaxRows)
 CAST(NULL AS uniqueidentifier),Code,Code,@FinancialYear,N'',N'',N'',N'',
 Amount,0,Amount,0,0,0,Cnt,N'',Title,N'مانع بستن حقوق',N''
FROM I WHERE Cnt>0 ORDER BY Cnt DESC
OPTION(MAXDOP 1);";

        public PayrollAgentRepository(SqlConnectionFactory rootFactory)
        {
            _rootFactory = rootFactory ?? throw new ArgumentNullException(nameof(rootFactory));
        }

        /// <summary>
        /// Returns at most options.MaxRows alerts for the given agent code, financial year and
        /// month. An empty list means the statement matched nothing.
        /// </summary>
        public IReadOnlyList<PayrollAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, int currentMonth, PayrollQueryOptions options)
        {
            if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.", nameof(databaseName));
            options = options ?? new PayrollQueryOptions();
            // The clamp writes into the options object passed in, so the caller sees MaxRows
            // forced into the range 1..5000.
            if (options.MaxRows < 1) options.MaxRows = 1;
            if (options.MaxRows > 5000) options.MaxRows = 5000;
            // Any month outside 1..12 becomes 12; for example, 0 or 13 both run as month 12.
            if (currentMonth < 1 || currentMonth > 12) currentMonth = 12;
            string sql;
            // Matching trims and upper-cases the code, so " payroll.duplicate " selects
            // SqlDuplicate. Null is treated as empty and falls through to the
            // NotSupportedException.
            switch ((agentCode ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "PAYROLL.CALCULATION.CONTROL": sql = SqlCalculationControl; break;
                case "PAYROLL.SALARY.CHANGE_ANOMALY": sql = SqlSalaryChange; break;
                case "PAYROLL.DUPLICATE": sql = SqlDuplicate; break;
                case "PAYROLL.UNEXPECTED_SALARY": sql = SqlUnexpectedSalary; break;
                case "PAYROLL.OVERTIME.ANOMALY": sql = SqlOvertime; break;
                case "PAYROLL.ABSENCE.ANOMALY": sql = SqlAbsence; break;
                case "PAYROLL.ATTENDANCE.DISCREPANCY": sql = SqlAttendance; break;
                case "PAYROLL.TAX.CONTROL": sql = SqlTax; break;
                case "PAYROLL.INSURANCE.CONTROL": sql = SqlInsurance; break;
                case "PAYROLL.LOAN.DEDUCTION": sql = SqlLoan; break;
                case "PAYROLL.PAYMENT.MONITOR": sql = SqlPayment; break;
                case "PAYROLL.UNPAID_SALARY": sql = SqlUnpaid; break;
                case "PAYROLL.EMPLOYEE.COST_TREND": sql = SqlCostTrend; break;
                case "PAYROLL.DEPARTMENT.ANALYSIS": sql = SqlDepartment; break;
                case "PAYROLL.CLOSING": sql = SqlClosing; break;
                default: throw new NotSupportedException("Payroll agent is not implemented: " + agentCode);
            }
            var rows = new List<PayrollAlertItem>();
            // The derived factory is built from databaseName and a label containing agentCode as
            // given, untrimmed.
            SqlConnectionFactory scoped = _rootFactory.ForDatabase(databaseName, "Torrevan.Agent/" + agentCode);
            using (var conn = scoped.Create())
            using (var cmd = new SqlCommand(sql, conn))
            {
                // Limit in seconds for each statement before SqlClient aborts it with a timeout
                // exception.
                cmd.CommandTimeout = 30;
                // Every parameter is offered, but Add and AddDecimal bind a name only when the
                // chosen text contains it. The year goes in as text for the nvarchar year columns
                // and as an int for PYear.
                Add(cmd, sql, "@FinancialYear", SqlDbType.NVarChar, 4, financialYear.ToString());
                Add(cmd, sql, "@FinancialYearInt", SqlDbType.Int, financialYear);
                // Formatted with two digits, so month 3 binds as "03".
                Add(cmd, sql, "@CurrentMonth", SqlDbType.NVarChar, 2, currentMonth.ToString("00"));
                Add(cmd, sql, "@CurrentMonthInt", SqlDbType.Int, currentMonth);
                Add(cmd, sql, "@MaxRows", SqlDbType.Int, options.MaxRows);
                Add(cmd, sql, "@LookbackMonths", SqlDbType.Int, options.LookbackMonths);
                AddDecimal(cmd, sql, "@MinimumAmount", options.MinimumAmount);
                AddDecimal(cmd, sql, "@ChangePercent", options.ChangePercent);
                AddDecimal(cmd, sql, "@MaxOvertimeHours", options.MaxOvertimeHours);
                AddDecimal(cmd, sql, "@MaxAbsenceAmount", options.MaxAbsenceAmount);
                AddDecimal(cmd, sql, "@TaxTolerance", options.TaxTolerance);
                AddDecimal(cmd, sql, "@InsuranceTolerance", options.InsuranceTolerance);
                AddDecimal(cmd, sql, "@PaymentTolerance", options.PaymentTolerance);
                AddDecimal(cmd, sql, "@LoanTolerance", options.LoanTolerance);
                conn.Open();
                // SequentialAccess requires columns to be read in ascending order. The initializer
                // reads ordinals 0 to 18 in order, so reordering those reads would break it.
                using (var r = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (r.Read())
                    {
                        // Ordinals follow the shared nineteen-column layout. Adding or moving a
                        // column in any statement shifts the value that lands in every later
                        // property.
                        rows.Add(new PayrollAlertItem
                        {
                            EntityGuid = ToGuid(r, 0), EntityId = ToString(r, 1), Number = ToString(r, 2), Period = ToString(r, 3),
                            EmployeeId = ToGuid(r, 4), EmployeeCode = ToString(r, 5), EmployeeName = ToString(r, 6), Department = ToString(r, 7),
                            Amount = ToDecimal(r, 8), CompareAmount = ToDecimal(r, 9), Difference = ToDecimal(r, 10), PercentValue = ToDecimal(r, 11),
                            Hours = ToDecimal(r, 12), Days = ToDecimal(r, 13), Count1 = ToInt(r, 14), Status = ToString(r, 15), Description = ToString(r, 16),
                            Extra1 = ToString(r, 17), Extra2 = ToString(r, 18)
                        });
                    }
                }
            }
            return rows;
        }

        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }
        /// <summary>
        /// Same as the other overload, but also sets the declared size, for example 4 characters
        /// for the year and 2 for the month.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, int size, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type, size).Value = value ?? DBNull.Value;
        }
        /// <summary>
        /// Declares decimal(28,6), so thresholds keep up to six fractional digits when they are
        /// sent to the server.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd, string sql, string name, decimal value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            var p = cmd.Parameters.Add(name, SqlDbType.Decimal); p.Precision = 28; p.Scale = 6; p.Value = value;
        }
        /// <summary>
        /// Null becomes Guid.Empty. A non-Guid value is converted to text and parsed, and it
        /// becomes Guid.Empty if parsing fails.
        /// </summary>
        private static Guid ToGuid(IDataRecord r, int i) { if (r.IsDBNull(i)) return Guid.Empty; object o = r.GetValue(i); if (o is Guid) return (Guid)o; Guid g; return Guid.TryParse(Convert.ToString(o), out g) ? g : Guid.Empty; }
        /// <summary>
        /// Null stays null, and other values are converted to text with surrounding whitespace
        /// removed.
        /// </summary>
        private static string ToString(IDataRecord r, int i) { return r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i)).Trim(); }
        /// <summary>
        /// Null becomes 0. Other numeric values are converted with Convert.ToDecimal, which throws
        /// if the value cannot be converted.
        /// </summary>
        private static decimal ToDecimal(IDataRecord r, int i) { return r.IsDBNull(i) ? 0m : Convert.ToDecimal(r.GetValue(i)); }
        /// <summary>
        /// Null becomes 0. Counts come from COUNT(*) or constants, and Convert.ToInt32 throws on
        /// overflow.
        /// </summary>
        private static int ToInt(IDataRecord r, int i) { return r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetValue(i)); }
    }
}
