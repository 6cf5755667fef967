/*
 * Runs one of a fixed set of read-only sales checks against a chosen database and returns each
 * result row as a SalesAlertItem. GetAlerts validates its inputs, clamps the row limit and maps an
 * agent code to one constant SQL text. Query then builds the command, adding only the parameters
 * that the chosen text mentions, and reads the rows. Every query must return the same 22 columns
 * in the same order, because the reader maps them by position. Dates are passed and compared as
 * fixed-length strings, so the stored and supplied dates must share a format that sorts correctly
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Sales
{
    /// <summary>
    /// Holds no per-call state beyond the injected factory, so each GetAlerts call opens and
    /// disposes its own connection and command. Every SQL constant follows the same column
    /// contract: entity id as Guid and as text, number, date, customer id, code and name, product
    /// id, code and name, three amounts or percentages, quantity, unit price, cost price, a count,
    /// a day count, status, description and two extra text fields.
    /// </summary>
    public sealed class SalesAgentRepository : ISalesAgentRepository
    {
        /// <summary>
        /// Set once in the constructor and never null afterwards. Query derives a database-specific
        /// factory from it on every call.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        /// <summary>
        /// Holds the row filter for sale headers: DeletedBy is null or equal to the all-zero GUID,
        /// and EbtalDate is null or empty. The sale queries below repeat this same condition inline
        /// in their own text.
        /// </summary>
        private const string ValidSale =
@"ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''";

        private const string SqlCustomerCreditLimit = @"
SELECT TOP (@MaxRows)
 c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,N'',
 c.GCustomerID,c.CustNo,c.CustName,
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(c.Debit,0),ISNULL(c.Credit,0),
 CASE WHEN ISNULL(c.Credit,0)<=0 THEN 100
      ELSE (ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0)) END,
 0,0,0,1,0,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'اعتبار مجاز: '+CONVERT(nvarchar(50),ISNULL(c.Credit,0)),
 N'مانده بدهی: '+CONVERT(nvarchar(50),ISNULL(c.Debit,0))
FROM dbo.tblCustomer c WITH (NOLOCK)
WHERE c.DeletedBy IS NULL
  AND ISNULL(c.Debit,0)>@MinimumAmount
  AND ((ISNULL(c.Credit,0)>0 AND (ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0))>=@CreditUsagePercent)
       OR (ISNULL(c.Credit,0)=0 AND ISNULL(c.Debit,0)>0))
ORDER BY CASE WHEN ISNULL(c.Credit,0)<=0 THEN 999999
              ELSE ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0) END DESC
OPTION (MAXDOP 1);";

        private const string SqlCustomerDebt = @"
SELECT TOP (@MaxRows)
 c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,N'',
 c.GCustomerID,c.CustNo,c.CustName,
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(c.Debit,0),ISNULL(c.Credit,0),
 CASE WHEN ISNULL(c.Credit,0)>0 THEN ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0) ELSE 0 END,
 0,0,0,1,0,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 ISNULL(c.Mobile,N''),ISNULL(c.Phone,N'')
FROM dbo.tblCustomer c WITH (NOLOCK)
WHERE c.DeletedBy IS NULL AND ISNULL(c.Debit,0)>=@MinimumAmount
ORDER BY c.Debit DESC
OPTION (MAXDOP 1);";

        private const string SqlCustomerOverdueDebt = @"
;WITH OldSale AS
(
 SELECT sf.GCustomerID,MIN(sf.SaleFactorDate) OldestDate,COUNT(*) Cnt
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 WHERE sf.AccYear=@FinancialYear
   AND sf.GCustomerID IS NOT NULL
   AND sf.SaleFactorDate<=@StaleDate
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GCustomerID
)
SELECT TOP (@MaxRows)
 c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,o.OldestDate,
 c.GCustomerID,c.CustNo,c.CustName,
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(c.Debit,0),ISNULL(c.Credit,0),
 CASE WHEN ISNULL(c.Credit,0)>0 THEN ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0) ELSE 0 END,
 0,0,0,o.Cnt,@OverdueDays,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'قدیمی‌ترین فاکتور مشمول: '+o.OldestDate,
 N'این Agent مانده فعلی مشتری را همراه با سابقه فاکتورهای قدیمی کنترل می‌کند.'
FROM dbo.tblCustomer c WITH (NOLOCK)
INNER JOIN OldSale o ON o.GCustomerID=c.GCustomerID
WHERE c.DeletedBy IS NULL AND ISNULL(c.Debit,0)>=@MinimumAmount
ORDER BY c.Debit DESC,o.OldestDate
OPTION (MAXDOP 1);";

        private const string SqlCustomerRisk = @"
;WITH S AS
(
 SELECT sf.GCustomerID,MAX(sf.SaleFactorDate) LastSaleDate,COUNT(*) SaleCount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 WHERE sf.AccYear=@FinancialYear
   AND sf.GCustomerID IS NOT NULL
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GCustomerID
)
SELECT TOP (@MaxRows)
 c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,ISNULL(s.LastSaleDate,N''),
 c.GCustomerID,c.CustNo,c.CustName,
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(c.Debit,0),ISNULL(c.Credit,0),
 CASE
   WHEN ISNULL(c.Credit,0)<=0 AND ISNULL(c.Debit,0)>0 THEN 100
   ELSE ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0)
 END,
 0,0,0,ISNULL(s.SaleCount,0),0,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'رتبه مشتری: '+CONVERT(nvarchar(20),ISNULL(c.Ranking,0)),
 N'آخرین فروش: '+ISNULL(s.LastSaleDate,N'')
FROM dbo.tblCustomer c WITH (NOLOCK)
LEFT JOIN S s ON s.GCustomerID=c.GCustomerID
WHERE c.DeletedBy IS NULL AND ISNULL(c.Debit,0)>=@MinimumAmount
 AND ((ISNULL(c.Credit,0)>0 AND ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0)>=@RiskPercent)
   OR (ISNULL(c.Credit,0)<=0 AND ISNULL(c.Debit,0)>0))
ORDER BY CASE WHEN ISNULL(c.Credit,0)<=0 THEN 999999
              ELSE ISNULL(c.Debit,0)*100.0/NULLIF(c.Credit,0) END DESC
OPTION (MAXDOP 1);";

        private const string SqlPriceAnomaly = @"
;WITH B AS
(
 SELECT d.GSaleFactorDetailID,d.GSaleFactorMasterID,d.GKalaID,d.Quantity,d.UnitPrice,d.LastBuyPrice,
        sf.SaleFactorNo,sf.SaleFactorDate,sf.GCustomerID,
        k.KalaNo,k.KalaName,
        AVG(CONVERT(decimal(28,6),d.UnitPrice)) OVER(PARTITION BY d.GKalaID) AvgPrice
 FROM dbo.SaleFactorDetail d WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
 LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
 WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')='' AND d.UnitPrice>0
)
SELECT TOP (@MaxRows)
 b.GSaleFactorDetailID,CONVERT(nvarchar(50),b.GSaleFactorDetailID),b.SaleFactorNo,b.SaleFactorDate,
 b.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 b.GKalaID,ISNULL(b.KalaNo,N''),ISNULL(b.KalaName,N''),
 b.UnitPrice,b.AvgPrice,
 CASE WHEN b.AvgPrice>0 THEN ABS(b.UnitPrice-b.AvgPrice)*100.0/b.AvgPrice ELSE 0 END,
 ISNULL(b.Quantity,0),b.UnitPrice,ISNULL(b.LastBuyPrice,0),1,0,N'',N'',
 N'میانگین قیمت دوره: '+CONVERT(nvarchar(50),b.AvgPrice),N''
FROM B b
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=b.GCustomerID
WHERE b.AvgPrice>0 AND ABS(b.UnitPrice-b.AvgPrice)*100.0/b.AvgPrice>=@PriceDeviationPercent
ORDER BY ABS(b.UnitPrice-b.AvgPrice)*100.0/b.AvgPrice DESC
OPTION (MAXDOP 1);";

        private const string SqlBelowCost = @"
SELECT TOP (@MaxRows)
 d.GSaleFactorDetailID,CONVERT(nvarchar(50),d.SaleFactorDetailID),sf.SaleFactorNo,sf.SaleFactorDate,
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 d.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 (ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),(ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0)),
 CASE WHEN ISNULL(d.LastBuyPrice,0)>0 THEN (d.UnitPrice-d.LastBuyPrice)*100.0/d.LastBuyPrice ELSE 0 END,
 ISNULL(d.Quantity,0),ISNULL(d.UnitPrice,0),ISNULL(d.LastBuyPrice,0),1,0,
 CONVERT(nvarchar(20),ISNULL(sf.SaleFactorStatusCode,0)),ISNULL(d.Descript,N''),
 N'فروش زیر آخرین بهای خرید',N''
FROM dbo.SaleFactorDetail d WITH (NOLOCK)
INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
 AND ISNULL(d.LastBuyPrice,0)>0 AND d.UnitPrice<d.LastBuyPrice
 AND (ISNULL(d.LastBuyPrice,0)-ISNULL(d.UnitPrice,0))*ISNULL(d.Quantity,0)>=@MinimumAmount
ORDER BY ((d.LastBuyPrice-d.UnitPrice)*ISNULL(d.Quantity,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlLowMargin = @"
SELECT TOP (@MaxRows)
 d.GSaleFactorDetailID,CONVERT(nvarchar(50),d.SaleFactorDetailID),sf.SaleFactorNo,sf.SaleFactorDate,
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 d.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 (ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),
 (ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0)),
 CASE WHEN ISNULL(d.UnitPrice,0)>0 THEN (d.UnitPrice-d.LastBuyPrice)*100.0/d.UnitPrice ELSE 0 END,
 ISNULL(d.Quantity,0),ISNULL(d.UnitPrice,0),ISNULL(d.LastBuyPrice,0),1,0,N'',ISNULL(d.Descript,N''),
 N'حاشیه سود کمتر از حد تنظیم‌شده',N''
FROM dbo.SaleFactorDetail d WITH (NOLOCK)
INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
 AND ISNULL(d.UnitPrice,0)>0 AND ISNULL(d.LastBuyPrice,0)>0
 AND ((d.UnitPrice-d.LastBuyPrice)*100.0/d.UnitPrice)<@MarginPercent
ORDER BY ((d.UnitPrice-d.LastBuyPrice)*100.0/d.UnitPrice)
OPTION (MAXDOP 1);";

        private const string SqlHighDiscount = @"
SELECT TOP (@MaxRows)
 d.GSaleFactorDetailID,CONVERT(nvarchar(50),d.SaleFactorDetailID),sf.SaleFactorNo,sf.SaleFactorDate,
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 d.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(d.Discount,0)+ISNULL(d.Discount_Koli,0)+ISNULL(sf.Discount,0),
 (ISNULL(d.Quantity,0)*ISNULL(d.OrginalUnitPrice,0)),
 CASE WHEN ISNULL(d.OFFPercent,0)>0 THEN d.OFFPercent ELSE ISNULL(sf.PercentDiscount,0) END,
 ISNULL(d.Quantity,0),ISNULL(d.UnitPrice,0),ISNULL(d.LastBuyPrice,0),1,0,N'',ISNULL(d.Descript,N''),
 N'درصد تخفیف ردیف: '+CONVERT(nvarchar(50),ISNULL(d.OFFPercent,0)),
 N'درصد تخفیف فاکتور: '+CONVERT(nvarchar(50),ISNULL(sf.PercentDiscount,0))
FROM dbo.SaleFactorDetail d WITH (NOLOCK)
INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
 AND (ISNULL(d.OFFPercent,0)>=@DiscountPercent OR ISNULL(sf.PercentDiscount,0)>=@DiscountPercent)
ORDER BY CASE WHEN ISNULL(d.OFFPercent,0)>ISNULL(sf.PercentDiscount,0) THEN d.OFFPercent ELSE sf.PercentDiscount END DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// F totals each valid invoice as quantity × price plus other costs minus discounts, and
        /// counts its lines. Its LEFT JOIN gives an invoice with no lines a total of 0 and a count
        /// of 0. D groups invoices that share date, customer, total and line count and keeps groups
        /// with more than one member. The join back repeats the NULL = NULL match for customer,
        /// because GROUP BY puts null customers together but a plain equality test would not match
        /// them. Example: two invoices on the same day for the same customer, each 500 with 3
        /// lines, both return with Cnt 2.
        /// </summary>
        private const string SqlDuplicateInvoice = @"
;WITH F AS
(
 SELECT sf.GSaleFactorMasterID,sf.SaleFactorNo,sf.SaleFactorDate,sf.GCustomerID,
        ISNULL(SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)
            +ISNULL(d.OtherCost,0)+ISNULL(d.OtherCost_Koli,0)
            -ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)),0) TotalAmount,
        COUNT(d.GSaleFactorDetailID) LineCount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 LEFT JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GSaleFactorMasterID,sf.SaleFactorNo,sf.SaleFactorDate,sf.GCustomerID
),
D AS
(
 SELECT SaleFactorDate,GCustomerID,TotalAmount,LineCount,COUNT(*) Cnt
 FROM F
 GROUP BY SaleFactorDate,GCustomerID,TotalAmount,LineCount
 HAVING COUNT(*)>1 AND TotalAmount>=@MinimumAmount
)
SELECT TOP (@MaxRows)
 f.GSaleFactorMasterID,CONVERT(nvarchar(50),f.GSaleFactorMasterID),f.SaleFactorNo,f.SaleFactorDate,
 f.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 f.TotalAmount,f.TotalAmount,0,0,0,0,d.Cnt,0,N'',N'',
 N'تعداد فاکتور مشابه: '+CONVERT(nvarchar(20),d.Cnt),
 N'تعداد ردیف: '+CONVERT(nvarchar(20),f.LineCount)
FROM F f
INNER JOIN D d ON d.SaleFactorDate=f.SaleFactorDate
 AND ((d.GCustomerID=f.GCustomerID) OR (d.GCustomerID IS NULL AND f.GCustomerID IS NULL))
 AND d.TotalAmount=f.TotalAmount AND d.LineCount=f.LineCount
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=f.GCustomerID
ORDER BY d.Cnt DESC,f.SaleFactorDate DESC,f.SaleFactorNo
OPTION (MAXDOP 1);";

        private const string SqlCancelledInvoice = @"
SELECT TOP (@MaxRows)
 sf.GSaleFactorMasterID,CONVERT(nvarchar(50),sf.SaleFactorMasterID),sf.SaleFactorNo,
 COALESCE(NULLIF(sf.EbtalDate,''),sf.DeletedDate,sf.SaleFactorDate),
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.TotalAmount,0),0,0,0,0,0,1,0,
 CONVERT(nvarchar(20),ISNULL(sf.SaleFactorStatusCode,0)),ISNULL(sf.SaleFactorDesc,N''),
 N'تاریخ اصلی: '+sf.SaleFactorDate,
 CASE WHEN ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')<>'00000000-0000-0000-0000-000000000000' THEN N'حذف شده' ELSE N'ابطال شده' END
FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
OUTER APPLY
(
 SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)
      +ISNULL(d.OtherCost,0)+ISNULL(d.OtherCost_Koli,0)
      -ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) TotalAmount
 FROM dbo.SaleFactorDetail d WITH (NOLOCK)
 WHERE d.GSaleFactorMasterID=sf.GSaleFactorMasterID
) x
WHERE sf.AccYear=@FinancialYear
 AND (ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')<>'00000000-0000-0000-0000-000000000000' OR ISNULL(sf.EbtalDate,'')<>'')
 AND COALESCE(NULLIF(sf.EbtalDate,''),sf.DeletedDate,sf.SaleFactorDate)>=@FromDate
ORDER BY COALESCE(NULLIF(sf.EbtalDate,''),sf.DeletedDate,sf.SaleFactorDate) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Return headers have no deletion filter here. OUTER APPLY gives one aggregate row even
        /// when there are no detail lines, so the count is 0 and the null sum becomes 0. Reasons is
        /// the MAX of the reason names, so only one name appears even when lines differ. The total
        /// subtracts line discounts and adds no other costs.
        /// </summary>
        private const string SqlReturnMonitor = @"
SELECT TOP (@MaxRows)
 sr.GSaleReturnFactorMasterID,CONVERT(nvarchar(50),sr.SaleReturnFactorMasterID),
 sr.SaleReturnFactorNo,sr.SaleReturnFactorDate,
 sr.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.TotalAmount,0),0,0,ISNULL(x.Quantity,0),0,0,ISNULL(x.LineCount,0),0,
 CONVERT(nvarchar(20),ISNULL(sr.SaleReturnFactorStatusCode,0)),ISNULL(sr.SaleReturnFactorDesc,N''),
 N'علت‌های ثبت‌شده: '+ISNULL(x.Reasons,N''),N''
FROM dbo.SaleReturnFactorMaster sr WITH (NOLOCK)
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sr.GCustomerID
OUTER APPLY
(
 SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) TotalAmount,
        SUM(ISNULL(d.Quantity,0)) Quantity,COUNT(*) LineCount,
        MAX(ISNULL(d.SaleRetReasonName,N'')) Reasons
 FROM dbo.SaleReturnFactorDetail d WITH (NOLOCK)
 WHERE d.GSaleReturnFactorMasterID=sr.GSaleReturnFactorMasterID
) x
WHERE sr.AccYear=@FinancialYear AND sr.SaleReturnFactorDate>=@FromDate
 AND ISNULL(x.TotalAmount,0)>=@MinimumAmount
ORDER BY sr.SaleReturnFactorDate DESC,ISNULL(x.TotalAmount,0) DESC
OPTION (MAXDOP 1);";

        private const string SqlSalesTrendDrop = @"
;WITH A AS
(
 SELECT
  SUM(CASE WHEN sf.SaleFactorDate>=@FromDate AND sf.SaleFactorDate<=@ReferenceDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) CurrentAmount,
  SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) PreviousAmount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear
   AND sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@ReferenceDate
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
)
SELECT CAST(NULL AS uniqueidentifier),N'SALES_TREND_DROP',N'SALES_TREND_DROP',@ReferenceDate,
 CAST(NULL AS uniqueidentifier),N'',N'',CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(CurrentAmount,0),ISNULL(PreviousAmount,0),
 CASE WHEN ISNULL(PreviousAmount,0)>0 THEN (ISNULL(CurrentAmount,0)-PreviousAmount)*100.0/PreviousAmount ELSE 0 END,
 0,0,0,1,@CompareDays,N'',N'افت فروش در مقایسه با دوره قبل',
 N'دوره جاری از '+@FromDate+N' تا '+@ReferenceDate,
 N'دوره قبل از '+@PreviousFromDate+N' تا '+@PreviousToDate
FROM A
WHERE ISNULL(PreviousAmount,0)>=@MinimumAmount
 AND ISNULL(CurrentAmount,0)<ISNULL(PreviousAmount,0)
 AND ((PreviousAmount-ISNULL(CurrentAmount,0))*100.0/NULLIF(PreviousAmount,0))>=@ChangePercent
OPTION (MAXDOP 1);";

        private const string SqlSalesTrendSpike = @"
;WITH A AS
(
 SELECT
  SUM(CASE WHEN sf.SaleFactorDate>=@FromDate AND sf.SaleFactorDate<=@ReferenceDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) CurrentAmount,
  SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) PreviousAmount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear
   AND sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@ReferenceDate
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
)
SELECT CAST(NULL AS uniqueidentifier),N'SALES_TREND_SPIKE',N'SALES_TREND_SPIKE',@ReferenceDate,
 CAST(NULL AS uniqueidentifier),N'',N'',CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(CurrentAmount,0),ISNULL(PreviousAmount,0),
 CASE WHEN ISNULL(PreviousAmount,0)>0 THEN (ISNULL(CurrentAmount,0)-PreviousAmount)*100.0/PreviousAmount ELSE 0 END,
 0,0,0,1,@CompareDays,N'',N'جهش فروش در مقایسه با دوره قبل',
 N'دوره جاری از '+@FromDate+N' تا '+@ReferenceDate,
 N'دوره قبل از '+@PreviousFromDate+N' تا '+@PreviousToDate
FROM A
WHERE ISNULL(CurrentAmount,0)>=@MinimumAmount
 AND ISNULL(CurrentAmount,0)>ISNULL(PreviousAmount,0)
 AND (ISNULL(PreviousAmount,0)=0 OR ((CurrentAmount-PreviousAmount)*100.0/NULLIF(PreviousAmount,0))>=@ChangePercent)
OPTION (MAXDOP 1);";

        private const string SqlCustomerPurchaseDrop = @"
;WITH X AS
(
 SELECT sf.GCustomerID,
  SUM(CASE WHEN sf.SaleFactorDate>=@FromDate AND sf.SaleFactorDate<=@ReferenceDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) CurrentAmount,
  SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate
           THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) PreviousAmount,
  COUNT(DISTINCT CASE WHEN sf.SaleFactorDate>=@FromDate THEN sf.GSaleFactorMasterID END) CurrentCount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear
  AND sf.GCustomerID IS NOT NULL
  AND sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@ReferenceDate
  AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
  AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GCustomerID
)
SELECT TOP (@MaxRows)
 x.GCustomerID,CONVERT(nvarchar(50),x.GCustomerID),ISNULL(c.CustNo,N''),@ReferenceDate,
 x.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.CurrentAmount,0),ISNULL(x.PreviousAmount,0),
 CASE WHEN x.PreviousAmount>0 THEN (x.CurrentAmount-x.PreviousAmount)*100.0/x.PreviousAmount ELSE 0 END,
 0,0,0,x.CurrentCount,@CompareDays,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'خرید دوره جاری',N'خرید دوره قبل'
FROM X x
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=x.GCustomerID
WHERE x.PreviousAmount>=@MinimumAmount
 AND x.CurrentAmount<x.PreviousAmount
 AND ((x.PreviousAmount-x.CurrentAmount)*100.0/NULLIF(x.PreviousAmount,0))>=@ChangePercent
ORDER BY ((x.PreviousAmount-x.CurrentAmount)*100.0/NULLIF(x.PreviousAmount,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlLostCustomer = @"
;WITH S AS
(
 SELECT sf.GCustomerID,MAX(sf.SaleFactorDate) LastSaleDate,COUNT(*) SaleCount,
        SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) TotalAmount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear AND sf.GCustomerID IS NOT NULL
   AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
   AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GCustomerID
)
SELECT TOP (@MaxRows)
 s.GCustomerID,CONVERT(nvarchar(50),s.GCustomerID),ISNULL(c.CustNo,N''),s.LastSaleDate,
 s.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 s.TotalAmount,0,0,0,0,0,s.SaleCount,@StaleDays,ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'آخرین خرید: '+s.LastSaleDate,N''
FROM S s
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=s.GCustomerID
WHERE s.LastSaleDate<=@StaleDate AND s.TotalAmount>=@MinimumAmount
ORDER BY s.TotalAmount DESC,s.LastSaleDate
OPTION (MAXDOP 1);";

        private const string SqlInactiveCustomer = @"
;WITH S AS
(
 SELECT sf.GCustomerID,MAX(sf.SaleFactorDate) LastSaleDate,COUNT(*) SaleCount
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 WHERE sf.AccYear=@FinancialYear AND sf.GCustomerID IS NOT NULL
  AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
  AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY sf.GCustomerID
)
SELECT TOP (@MaxRows)
 c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,ISNULL(s.LastSaleDate,N''),
 c.GCustomerID,c.CustNo,c.CustName,
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(c.Debit,0),ISNULL(c.Credit,0),0,0,0,0,ISNULL(s.SaleCount,0),@StaleDays,
 ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 CASE WHEN s.LastSaleDate IS NULL THEN N'در سال مالی جاری خریدی ثبت نشده'
      ELSE N'آخرین خرید: '+s.LastSaleDate END,N''
FROM dbo.tblCustomer c WITH (NOLOCK)
LEFT JOIN S s ON s.GCustomerID=c.GCustomerID
WHERE c.DeletedBy IS NULL AND ISNULL(c.Status,'1')<>'0'
 AND (s.LastSaleDate IS NULL OR s.LastSaleDate<=@StaleDate)
ORDER BY ISNULL(s.LastSaleDate,N'')
OPTION (MAXDOP 1);";

        private const string SqlHighValueCustomer = @"
SELECT TOP (@MaxRows)
 sf.GCustomerID,CONVERT(nvarchar(50),sf.GCustomerID),ISNULL(c.CustNo,N''),MAX(sf.SaleFactorDate),
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)),
 0,0,SUM(ISNULL(d.Quantity,0)),0,0,COUNT(DISTINCT sf.GSaleFactorMasterID),@LookbackDays,
 ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'فروش دوره',N''
FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate AND sf.GCustomerID IS NOT NULL
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
GROUP BY sf.GCustomerID,c.CustNo,c.CustName,c.Status,c.CustDesc
HAVING SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0))>=@MinimumAmount
ORDER BY SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlProductTrend = @"
;WITH X AS
(
 SELECT d.GKalaID,
  SUM(CASE WHEN sf.SaleFactorDate>=@FromDate AND sf.SaleFactorDate<=@ReferenceDate
      THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) CurrentAmount,
  SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate
      THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) PreviousAmount,
  SUM(CASE WHEN sf.SaleFactorDate>=@FromDate THEN ISNULL(d.Quantity,0) ELSE 0 END) CurrentQty
 FROM dbo.SaleFactorDetail d WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@ReferenceDate
  AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
  AND ISNULL(sf.EbtalDate,'')=''
 GROUP BY d.GKalaID
)
SELECT TOP (@MaxRows)
 x.GKalaID,CONVERT(nvarchar(50),x.GKalaID),ISNULL(k.KalaNo,N''),@ReferenceDate,
 CAST(NULL AS uniqueidentifier),N'',N'',
 x.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 x.CurrentAmount,x.PreviousAmount,
 CASE WHEN x.PreviousAmount>0 THEN (x.CurrentAmount-x.PreviousAmount)*100.0/x.PreviousAmount ELSE 0 END,
 x.CurrentQty,0,0,1,@CompareDays,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'فروش دوره جاری',N'فروش دوره قبل'
FROM X x
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=x.GKalaID
WHERE (ABS(x.CurrentAmount-x.PreviousAmount)>=@MinimumAmount)
 AND (x.PreviousAmount=0 OR ABS(x.CurrentAmount-x.PreviousAmount)*100.0/NULLIF(ABS(x.PreviousAmount),0)>=@ChangePercent)
ORDER BY ABS(x.CurrentAmount-x.PreviousAmount) DESC
OPTION (MAXDOP 1);";

        private const string SqlSalespersonPerformance = @"
SELECT TOP (@MaxRows)
 sf.GVisitorID,CONVERT(nvarchar(50),sf.GVisitorID),ISNULL(v.VisitorName,N''),MAX(sf.SaleFactorDate),
 CAST(NULL AS uniqueidentifier),N'',N'',CAST(NULL AS uniqueidentifier),N'',N'',
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)),
 0,0,SUM(ISNULL(d.Quantity,0)),0,0,COUNT(DISTINCT sf.GSaleFactorMasterID),@LookbackDays,N'',N'',
 N'نام فروشنده: '+ISNULL(v.VisitorName,N''),N''
FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
LEFT JOIN dbo.Visitor_User v WITH (NOLOCK) ON v.GVisitorID=sf.GVisitorID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate AND sf.GVisitorID IS NOT NULL
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
GROUP BY sf.GVisitorID,v.VisitorName
HAVING SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0))>=@MinimumAmount
ORDER BY SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlRevenueForecast = @"
;WITH A AS
(
 SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) Amount,
        COUNT(DISTINCT sf.SaleFactorDate) ActiveDays
 FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
 INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
 WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate AND sf.SaleFactorDate<=@ReferenceDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
)
SELECT CAST(NULL AS uniqueidentifier),N'REVENUE_FORECAST',N'REVENUE_FORECAST',@ReferenceDate,
 CAST(NULL AS uniqueidentifier),N'',N'',CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(Amount,0),
 CASE WHEN ISNULL(ActiveDays,0)>0 THEN (Amount/NULLIF(ActiveDays,0))*@ForecastDays ELSE 0 END,
 0,0,0,0,ISNULL(ActiveDays,0),@ForecastDays,N'',N'پیش‌بینی ساده بر اساس متوسط فروش روزهای فعال',
 N'فروش مبنا: '+CONVERT(nvarchar(50),ISNULL(Amount,0)),
 N'روزهای فعال: '+CONVERT(nvarchar(20),ISNULL(ActiveDays,0))
FROM A
OPTION (MAXDOP 1);";

        private const string SqlOrderPending = @"
SELECT TOP (@MaxRows)
 sr.GSaleRequestMasterID,CONVERT(nvarchar(50),sr.SaleRequestMasterID),sr.SaleRequestNo,sr.SaleRequestDate,
 sr.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.Amount,0),0,0,ISNULL(x.Quantity,0),0,0,ISNULL(x.LineCount,0),0,
 CONVERT(nvarchar(20),sr.SaleRequestStatusCode),ISNULL(sr.Descriptions,N''),
 N'تاریخ تحویل: '+ISNULL(sr.TahvilDate,N''),N''
FROM dbo.SaleRequestMaster sr WITH (NOLOCK)
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sr.GCustomerID
OUTER APPLY
(
 SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)) Amount,
        SUM(ISNULL(d.Quantity,0)) Quantity,COUNT(*) LineCount
 FROM dbo.SaleRequestDetail d WITH (NOLOCK)
 WHERE d.GSaleRequestMasterID=sr.GSaleRequestMasterID
) x
WHERE sr.AccYear=@FinancialYear AND sr.CancelBy IS NULL AND sr.GOrderStockID IS NULL
 AND sr.SaleRequestDate>=@FromDate AND ISNULL(x.Amount,0)>=@MinimumAmount
ORDER BY sr.SaleRequestDate,sr.SaleRequestNo
OPTION (MAXDOP 1);";

        private const string SqlOrderDelayed = @"
SELECT TOP (@MaxRows)
 sr.GSaleRequestMasterID,CONVERT(nvarchar(50),sr.SaleRequestMasterID),sr.SaleRequestNo,sr.SaleRequestDate,
 sr.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.Amount,0),0,0,ISNULL(x.Quantity,0),0,0,ISNULL(x.LineCount,0),@OverdueDays,
 CONVERT(nvarchar(20),sr.SaleRequestStatusCode),ISNULL(sr.Descriptions,N''),
 N'تاریخ تحویل: '+ISNULL(sr.TahvilDate,N''),N'سفارش تا تاریخ تحویل تعیین تکلیف نشده'
FROM dbo.SaleRequestMaster sr WITH (NOLOCK)
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sr.GCustomerID
OUTER APPLY
(
 SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)) Amount,
        SUM(ISNULL(d.Quantity,0)) Quantity,COUNT(*) LineCount
 FROM dbo.SaleRequestDetail d WITH (NOLOCK)
 WHERE d.GSaleRequestMasterID=sr.GSaleRequestMasterID
) x
WHERE sr.AccYear=@FinancialYear AND sr.CancelBy IS NULL AND sr.GOrderStockID IS NULL
 AND NULLIF(sr.TahvilDate,'') IS NOT NULL AND sr.TahvilDate<@ReferenceDate
 AND ISNULL(x.Amount,0)>=@MinimumAmount
ORDER BY sr.TahvilDate,sr.SaleRequestNo
OPTION (MAXDOP 1);";

        private const string SqlProfitabilityCustomer = @"
SELECT TOP (@MaxRows)
 sf.GCustomerID,CONVERT(nvarchar(50),sf.GCustomerID),ISNULL(c.CustNo,N''),MAX(sf.SaleFactorDate),
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0)),
 CASE WHEN SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>0
      THEN (SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0)))*100.0/
            NULLIF(SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),0)) ELSE 0 END,
 SUM(ISNULL(d.Quantity,0)),0,0,COUNT(DISTINCT sf.GSaleFactorMasterID),@LookbackDays,
 ISNULL(c.Status,N''),ISNULL(c.CustDesc,N''),
 N'فروش',N'بهای مبنا: LastBuyPrice'
FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate AND sf.GCustomerID IS NOT NULL
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
GROUP BY sf.GCustomerID,c.CustNo,c.CustName,c.Status,c.CustDesc
HAVING SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>=@MinimumAmount
ORDER BY SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Uses the same profit arithmetic as the customer version, grouped by GKalaID and its
        /// product columns. Lines with no product row still group under their GKalaID and show
        /// empty code and name.
        /// </summary>
        private const string SqlProfitabilityProduct = @"
SELECT TOP (@MaxRows)
 d.GKalaID,CONVERT(nvarchar(50),d.GKalaID),ISNULL(k.KalaNo,N''),MAX(sf.SaleFactorDate),
 CAST(NULL AS uniqueidentifier),N'',N'',
 d.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0)),
 CASE WHEN SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>0
      THEN SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0)))*100.0/
           NULLIF(SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),0) ELSE 0 END,
 SUM(ISNULL(d.Quantity,0)),0,0,COUNT(DISTINCT sf.GSaleFactorMasterID),@LookbackDays,
 ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'فروش',N'بهای مبنا: LastBuyPrice'
FROM dbo.SaleFactorDetail d WITH (NOLOCK)
INNER JOIN dbo.SaleFactorMaster sf WITH (NOLOCK) ON sf.GSaleFactorMasterID=d.GSaleFactorMasterID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
GROUP BY d.GKalaID,k.KalaNo,k.KalaName,k.KalaStatus,k.KalaDesc
HAVING SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>=@MinimumAmount
ORDER BY SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Uses the same profit arithmetic per invoice. COUNT(*) is the number of detail lines, and
        /// column 20 shows the profit amount as text. The GROUP BY lists every non-aggregated
        /// column from the SELECT, so adding a header column requires adding it there too.
        /// </summary>
        private const string SqlProfitabilityInvoice = @"
SELECT TOP (@MaxRows)
 sf.GSaleFactorMasterID,CONVERT(nvarchar(50),sf.SaleFactorMasterID),sf.SaleFactorNo,sf.SaleFactorDate,
 sf.GCustomerID,ISNULL(c.CustNo,N''),ISNULL(c.CustName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),
 SUM(ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0)),
 CASE WHEN SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>0
      THEN SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0)))*100.0/
           NULLIF(SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)),0) ELSE 0 END,
 SUM(ISNULL(d.Quantity,0)),0,0,COUNT(*),0,
 CONVERT(nvarchar(20),ISNULL(sf.SaleFactorStatusCode,0)),ISNULL(sf.SaleFactorDesc,N''),
 N'سود ناخالص تقریبی: '+CONVERT(nvarchar(50),SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0)))),
 N'بهای مبنا: LastBuyPrice'
FROM dbo.SaleFactorMaster sf WITH (NOLOCK)
INNER JOIN dbo.SaleFactorDetail d WITH (NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID
LEFT JOIN dbo.tblCustomer c WITH (NOLOCK) ON c.GCustomerID=sf.GCustomerID
WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@FromDate
 AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'
 AND ISNULL(sf.EbtalDate,'')=''
GROUP BY sf.GSaleFactorMasterID,sf.SaleFactorMasterID,sf.SaleFactorNo,sf.SaleFactorDate,
 sf.GCustomerID,c.CustNo,c.CustName,sf.SaleFactorStatusCode,sf.SaleFactorDesc
HAVING SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0))>=@MinimumAmount
ORDER BY SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))) DESC
OPTION (MAXDOP 1);";

        public SalesAgentRepository(SqlConnectionFactory rootFactory)
        {
            // Rejects null at construction so that Query can use _rootFactory without checking it.
            if (rootFactory == null) throw new ArgumentNullException("rootFactory");
            _rootFactory = rootFactory;
        }

        /// <summary>
        /// Both database name and agent code are required; the code is matched after trimming and
        /// upper-casing, so " sales.trend.drop " selects the drop query. Every date argument is
        /// passed as text. A null date becomes a SQL NULL, and any comparison with it filters out
        /// every row.
        /// </summary>
        public IReadOnlyList<SalesAlertItem> GetAlerts(string databaseName,string agentCode,int financialYear,
            string referenceDate,string fromDate,string previousFromDate,string previousToDate,string staleDate,
            SalesQueryOptions options)
        {
            if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.","databaseName");
            if (string.IsNullOrWhiteSpace(agentCode)) throw new ArgumentException("Agent code is required.","agentCode");
            // A null options argument falls back to a default SalesQueryOptions instance. A
            // supplied instance is changed in place by the clamp below, so the caller sees the
            // adjusted MaxRows.
            options=options ?? new SalesQueryOptions();
            // Keeps TOP (@MaxRows) within 1 to 5000. Example: 0 becomes 1 and 20000 becomes 5000.
            if (options.MaxRows<1) options.MaxRows=1;
            if (options.MaxRows>5000) options.MaxRows=5000;

            string sql;
            // Only this switch sees the normalised code. The raw agentCode is what reaches the
            // exception message and the factory label in Query.
            switch (agentCode.Trim().ToUpperInvariant())
            {
                case "SALES.CUSTOMER.CREDIT_LIMIT": sql=SqlCustomerCreditLimit;break;
                case "SALES.CUSTOMER.DEBT": sql=SqlCustomerDebt;break;
                case "SALES.CUSTOMER.OVERDUE_DEBT": sql=SqlCustomerOverdueDebt;break;
                case "SALES.CUSTOMER.RISK": sql=SqlCustomerRisk;break;
                case "SALES.PRICE.ANOMALY": sql=SqlPriceAnomaly;break;
                case "SALES.BELOW_COST": sql=SqlBelowCost;break;
                case "SALES.LOW_MARGIN": sql=SqlLowMargin;break;
                case "SALES.HIGH_DISCOUNT": sql=SqlHighDiscount;break;
                case "SALES.INVOICE.DUPLICATE": sql=SqlDuplicateInvoice;break;
                case "SALES.INVOICE.CANCELLED": sql=SqlCancelledInvoice;break;
                case "SALES.RETURN.MONITOR": sql=SqlReturnMonitor;break;
                case "SALES.TREND.DROP": sql=SqlSalesTrendDrop;break;
                case "SALES.TREND.SPIKE": sql=SqlSalesTrendSpike;break;
                case "SALES.CUSTOMER.PURCHASE_DROP": sql=SqlCustomerPurchaseDrop;break;
                case "SALES.CUSTOMER.LOST": sql=SqlLostCustomer;break;
                case "SALES.CUSTOMER.INACTIVE": sql=SqlInactiveCustomer;break;
                case "SALES.CUSTOMER.HIGH_VALUE": sql=SqlHighValueCustomer;break;
                case "SALES.PRODUCT.TREND": sql=SqlProductTrend;break;
                case "SALES.SALESPERSON.PERFORMANCE": sql=SqlSalespersonPerformance;break;
                case "SALES.REVENUE.FORECAST": sql=SqlRevenueForecast;break;
                case "SALES.ORDER.PENDING": sql=SqlOrderPending;break;
                case "SALES.ORDER.DELAYED": sql=SqlOrderDelayed;break;
                case "SALES.PROFITABILITY.CUSTOMER": sql=SqlProfitabilityCustomer;break;
                case "SALES.PROFITABILITY.PRODUCT": sql=SqlProfitabilityProduct;break;
                case "SALES.PROFITABILITY.INVOICE": sql=SqlProfitabilityInvoice;break;
                // Any code without a case throws instead of running a query.
                default: throw new NotSupportedException("Sales agent is not implemented: "+agentCode);
            }
            return Query(databaseName,agentCode,sql,financialYear,referenceDate,fromDate,previousFromDate,previousToDate,staleDate,options);
        }

        /// <summary>
        /// Shared executor for every agent. It builds the parameters from the chosen SQL text, runs
        /// the query, and maps each row by position into a SalesAlertItem.
        /// </summary>
        private IReadOnlyList<SalesAlertItem> Query(string databaseName,string agentCode,string sql,int financialYear,
            string referenceDate,string fromDate,string previousFromDate,string previousToDate,string staleDate,SalesQueryOptions o)
        {
            var items=new List<SalesAlertItem>();
            // Passes ForDatabase the database name and a label made from the raw agent code.
            // Connections for this call come from the factory it returns.
            var rootFactory=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/"+agentCode);
            using (var cn=rootFactory.Create())
            using (var cmd=new SqlCommand(sql,cn))
            {
                // CommandTimeout is in seconds, so a query that runs longer than 30 seconds fails
                // with a timeout exception.
                cmd.CommandTimeout=30;
                // Each Add call checks the SQL text first, so only parameters the query mentions
                // are sent. For example, the forecast query receives @ForecastDays but not
                // @MaxRows.
                Add(cmd,sql,"@FinancialYear",SqlDbType.Int,financialYear);
                Add(cmd,sql,"@MaxRows",SqlDbType.Int,o.MaxRows);
                Add(cmd,sql,"@LookbackDays",SqlDbType.Int,o.LookbackDays);
                Add(cmd,sql,"@CompareDays",SqlDbType.Int,o.CompareDays);
                Add(cmd,sql,"@StaleDays",SqlDbType.Int,o.StaleDays);
                Add(cmd,sql,"@OverdueDays",SqlDbType.Int,o.OverdueDays);
                Add(cmd,sql,"@ForecastDays",SqlDbType.Int,o.ForecastDays);
                Add(cmd,sql,"@MinCount",SqlDbType.Int,o.MinCount);
                // Dates are sent as char(10), so a longer string is limited to that declared size.
                // The queries compare them with string columns as text.
                Add(cmd,sql,"@ReferenceDate",SqlDbType.Char,10,referenceDate);
                Add(cmd,sql,"@FromDate",SqlDbType.Char,10,fromDate);
                Add(cmd,sql,"@PreviousFromDate",SqlDbType.Char,10,previousFromDate);
                Add(cmd,sql,"@PreviousToDate",SqlDbType.Char,10,previousToDate);
                Add(cmd,sql,"@StaleDate",SqlDbType.Char,10,staleDate);
                // Decimal thresholds all go through AddDecimal, which fixes precision 28 and scale
                // 6 on every one of them.
                AddDecimal(cmd,sql,"@MinimumAmount",o.MinimumAmount);
                AddDecimal(cmd,sql,"@CreditUsagePercent",o.CreditUsagePercent);
                AddDecimal(cmd,sql,"@DiscountPercent",o.DiscountPercent);
                AddDecimal(cmd,sql,"@MarginPercent",o.MarginPercent);
                AddDecimal(cmd,sql,"@ChangePercent",o.ChangePercent);
                AddDecimal(cmd,sql,"@PriceDeviationPercent",o.PriceDeviationPercent);
                AddDecimal(cmd,sql,"@RiskPercent",o.RiskPercent);
                AddDecimal(cmd,sql,"@Multiplier",o.Multiplier);
                // Opens the connection only after the command is fully parameterised. The using
                // blocks dispose the reader, then the command, then the connection, even when an
                // exception is thrown.
                cn.Open();
                // SequentialAccess requires columns to be read in ascending ordinal order. The
                // object initializer evaluates in written order, 0 through 21. Each helper calls
                // IsDBNull before GetValue on the same column. Reordering these assignments so an
                // earlier column is read after a later one would throw.
                using (var rd=cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                while (rd.Read())
                {
                    // Positions here must match the column order of every SQL constant. A query
                    // that adds, drops or reorders a column shifts every later property.
                    items.Add(new SalesAlertItem{
                        EntityGuid=ToGuid(rd,0),EntityId=ToString(rd,1),Number=ToString(rd,2),Date=ToString(rd,3),
                        CustomerId=ToGuid(rd,4),CustomerCode=ToString(rd,5),CustomerName=ToString(rd,6),
                        ProductId=ToGuid(rd,7),ProductCode=ToString(rd,8),ProductName=ToString(rd,9),
                        Amount=ToDecimal(rd,10),CompareAmount=ToDecimal(rd,11),PercentValue=ToDecimal(rd,12),
                        Quantity=ToDecimal(rd,13),UnitPrice=ToDecimal(rd,14),CostPrice=ToDecimal(rd,15),
                        Count1=ToInt(rd,16),Days1=ToInt(rd,17),Status=ToString(rd,18),Description=ToString(rd,19),
                        Extra1=ToString(rd,20),Extra2=ToString(rd,21)
                    });
                }
            }
            // Returns an empty list when the query yields no rows. Connection, timeout and SQL
            // errors are not caught and reach the caller.
            return items;
        }

        /// <summary>
        /// Uses a case-insensitive substring test, so a name also counts as present when it starts
        /// a longer parameter name in the text. Null values become DBNull.Value.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,object value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            cmd.Parameters.Add(name,type).Value=value ?? DBNull.Value;
        }
        /// <summary>
        /// Same presence test as the other overload, but declares a size. It is used for the
        /// fixed-length char date parameters.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,int size,object value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            cmd.Parameters.Add(name,type,size).Value=value ?? DBNull.Value;
        }
        /// <summary>
        /// Decimal values are never null, so the value is assigned directly. Precision and scale
        /// are set explicitly rather than inferred from the value.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd,string sql,string name,decimal value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            var p=cmd.Parameters.Add(name,SqlDbType.Decimal);
            p.Precision=28;p.Scale=6;p.Value=value;
        }
        /// <summary>
        /// A SQL NULL, such as the CAST(NULL AS uniqueidentifier) columns, becomes Guid.Empty. A
        /// non-Guid value is parsed from its text, and Guid.Empty is returned if parsing fails.
        /// </summary>
        private static Guid ToGuid(IDataRecord rd,int i)
        {
            if (rd.IsDBNull(i)) return Guid.Empty;
            object o=rd.GetValue(i);
            if (o is Guid g) return g;
            return Guid.TryParse(Convert.ToString(o),out g)?g:Guid.Empty;
        }
        /// <summary>
        /// NULL stays null rather than becoming an empty string. Other values are converted and
        /// trimmed, which removes padding from char columns.
        /// </summary>
        private static string ToString(IDataRecord rd,int i){return rd.IsDBNull(i)?null:Convert.ToString(rd.GetValue(i)).Trim();}
        /// <summary>
        /// NULL becomes 0. Numeric SQL types are converted to decimal through Convert.
        /// </summary>
        private static decimal ToDecimal(IDataRecord rd,int i){return rd.IsDBNull(i)?0:Convert.ToDecimal(rd.GetValue(i));}
        /// <summary>
        /// NULL becomes 0. Count and day columns are converted through Convert.ToInt32, which
        /// throws if a value falls outside the int range.
        /// </summary>
        private static int ToInt(IDataRecord rd,int i){return rd.IsDBNull(i)?0:Convert.ToInt32(rd.GetValue(i));}
    }
}
