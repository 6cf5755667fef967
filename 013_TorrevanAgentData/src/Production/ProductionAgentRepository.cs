/*
 * Runs one of seventeen fixed SQL Server queries chosen by an agent code and turns each result row
 * into a ProductionAlertItem. GetAlerts checks its arguments, limits the row cap and picks the
 * query text, then Query binds only the parameters that text mentions, runs it and maps the
 * columns by position. Every query must return the same 22 columns in the same order, because the
 * reader maps index 0 to 21 straight onto item properties. Zero-based index i in the reader is
 * ordinal i+1 in the ORDER BY clauses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Production
{
    /// <summary>
    /// Holds no mutable state besides the root connection factory, and each call opens and disposes
    /// its own connection.
    /// </summary>
    public sealed class ProductionAgentRepository : IProductionAgentRepository
    {
        private const string SqlOrderDelay = @"
SELECT TOP (@MaxRows)
 d.GProductionOrderDetailID,CONVERT(nvarchar(50),d.ProductionOrderDetailId),o.OrderNo,d.OrderTahvilDate,
 d.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 N'',N'',
 ISNULL(d.OrderAmount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(d.OrderAmount,0),
 0,0,0,
 CASE WHEN ISNULL(d.OrderAmount,0)>0 THEN ISNULL(p.RealAmount,0)*100.0/d.OrderAmount ELSE 0 END,
 1,@DelayDays,
 CONVERT(nvarchar(20),d.ProductionOrderStatusCode),ISNULL(d.OrderDetailDesc,N''),
 N'تاریخ سفارش: '+o.OrderDate,
 CASE WHEN d.GProductionID IS NULL THEN N'تولید به سفارش متصل نشده' ELSE N'تولید کامل نشده' END
FROM dbo.ProductionOrderDetail d WITH (NOLOCK)
INNER JOIN dbo.ProductionOrder o WITH (NOLOCK) ON o.GProductionOrderId=d.GProductionOrderId
LEFT JOIN dbo.Production p WITH (NOLOCK) ON p.GProductionId=d.GProductionID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=d.GKalaID
WHERE ISNULL(o.EbtalDate,N'')='' AND d.OrderTahvilDate<=@StaleDate
 AND (d.GProductionID IS NULL OR ISNULL(p.RealAmount,0)<ISNULL(d.OrderAmount,0))
ORDER BY d.OrderTahvilDate,o.OrderNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Lists old planning headers whose EpStatusCode is not 2, with plan and transfer totals
        /// summed from their detail and inventory-transfer rows by nested OUTER APPLY. A header
        /// with no detail rows gets NULL sums, which ISNULL turns into 0, so it still appears with
        /// MetricValue 0. Count1 carries the number of distinct detail lines.
        /// </summary>
        private const string SqlPlanDelay = @"
SELECT TOP (@MaxRows)
 ep.GEstimatePlanningID,CONVERT(nvarchar(50),ep.EstimatePlanningID),ep.EstimatePlanningNo,ep.EstimatePlanningDate,
 CAST(NULL AS uniqueidentifier),N'',N'',N'',N'',
 ISNULL(x.PlanAmount,0),ISNULL(x.TransferAmount,0),ISNULL(x.TransferAmount,0)-ISNULL(x.PlanAmount,0),
 0,0,0,
 CASE WHEN ISNULL(x.PlanAmount,0)>0 THEN ISNULL(x.TransferAmount,0)*100.0/x.PlanAmount ELSE 0 END,
 ISNULL(x.LineCount,0),@DelayDays,
 CONVERT(nvarchar(20),ep.EpStatusCode),ISNULL(ep.EstimatePlanningDesc,N''),
 N'برنامه تولید قدیمی و تکمیل‌نشده',N''
FROM dbo.IndEstimatePlanning ep WITH (NOLOCK)
OUTER APPLY
(
 SELECT SUM(ISNULL(d.Amount,0)) PlanAmount,
        SUM(ISNULL(di.TransferAmount,0)) TransferAmount,
        COUNT(DISTINCT d.GEstimatePlanningDetailID) LineCount
 FROM dbo.IndEstimatePlanningDetail d WITH (NOLOCK)
 OUTER APPLY (SELECT SUM(ISNULL(inv.TransferAmount,0)) TransferAmount FROM dbo.IndEstimatePlanningDetailInv inv WITH (NOLOCK)
   WHERE inv.GEstimatePlanningDetailId=d.GEstimatePlanningDetailID) di
 WHERE d.GEstimatePlanningID=ep.GEstimatePlanningID
) x
WHERE ep.EstimatePlanningDate<=@StaleDate AND ISNULL(ep.EpStatusCode,0)<>2
ORDER BY ep.EstimatePlanningDate,ep.EstimatePlanningNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Need sums, per order, formula, ingredient and store, the order amount scaled by
        /// ingredient amount over formula base amount. For example, order 200, formula base 100 and
        /// ingredient 5 give NeedQty 10. With a 10% safety percent the threshold is 11, so stock of
        /// 10.5 is flagged with MetricValue 105. A zero formula base makes NeedQty NULL through
        /// NULLIF, and the NULL comparison drops that row. Rows are sorted by the largest plain
        /// shortfall first.
        /// </summary>
        private const string SqlMaterialShortage = @"
;WITH Need AS
(
 SELECT o.GProductionOrderId,o.OrderNo,o.OrderDate,
        f.GFormulaId,f.FormulaCode,f.FormulaName,
        ing.GKalaId,ing.GInvID,
        SUM(ISNULL(d.OrderAmount,0) * ISNULL(ing.Amount,0) / NULLIF(ISNULL(f.Amount,0),0)) NeedQty
 FROM dbo.ProductionOrder o WITH (NOLOCK)
 INNER JOIN dbo.ProductionOrderDetail d WITH (NOLOCK) ON d.GProductionOrderId=o.GProductionOrderId
 INNER JOIN dbo.Formula f WITH (NOLOCK) ON f.GProductionOrderId=o.GProductionOrderId
 INNER JOIN dbo.Ingredients ing WITH (NOLOCK) ON ing.GFormulaId=f.GFormulaId
 WHERE ISNULL(o.EbtalDate,N'')='' AND d.GProductionID IS NULL
 GROUP BY o.GProductionOrderId,o.OrderNo,o.OrderDate,f.GFormulaId,f.FormulaCode,f.FormulaName,ing.GKalaId,ing.GInvID
)
SELECT TOP (@MaxRows)
 n.GProductionOrderId,CONVERT(nvarchar(50),n.GProductionOrderId),n.OrderNo,n.OrderDate,
 n.GKalaId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 n.FormulaCode,n.FormulaName,
 n.NeedQty,ISNULL(ik.Amount,0),ISNULL(ik.Amount,0)-n.NeedQty,
 0,0,0,
 CASE WHEN n.NeedQty>0 THEN ISNULL(ik.Amount,0)*100.0/n.NeedQty ELSE 0 END,
 1,0,N'',N'',
 N'نیاز با حاشیه اطمینان: '+CONVERT(nvarchar(50),n.NeedQty*(1+@MaterialSafetyPercent/100.0)),
 N'موجودی انبار تامین: '+CONVERT(nvarchar(50),ISNULL(ik.Amount,0))
FROM Need n
LEFT JOIN dbo.tblInvKala ik WITH (NOLOCK)
 ON ik.GKalaID=n.GKalaId AND ik.GInvID=n.GInvID AND ik.FinancialYear=@FinancialYear
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=n.GKalaId
WHERE ISNULL(ik.Amount,0)<n.NeedQty*(1+@MaterialSafetyPercent/100.0)
ORDER BY (n.NeedQty-ISNULL(ik.Amount,0)) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Flags formulas with no product, a non-positive base amount, no ingredients, or any
        /// ingredient lacking a product or with a non-positive amount. The CASE reports only the
        /// first failing rule in that order. A formula with no ingredients still gets one LEFT JOIN
        /// row with NULL columns, so BadIngCount is 1, but the IngCount=0 branch is tested earlier
        /// and wins.
        /// </summary>
        private const string SqlBomValidation = @"
;WITH F AS
(
 SELECT f.GFormulaId,f.FormulaId,f.FormulaCode,f.FormulaName,f.GProductId,f.Amount,f.FormulaStatusCode,
        COUNT(i.GIngredientsId) IngCount,
        SUM(CASE WHEN i.GKalaId IS NULL OR ISNULL(i.Amount,0)<=0 THEN 1 ELSE 0 END) BadIngCount
 FROM dbo.Formula f WITH (NOLOCK)
 LEFT JOIN dbo.Ingredients i WITH (NOLOCK) ON i.GFormulaId=f.GFormulaId
 GROUP BY f.GFormulaId,f.FormulaId,f.FormulaCode,f.FormulaName,f.GProductId,f.Amount,f.FormulaStatusCode
)
SELECT TOP (@MaxRows)
 f.GFormulaId,CONVERT(nvarchar(50),f.FormulaId),f.FormulaCode,N'',
 f.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 f.FormulaCode,f.FormulaName,
 ISNULL(f.Amount,0),0,0,0,0,0,0,f.IngCount,0,
 CONVERT(nvarchar(20),f.FormulaStatusCode),N'',
 CASE WHEN f.GProductId IS NULL THEN N'محصول فرمول تعیین نشده'
      WHEN ISNULL(f.Amount,0)<=0 THEN N'مقدار مبنای فرمول نامعتبر است'
      WHEN f.IngCount=0 THEN N'فرمول ماده اولیه ندارد'
      WHEN f.BadIngCount>0 THEN N'یک یا چند ماده اولیه ناقص/صفر است'
      ELSE N'' END,
 N'تعداد مواد: '+CONVERT(nvarchar(20),f.IngCount)
FROM F f
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=f.GProductId
WHERE f.GProductId IS NULL OR ISNULL(f.Amount,0)<=0 OR f.IngCount=0 OR f.BadIngCount>0
ORDER BY f.FormulaCode
OPTION (MAXDOP 1);";

        private const string SqlFormulaChange = @"
;WITH X AS
(
 SELECT f.GProductId,COUNT(*) FormulaCount,MAX(f.FormulaDate) LastFormulaDate
 FROM dbo.Formula f WITH (NOLOCK)
 WHERE NULLIF(f.FormulaDate,N'') IS NOT NULL
 GROUP BY f.GProductId HAVING COUNT(*)>1
)
SELECT TOP (@MaxRows)
 f.GFormulaId,CONVERT(nvarchar(50),f.FormulaId),f.FormulaCode,f.FormulaDate,
 f.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 f.FormulaCode,f.FormulaName,
 ISNULL(f.Amount,0),0,0,
 ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0),0,0,
 0,x.FormulaCount,0,CONVERT(nvarchar(20),f.FormulaStatusCode),ISNULL(f.FormulaDesc,N''),
 N'تعداد نسخه/فرمول برای محصول: '+CONVERT(nvarchar(20),x.FormulaCount),
 N'آخرین تاریخ فرمول: '+ISNULL(x.LastFormulaDate,N'')
FROM dbo.Formula f WITH (NOLOCK)
INNER JOIN X x ON x.GProductId=f.GProductId AND x.LastFormulaDate=f.FormulaDate
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=f.GProductId
WHERE f.FormulaDate>=@FromDate
ORDER BY f.FormulaDate DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Compares actual material cost from ProductionIngredients (amount times unit price) with
        /// EstMavadCost times the real quantity. The planned Amount is used when RealAmount is zero
        /// or NULL. For example, an estimate of 4 per unit, RealAmount 0 and Amount 50 give a
        /// standard of 200; an actual of 230 gives a variance of 30 and a MetricValue of 15. ORDER
        /// BY 15 sorts by signed cost variance, so overruns come first.
        /// </summary>
        private const string SqlMaterialVariance = @"
;WITH A AS
(
 SELECT p.GProductionId,
        SUM(ISNULL(pi.Amount,0)*ISNULL(pi.UnitPrice,0)) ActualMaterialCost,
        SUM(ISNULL(pi.Amount,0)) ActualMaterialQty
 FROM dbo.Production p WITH (NOLOCK)
 LEFT JOIN dbo.ProductionIngredients pi WITH (NOLOCK) ON pi.GProductionId=p.GProductionId
 WHERE p.FinancialYear=@FinancialYear
 GROUP BY p.GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(a.ActualMaterialQty,0),ISNULL(a.ActualMaterialQty,0)-ISNULL(p.Amount,0),
 ISNULL(f.EstMavadCost,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount),
 ISNULL(a.ActualMaterialCost,0),
 ISNULL(a.ActualMaterialCost,0)-(ISNULL(f.EstMavadCost,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)),
 CASE WHEN ISNULL(f.EstMavadCost,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)>0
      THEN ABS(ISNULL(a.ActualMaterialCost,0)-(f.EstMavadCost*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
           NULLIF(f.EstMavadCost*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),N'هزینه مواد واقعی از ProductionIngredients',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN A a ON a.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(f.EstMavadCost,0)>0
 AND ABS(ISNULL(a.ActualMaterialCost,0)-(f.EstMavadCost*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
     NULLIF(f.EstMavadCost*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0)>=@MaterialVariancePercent
ORDER BY 15 DESC
OPTION (MAXDOP 1);";

        private const string SqlWaste = @"
SELECT TOP (@MaxRows)
 lp.GProductionLossProductId,CONVERT(nvarchar(50),lp.ProductionLossProductId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 lp.GKalaId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.RealAmount,0),ISNULL(lp.Amount,0),ISNULL(lp.Amount,0),
 0,ISNULL(lp.Cost,0),ISNULL(lp.Cost,0),
 CASE WHEN ISNULL(p.RealAmount,0)+ISNULL(lp.Amount,0)>0
      THEN ISNULL(lp.Amount,0)*100.0/(ISNULL(p.RealAmount,0)+ISNULL(lp.Amount,0)) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),ISNULL(lp.ProductionLossKindId,0)),ISNULL(p.pDesc,N''),
 N'مبلغ ضایعات: '+CONVERT(nvarchar(50),ISNULL(lp.Cost,0)),N''
FROM dbo.ProductionLossProduct lp WITH (NOLOCK)
INNER JOIN dbo.Production p WITH (NOLOCK) ON p.GProductionId=lp.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=lp.GKalaId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND (ISNULL(lp.Cost,0)>=@MinimumAmount OR
      (CASE WHEN ISNULL(p.RealAmount,0)+ISNULL(lp.Amount,0)>0 THEN lp.Amount*100.0/(p.RealAmount+lp.Amount) ELSE 0 END)>=@WastePercent)
ORDER BY ISNULL(lp.Cost,0) DESC,ISNULL(lp.Amount,0) DESC
OPTION (MAXDOP 1);";

        private const string SqlWasteAnomaly = @"
;WITH W AS
(
 SELECT p.GProductionId,p.ProductionId,p.ProductionNo,p.ProductionDate,p.GProductId,p.GFormulaId,p.StatusCode,p.pDesc,
        SUM(ISNULL(lp.Amount,0)) WasteQty,SUM(ISNULL(lp.Cost,0)) WasteCost,
        CASE WHEN ISNULL(p.RealAmount,0)+SUM(ISNULL(lp.Amount,0))>0
             THEN SUM(ISNULL(lp.Amount,0))*100.0/(ISNULL(p.RealAmount,0)+SUM(ISNULL(lp.Amount,0))) ELSE 0 END WastePct
 FROM dbo.Production p WITH (NOLOCK)
 LEFT JOIN dbo.ProductionLossProduct lp WITH (NOLOCK) ON lp.GProductionId=p.GProductionId
 WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 GROUP BY p.GProductionId,p.ProductionId,p.ProductionNo,p.ProductionDate,p.GProductId,p.GFormulaId,p.StatusCode,p.pDesc,p.RealAmount
),
A AS (SELECT AVG(CONVERT(decimal(28,8),WastePct)) AvgPct FROM W WHERE WastePct>0)
SELECT TOP (@MaxRows)
 w.GProductionId,CONVERT(nvarchar(50),w.ProductionId),w.ProductionNo,dbo.DateMDToSHD(w.ProductionDate),
 w.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 0,w.WasteQty,w.WasteQty,0,w.WasteCost,w.WasteCost,w.WastePct,1,0,
 CONVERT(nvarchar(20),w.StatusCode),ISNULL(w.pDesc,N''),
 N'میانگین درصد ضایعات: '+CONVERT(nvarchar(50),ISNULL(a.AvgPct,0)),
 N'ضریب غیرعادی بودن: '+CONVERT(nvarchar(50),@WasteAnomalyMultiplier)
FROM W w CROSS JOIN A a
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=w.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=w.GProductId
WHERE w.WastePct>0 AND a.AvgPct>0 AND w.WastePct>=a.AvgPct*@WasteAnomalyMultiplier
ORDER BY w.WastePct DESC
OPTION (MAXDOP 1);";

        private const string SqlQuantityVariance = @"
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 0,0,0,
 CASE WHEN ISNULL(p.Amount,0)<>0 THEN ABS(ISNULL(p.RealAmount,0)-p.Amount)*100.0/ABS(p.Amount) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),N'مقدار برنامه/واقعی',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(p.Amount,0)<>0
 AND ABS(ISNULL(p.RealAmount,0)-p.Amount)*100.0/ABS(p.Amount)>=@QuantityVariancePercent
ORDER BY 16 DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Carries the same C, S and O common table expressions that open the two cost queries at
        /// the end of the class. C reports constant zero ServiceCost and OverheadCost, and the real
        /// sums come from S and O, which are joined separately.
        /// </summary>
        private const string CostCte = @"
;WITH C AS
(
 SELECT p.GProductionId,
        SUM(ISNULL(pi.Amount,0)*ISNULL(pi.UnitPrice,0)) MaterialCost,
        0 ServiceCost,
        0 OverheadCost
 FROM dbo.Production p WITH (NOLOCK)
 LEFT JOIN dbo.ProductionIngredients pi WITH (NOLOCK) ON pi.GProductionId=p.GProductionId
 WHERE p.FinancialYear=@FinancialYear
 GROUP BY p.GProductionId
),
S AS
(
 SELECT GProductionId,SUM(ISNULL(Quantity,0)*ISNULL(UnitPrice,0)) ServiceCost
 FROM dbo.ProductionService WITH (NOLOCK) GROUP BY GProductionId
),
O AS
(
 SELECT GProductionId,SUM(ISNULL(Price,0)) OverheadCost
 FROM dbo.ProductionOtherCost WITH (NOLOCK) GROUP BY GProductionId
)";

        /// <summary>
        /// Same shape as the material variance query, with ProductionService quantity times unit
        /// price as actual labor and EstDastmozd times the quantity as the standard. Productions
        /// with no service rows count as actual 0, and with a positive standard they show a 100
        /// percent variance.
        /// </summary>
        private const string SqlLaborVariance = @"
;WITH S AS
(
 SELECT GProductionId,SUM(ISNULL(Quantity,0)*ISNULL(UnitPrice,0)) ActualLabor
 FROM dbo.ProductionService WITH (NOLOCK) GROUP BY GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 ISNULL(f.EstDastmozd,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount),ISNULL(s.ActualLabor,0),
 ISNULL(s.ActualLabor,0)-(ISNULL(f.EstDastmozd,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)),
 CASE WHEN ISNULL(f.EstDastmozd,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)>0
 THEN ABS(ISNULL(s.ActualLabor,0)-(f.EstDastmozd*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF(f.EstDastmozd*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'مبلغ واقعی بر مبنای ProductionService',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN S s ON s.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(f.EstDastmozd,0)>0
 AND ABS(ISNULL(s.ActualLabor,0)-(f.EstDastmozd*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF(f.EstDastmozd*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0)>=@LaborVariancePercent
ORDER BY 15 DESC
OPTION (MAXDOP 1);";

        private const string SqlOverheadVariance = @"
;WITH O AS
(
 SELECT GProductionId,SUM(ISNULL(Price,0)) ActualOverhead
 FROM dbo.ProductionOtherCost WITH (NOLOCK) GROUP BY GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 ISNULL(f.EstSarbar,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount),ISNULL(o.ActualOverhead,0),
 ISNULL(o.ActualOverhead,0)-(ISNULL(f.EstSarbar,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)),
 CASE WHEN ISNULL(f.EstSarbar,0)*ISNULL(NULLIF(p.RealAmount,0),p.Amount)>0
 THEN ABS(ISNULL(o.ActualOverhead,0)-(f.EstSarbar*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF(f.EstSarbar*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'مبلغ واقعی بر مبنای ProductionOtherCost',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN O o ON o.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(f.EstSarbar,0)>0
 AND ABS(ISNULL(o.ActualOverhead,0)-(f.EstSarbar*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF(f.EstSarbar*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0)>=@OverheadVariancePercent
ORDER BY 15 DESC
OPTION (MAXDOP 1);";

        private const string SqlWip = @"
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.Amount,0)-ISNULL(p.RealAmount,0),
 0,0,0,
 CASE WHEN ISNULL(p.Amount,0)>0 THEN ISNULL(p.RealAmount,0)*100.0/p.Amount ELSE 0 END,
 1,@StaleDays,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'تولید قدیمی و ناتمام',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)<=@StaleDate
 AND (ISNULL(p.RealAmount,0)<ISNULL(p.Amount,0) OR ISNULL(p.StatusCode,0)<>2)
ORDER BY p.ProductionDate,p.ProductionNo
OPTION (MAXDOP 1);";

        private const string SqlBottleneck = @"
SELECT TOP (@MaxRows)
 ws.GProductionToWorkStationId,CONVERT(nvarchar(50),ws.ProductionToWorkStationId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(ws.StandardAmount,0),ISNULL(ws.Amount,0),ISNULL(ws.Amount,0)-ISNULL(ws.StandardAmount,0),
 0,0,0,
 CASE WHEN ISNULL(ws.StandardAmount,0)>0 THEN ISNULL(ws.Amount,0)*100.0/ws.StandardAmount ELSE 0 END,
 1,0,ISNULL(w.WorkStationCode,N''),ISNULL(w.WorkStationName,N''),
 N'ماشین: '+ISNULL(m.MachineName,N''),
 N'زمان: '+ISNULL(ws.FromTime,N'')+N' تا '+ISNULL(ws.ToTime,N'')
FROM dbo.ProductionToWorkStation ws WITH (NOLOCK)
INNER JOIN dbo.Production p WITH (NOLOCK) ON p.GProductionId=ws.GProductionId
LEFT JOIN dbo.WorkStation w WITH (NOLOCK) ON w.GWorkStationId=ws.GWorkStationId
LEFT JOIN dbo.Machine m WITH (NOLOCK) ON m.GMachineId=ws.GMachineId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(ws.StandardAmount,0)>0
 AND ISNULL(ws.Amount,0)*100.0/ws.StandardAmount>=@BottleneckPercent
ORDER BY 16 DESC
OPTION (MAXDOP 1);";

        private const string SqlEfficiency = @"
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 0,0,0,
 CASE WHEN ISNULL(p.Amount,0)>0 THEN ISNULL(p.RealAmount,0)*100.0/p.Amount ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'بهره‌وری = مقدار واقعی / مقدار برنامه',N''
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(p.Amount,0)>0
 AND ISNULL(p.RealAmount,0)*100.0/p.Amount<@EfficiencyPercent
ORDER BY 16
OPTION (MAXDOP 1);";

        private const string SqlYield = @"
;WITH W AS
(
 SELECT GProductionId,SUM(ISNULL(Amount,0)) WasteQty
 FROM dbo.ProductionLossProduct WITH (NOLOCK) GROUP BY GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 0,0,0,
 CASE WHEN ISNULL(p.RealAmount,0)+ISNULL(w.WasteQty,0)>0
      THEN ISNULL(p.RealAmount,0)*100.0/(ISNULL(p.RealAmount,0)+ISNULL(w.WasteQty,0)) ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'ضایعات: '+CONVERT(nvarchar(50),ISNULL(w.WasteQty,0)),
 N'بازده = محصول سالم / (محصول سالم + ضایعات)'
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN W w ON w.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND ISNULL(p.RealAmount,0)+ISNULL(w.WasteQty,0)>0
 AND ISNULL(p.RealAmount,0)*100.0/(ISNULL(p.RealAmount,0)+ISNULL(w.WasteQty,0))<@YieldPercent
ORDER BY 16
OPTION (MAXDOP 1);";

        /// <summary>
        /// Root factory from which a per-database factory is derived for every query.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;
        public ProductionAgentRepository(SqlConnectionFactory rootFactory)
        { _rootFactory = rootFactory ?? throw new ArgumentNullException(nameof(rootFactory)); }

        /// <summary>
        /// Dispatches to the query that matches the agent code. An unknown code throws
        /// NotSupportedException before any connection is opened.
        /// </summary>
        public IReadOnlyList<ProductionAlertItem> GetAlerts(string databaseName,string agentCode,int financialYear,string referenceDate,string fromDate,string staleDate,ProductionQueryOptions options)
        {
            if (String.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.","databaseName");
            if (String.IsNullOrWhiteSpace(agentCode)) throw new ArgumentException("Agent code is required.","agentCode");
            // When options is not null, the clamping below changes the caller's object in place.
            options=options ?? new ProductionQueryOptions();
            // Limits TOP to between 1 and 5000; for example, 0 becomes 1 and 9000 becomes 5000.
            if (options.MaxRows<1) options.MaxRows=1;
            if (options.MaxRows>5000) options.MaxRows=5000;
            string sql;
            // Trimming and upper-casing make " production.waste " match PRODUCTION.WASTE.
            switch (agentCode.Trim().ToUpperInvariant())
            {
                case "PRODUCTION.ORDER.DELAY": sql=SqlOrderDelay; break;
                case "PRODUCTION.PLAN.DELAY": sql=SqlPlanDelay; break;
                case "PRODUCTION.MATERIAL.SHORTAGE": sql=SqlMaterialShortage; break;
                case "PRODUCTION.BOM.VALIDATION": sql=SqlBomValidation; break;
                case "PRODUCTION.FORMULA.CHANGE": sql=SqlFormulaChange; break;
                case "PRODUCTION.MATERIAL.VARIANCE": sql=SqlMaterialVariance; break;
                case "PRODUCTION.WASTE": sql=SqlWaste; break;
                case "PRODUCTION.WASTE.ANOMALY": sql=SqlWasteAnomaly; break;
                case "PRODUCTION.QUANTITY.VARIANCE": sql=SqlQuantityVariance; break;
                // SqlProductionCost and SqlStandardActualCost are static readonly fields declared
                // lower down, and they are initialized before any instance method runs.
                case "PRODUCTION.COST": sql=SqlProductionCost; break;
                case "PRODUCTION.STANDARD_ACTUAL_COST": sql=SqlStandardActualCost; break;
                case "PRODUCTION.LABOR.VARIANCE": sql=SqlLaborVariance; break;
                case "PRODUCTION.OVERHEAD.VARIANCE": sql=SqlOverheadVariance; break;
                case "PRODUCTION.WIP": sql=SqlWip; break;
                case "PRODUCTION.BOTTLENECK": sql=SqlBottleneck; break;
                case "PRODUCTION.EFFICIENCY": sql=SqlEfficiency; break;
                case "PRODUCTION.YIELD": sql=SqlYield; break;
                default: throw new NotSupportedException("Production agent is not implemented: "+agentCode);
            }
            return Query(databaseName,agentCode,sql,financialYear,referenceDate,fromDate,staleDate,options);
        }

        /// <summary>
        /// Builds the result list in memory and returns it after the reader and connection are
        /// disposed, so the caller gets an empty list rather than null when no rows match.
        /// </summary>
        private IReadOnlyList<ProductionAlertItem> Query(string databaseName,string agentCode,string sql,int financialYear,string referenceDate,string fromDate,string staleDate,ProductionQueryOptions o)
        {
            List<ProductionAlertItem> list=new List<ProductionAlertItem>();
            // Each call gets a factory for the requested database, tagged with the agent code.
            SqlConnectionFactory factory=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/"+agentCode);
            using (SqlConnection connection=factory.Create())
            using (SqlCommand cmd=new SqlCommand(sql,connection))
            {
                // The command timeout is 30 seconds; a slower query throws SqlException and no
                // partial list is returned.
                cmd.CommandTimeout=30;
                // Each Add call binds a parameter only when its name appears in the query text.
                // For example, @MinCount and @ReferenceDate are skipped for every query here,
                // because none of them mentions those names.
                Add(cmd,sql,"@FinancialYear",SqlDbType.Int,financialYear);
                Add(cmd,sql,"@MaxRows",SqlDbType.Int,o.MaxRows);
                Add(cmd,sql,"@DelayDays",SqlDbType.Int,o.DelayDays);
                Add(cmd,sql,"@StaleDays",SqlDbType.Int,o.StaleDays);
                Add(cmd,sql,"@MinCount",SqlDbType.Int,o.MinCount);
                // Dates are bound as fixed-length char(10) and compared as strings in SQL, so they
                // must match the stored format exactly. A null date binds as DBNull, and any
                // comparison with it matches no rows.
                Add(cmd,sql,"@ReferenceDate",SqlDbType.Char,10,referenceDate);
                Add(cmd,sql,"@FromDate",SqlDbType.Char,10,fromDate);
                Add(cmd,sql,"@StaleDate",SqlDbType.Char,10,staleDate);
                AddDecimal(cmd,sql,"@MinimumAmount",o.MinimumAmount);
                AddDecimal(cmd,sql,"@QuantityVariancePercent",o.QuantityVariancePercent);
                AddDecimal(cmd,sql,"@MaterialVariancePercent",o.MaterialVariancePercent);
                AddDecimal(cmd,sql,"@WastePercent",o.WastePercent);
                AddDecimal(cmd,sql,"@WasteAnomalyMultiplier",o.WasteAnomalyMultiplier);
                AddDecimal(cmd,sql,"@CostVariancePercent",o.CostVariancePercent);
                AddDecimal(cmd,sql,"@LaborVariancePercent",o.LaborVariancePercent);
                AddDecimal(cmd,sql,"@OverheadVariancePercent",o.OverheadVariancePercent);
                AddDecimal(cmd,sql,"@EfficiencyPercent",o.EfficiencyPercent);
                AddDecimal(cmd,sql,"@YieldPercent",o.YieldPercent);
                AddDecimal(cmd,sql,"@BottleneckPercent",o.BottleneckPercent);
                AddDecimal(cmd,sql,"@MaterialSafetyPercent",o.MaterialSafetyPercent);
                // Opens the connection only after all parameters are bound, so argument errors
                // above never open a connection.
                connection.Open();
                // SequentialAccess requires the columns to be read in increasing index order. The
                // initializer below reads 0 through 21 once each, and reordering those reads would
                // throw.
                using (SqlDataReader rd=cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while(rd.Read())
                    {
                        // Columns are mapped by position only, so every query must keep this
                        // column order and count.
                        list.Add(new ProductionAlertItem
                        {
                            EntityGuid=ToGuid(rd,0),EntityId=ToString(rd,1),Number=ToString(rd,2),Date=ToString(rd,3),
                            ProductId=ToGuid(rd,4),ProductCode=ToString(rd,5),ProductName=ToString(rd,6),FormulaCode=ToString(rd,7),FormulaName=ToString(rd,8),
                            PlannedQuantity=ToDecimal(rd,9),ActualQuantity=ToDecimal(rd,10),VarianceQuantity=ToDecimal(rd,11),
                            StandardCost=ToDecimal(rd,12),ActualCost=ToDecimal(rd,13),VarianceCost=ToDecimal(rd,14),MetricValue=ToDecimal(rd,15),
                            Count1=ToInt(rd,16),Days1=ToInt(rd,17),Status=ToString(rd,18),Description=ToString(rd,19),Extra1=ToString(rd,20),Extra2=ToString(rd,21)
                        });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The presence test is a case-insensitive substring search, so a name that is the prefix
        /// of a longer name in the text would also match. A null value is sent as DBNull.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,object value)
        { if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return; cmd.Parameters.Add(name,type).Value=value ?? DBNull.Value; }
        /// <summary>
        /// Sized overload, used for the char(10) date parameters.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,int size,object value)
        { if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return; cmd.Parameters.Add(name,type,size).Value=value ?? DBNull.Value; }
        /// <summary>
        /// Sends values as decimal(28,8), the same type the waste anomaly average is converted to.
        /// Values are bound as given, with no range check.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd,string sql,string name,decimal value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            SqlParameter p=cmd.Parameters.Add(name,SqlDbType.Decimal);
            p.Precision=28; p.Scale=8;
            p.Value=value;
        }
        /// <summary>
        /// Accepts a native Guid, or otherwise parses the value's string form. NULL and unparsable
        /// values both become Guid.Empty.
        /// </summary>
        private static Guid ToGuid(IDataRecord rd,int i){ if(rd.IsDBNull(i)) return Guid.Empty; object o=rd.GetValue(i); if(o is Guid){return (Guid)o;} Guid g; return Guid.TryParse(Convert.ToString(o),out g)?g:Guid.Empty;}
        /// <summary>
        /// Trims the text, so char padding from fixed-length columns is removed; NULL stays null
        /// rather than becoming an empty string.
        /// </summary>
        private static string ToString(IDataRecord rd,int i){ return rd.IsDBNull(i)?null:Convert.ToString(rd.GetValue(i)).Trim();}
        /// <summary>
        /// NULL becomes 0; numeric types are converted by Convert.ToDecimal.
        /// </summary>
        private static decimal ToDecimal(IDataRecord rd,int i){ return rd.IsDBNull(i)?0m:Convert.ToDecimal(rd.GetValue(i));}
        /// <summary>
        /// NULL becomes 0; a value outside the int range makes Convert.ToInt32 throw
        /// OverflowException.
        /// </summary>
        private static int ToInt(IDataRecord rd,int i){ return rd.IsDBNull(i)?0:Convert.ToInt32(rd.GetValue(i));}

        private static readonly string SqlProductionCost = @"
;WITH C AS
(
 SELECT p.GProductionId,
        SUM(ISNULL(pi.Amount,0)*ISNULL(pi.UnitPrice,0)) MaterialCost,
        0 ServiceCost,
        0 OverheadCost
 FROM dbo.Production p WITH (NOLOCK)
 LEFT JOIN dbo.ProductionIngredients pi WITH (NOLOCK) ON pi.GProductionId=p.GProductionId
 WHERE p.FinancialYear=@FinancialYear
 GROUP BY p.GProductionId
),
S AS
(
 SELECT GProductionId,SUM(ISNULL(Quantity,0)*ISNULL(UnitPrice,0)) ServiceCost
 FROM dbo.ProductionService WITH (NOLOCK) GROUP BY GProductionId
),
O AS
(
 SELECT GProductionId,SUM(ISNULL(Price,0)) OverheadCost
 FROM dbo.ProductionOtherCost WITH (NOLOCK) GROUP BY GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 (ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount),
 ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0),
 (ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))-
 ((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount)),
 CASE WHEN ISNULL(p.RealAmount,0)>0 THEN
   (ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))/NULLIF(p.RealAmount,0)
   ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),
 N'مواد='+CONVERT(nvarchar(50),ISNULL(c.MaterialCost,0))+N' | خدمات='+CONVERT(nvarchar(50),ISNULL(s.ServiceCost,0)),
 N'سربار='+CONVERT(nvarchar(50),ISNULL(o.OverheadCost,0))
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN C c ON c.GProductionId=p.GProductionId
LEFT JOIN S s ON s.GProductionId=p.GProductionId
LEFT JOIN O o ON o.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND (ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))>=@MinimumAmount
ORDER BY 13 DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlStandardActualCost = @"
;WITH C AS
(
 SELECT p.GProductionId,
        SUM(ISNULL(pi.Amount,0)*ISNULL(pi.UnitPrice,0)) MaterialCost,
        0 ServiceCost,
        0 OverheadCost
 FROM dbo.Production p WITH (NOLOCK)
 LEFT JOIN dbo.ProductionIngredients pi WITH (NOLOCK) ON pi.GProductionId=p.GProductionId
 WHERE p.FinancialYear=@FinancialYear
 GROUP BY p.GProductionId
),
S AS
(
 SELECT GProductionId,SUM(ISNULL(Quantity,0)*ISNULL(UnitPrice,0)) ServiceCost
 FROM dbo.ProductionService WITH (NOLOCK) GROUP BY GProductionId
),
O AS
(
 SELECT GProductionId,SUM(ISNULL(Price,0)) OverheadCost
 FROM dbo.ProductionOtherCost WITH (NOLOCK) GROUP BY GProductionId
)
SELECT TOP (@MaxRows)
 p.GProductionId,CONVERT(nvarchar(50),p.ProductionId),p.ProductionNo,dbo.DateMDToSHD(p.ProductionDate),
 p.GProductId,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(f.FormulaCode,N''),ISNULL(f.FormulaName,N''),
 ISNULL(p.Amount,0),ISNULL(p.RealAmount,0),ISNULL(p.RealAmount,0)-ISNULL(p.Amount,0),
 (ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount),
 ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0),
 (ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))-
 ((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount)),
 CASE WHEN (ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount)>0
 THEN ABS((ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))-
 ((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0)
 ELSE 0 END,
 1,0,CONVERT(nvarchar(20),p.StatusCode),ISNULL(p.pDesc,N''),N'بهای استاندارد از Formula',N'بهای واقعی از مواد+خدمات+سربار'
FROM dbo.Production p WITH (NOLOCK)
LEFT JOIN C c ON c.GProductionId=p.GProductionId
LEFT JOIN S s ON s.GProductionId=p.GProductionId
LEFT JOIN O o ON o.GProductionId=p.GProductionId
LEFT JOIN dbo.Formula f WITH (NOLOCK) ON f.GFormulaId=p.GFormulaId
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=p.GProductId
WHERE p.FinancialYear=@FinancialYear AND dbo.DateMDToSHD(p.ProductionDate)>=@FromDate
 AND (ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))>0
 AND ABS((ISNULL(c.MaterialCost,0)+ISNULL(s.ServiceCost,0)+ISNULL(o.OverheadCost,0))-
 ((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount)))*100.0/
 NULLIF((ISNULL(f.EstMavadCost,0)+ISNULL(f.EstDastmozd,0)+ISNULL(f.EstSarbar,0))*ISNULL(NULLIF(p.RealAmount,0),p.Amount),0)>=@CostVariancePercent
ORDER BY 15 DESC
OPTION (MAXDOP 1);";


    }
}
