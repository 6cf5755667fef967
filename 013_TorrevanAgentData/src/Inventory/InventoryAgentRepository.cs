/*
 * Runs one of twenty-two fixed, read-only SQL Server queries over a stock database and turns each
 * result row into an InventoryAlertItem. GetAlerts checks its inputs, clamps the row limit and
 * picks the query text by the trimmed, upper-cased agent code. Query then opens a connection for
 * the named database, binds only the parameters whose names occur in that text, and reads every
 * row by column position. Because of that positional mapping, every query returns the same
 * twenty-two columns in the same order, and fills the slots it does not use with zeros, empty
 * strings or NULL. Dates travel as ten-character strings and the queries compare them as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Inventory
{
    /// <summary>
    /// Holds no state besides the injected factory; each GetAlerts call builds its own connection,
    /// command and result list.
    /// </summary>
    public sealed class InventoryAgentRepository:IInventoryAgentRepository
    {
        /// <summary>
        /// Root connection factory; Query asks it for a database-specific factory on every call.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        private const string SqlLowStock = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),
 CASE WHEN @LowStockQuantity>0 THEN @LowStockQuantity ELSE ISNULL(ik.OrderPoint,0) END,
 0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 0,1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'نقطه سفارش: '+CONVERT(nvarchar(50),ISNULL(ik.OrderPoint,0)),N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(k.Active,1)=1
 AND ISNULL(ik.Amount,0)>0
 AND ISNULL(ik.Amount,0)<=CASE WHEN @LowStockQuantity>0 THEN @LowStockQuantity ELSE ISNULL(ik.OrderPoint,0) END
ORDER BY ISNULL(ik.Amount,0)
OPTION (MAXDOP 1);";

        /// <summary>
        /// Out of stock: active products whose balance for the year is exactly zero, or NULL, which
        /// ISNULL treats as zero. They are ordered by product code and carry a fixed note in column
        /// 20. The value column is 0 because there is nothing on hand.
        /// </summary>
        private const string SqlOutOfStock = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),ISNULL(ik.OrderPoint,0),0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),0,0,1,0,
 ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),N'موجودی صفر است',N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(k.Active,1)=1 AND ISNULL(ik.Amount,0)=0
ORDER BY k.KalaNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Negative stock: every balance below zero, with no filter on whether the product is
        /// active, and the most negative first. Column 15 holds the shortfall as a positive number,
        /// so Amount -8 yields 8 there and a negative value in column 14.
        /// </summary>
        private const string SqlNegativeStock = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),0,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ABS(ISNULL(ik.Amount,0)),1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'موجودی منفی',N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)<0
ORDER BY ik.Amount
OPTION (MAXDOP 1);";

        private const string SqlOverStock = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),
 CASE WHEN @OverStockQuantity>0 THEN @OverStockQuantity
      ELSE ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier END,
 0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)-CASE WHEN @OverStockQuantity>0 THEN @OverStockQuantity
      ELSE ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier END,
 1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'نقطه سفارش: '+CONVERT(nvarchar(50),ISNULL(ik.OrderPoint,0)),N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)>0
 AND ISNULL(ik.Amount,0)>CASE WHEN @OverStockQuantity>0 THEN @OverStockQuantity
      ELSE ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier END
 AND (CASE WHEN @OverStockQuantity>0 THEN @OverStockQuantity
      ELSE ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier END)>0
ORDER BY ISNULL(ik.Amount,0) DESC
OPTION (MAXDOP 1);";

        /// <summary>
        /// Reorder point: items that have a positive order point and a balance at or under it, with
        /// the largest gap first. For OrderPoint 10 and Amount 4, both the suggested quantity in
        /// column 12 and the metric in column 15 are 6. When Amount equals OrderPoint, both are 0
        /// and the row is still listed.
        /// </summary>
        private const string SqlReorderPoint = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),ISNULL(ik.OrderPoint,0),
 CASE WHEN ISNULL(ik.OrderPoint,0)>ISNULL(ik.Amount,0) THEN ISNULL(ik.OrderPoint,0)-ISNULL(ik.Amount,0) ELSE 0 END,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.OrderPoint,0)-ISNULL(ik.Amount,0),
 1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),N'رسیده به نقطه سفارش',N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.OrderPoint,0)>0
 AND ISNULL(ik.Amount,0)<=ISNULL(ik.OrderPoint,0)
ORDER BY (ISNULL(ik.OrderPoint,0)-ISNULL(ik.Amount,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlPurchaseRecommendation = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),ISNULL(ik.OrderPoint,0),
 CASE WHEN (ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier)-ISNULL(ik.Amount,0)>0
      THEN (ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier)-ISNULL(ik.Amount,0) ELSE 0 END,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 0,1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'موجودی هدف = نقطه سفارش × ضریب هدف',N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.OrderPoint,0)>0
 AND ISNULL(ik.Amount,0)<=ISNULL(ik.OrderPoint,0)
ORDER BY ((ISNULL(ik.OrderPoint,0)*@OrderPointMultiplier)-ISNULL(ik.Amount,0)) DESC
OPTION (MAXDOP 1);";

        private const string MovementCte = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)";

        private static readonly string SqlSlowMoving = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, A AS
(
 SELECT GInvID,GKalaID,MAX(Dte) LastMoveDate,
        SUM(CASE WHEN Dte>=@FromDate THEN Qty ELSE 0 END) MoveQty,
        SUM(CASE WHEN Dte>=@FromDate THEN 1 ELSE 0 END) MoveCount
 FROM M GROUP BY GInvID,GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,ISNULL(a.LastMoveDate,N''),
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),@SlowMovingQuantity,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(a.MoveQty,0),ISNULL(a.MoveCount,0),@LookbackDays,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'گردش مقدار در دوره: '+CONVERT(nvarchar(50),ISNULL(a.MoveQty,0)),
 N'آخرین گردش: '+ISNULL(a.LastMoveDate,N'')
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN A a ON a.GInvID=ik.GInvID AND a.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)>0
 AND ISNULL(a.MoveQty,0)<=@SlowMovingQuantity
ORDER BY ISNULL(a.MoveQty,0),ISNULL(ik.Amount,0) DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlDeadStock = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, A AS
(
 SELECT GInvID,GKalaID,MAX(Dte) LastMoveDate FROM M GROUP BY GInvID,GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,ISNULL(a.LastMoveDate,N''),
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),0,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 0,0,@StaleDays,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 CASE WHEN a.LastMoveDate IS NULL THEN N'هیچ گردش ثبت‌شده‌ای ندارد' ELSE N'آخرین گردش: '+a.LastMoveDate END,N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN A a ON a.GInvID=ik.GInvID AND a.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)>0
 AND (a.LastMoveDate IS NULL OR a.LastMoveDate<=@StaleDate)
ORDER BY ISNULL(a.LastMoveDate,N''),ISNULL(ik.Amount,0) DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlFastMoving = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, A AS
(
 SELECT GInvID,GKalaID,MAX(Dte) LastMoveDate,SUM(Qty) MoveQty,COUNT(*) MoveCount
 FROM M WHERE Dte>=@FromDate GROUP BY GInvID,GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,ISNULL(a.LastMoveDate,N''),
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),@FastMovingQuantity,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(a.MoveQty,0),ISNULL(a.MoveCount,0),@LookbackDays,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'گردش مقدار: '+CONVERT(nvarchar(50),ISNULL(a.MoveQty,0)),N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
INNER JOIN A a ON a.GInvID=ik.GInvID AND a.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear
 AND a.MoveQty>=@FastMovingQuantity AND a.MoveCount>=@MinMovementCount
ORDER BY a.MoveQty DESC
OPTION (MAXDOP 1);";

        private const string SqlAging = @"
;WITH R AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,MAX(rs.ReceiptStockDate) LastReceiptDate
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 GROUP BY ri.GInvId,ri.GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,ISNULL(r.LastReceiptDate,N''),
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),0,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 0,1,@AgingDays,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 CASE WHEN r.LastReceiptDate IS NULL THEN N'رسید ورودی یافت نشد' ELSE N'آخرین رسید: '+r.LastReceiptDate END,N''
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN R r ON r.GInvID=ik.GInvID AND r.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)>0
 AND (r.LastReceiptDate IS NULL OR r.LastReceiptDate<=@StaleDate)
ORDER BY ISNULL(r.LastReceiptDate,N''),ISNULL(ik.Amount,0) DESC
OPTION (MAXDOP 1);";

        private const string SqlDiscrepancy = @"
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),ISNULL(ik.StockAmount,0),0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ABS(ISNULL(ik.Amount,0)-ISNULL(ik.StockAmount,0)),1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'Amount='+CONVERT(nvarchar(50),ISNULL(ik.Amount,0)),
 N'StockAmount='+CONVERT(nvarchar(50),ISNULL(ik.StockAmount,0))
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear
 AND ABS(ISNULL(ik.Amount,0)-ISNULL(ik.StockAmount,0))>@DiscrepancyTolerance
ORDER BY ABS(ISNULL(ik.Amount,0)-ISNULL(ik.StockAmount,0)) DESC
OPTION (MAXDOP 1);";

        private const string SqlTransferDelay = @"
SELECT TOP (@MaxRows)
 os.GOrderStockID,CONVERT(nvarchar(50),os.OrderStockID),os.OrderStockNo,os.OrderStockDate,
 os.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.Qty,0),0,0,0,0,0,ISNULL(x.LineCount,0),@DelayDays,
 CONVERT(nvarchar(20),ISNULL(os.FinalStatusCode,0)),ISNULL(os.OrderStockDesc,N''),
 N'انتقال: '+CONVERT(nvarchar(36),os.GOrderTransfersID),
 N'برای این انتقال رسید مقصد ثبت نشده است'
FROM dbo.tblOrderStock os WITH (NOLOCK)
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=os.GInvID
OUTER APPLY
(
 SELECT SUM(ISNULL(oi.Quantityv1,0)) Qty,COUNT(*) LineCount
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 WHERE oi.GOrderStockID=os.GOrderStockID
) x
WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
 AND os.GOrderTransfersID IS NOT NULL AND os.OrderStockDate<=@StaleDate
 AND NOT EXISTS
 (
   SELECT 1 FROM dbo.tblReceiptStock rs WITH (NOLOCK)
   WHERE rs.GTransferId=os.GOrderTransfersID AND rs.DeletedBy IS NULL
 )
ORDER BY os.OrderStockDate,os.OrderStockNo
OPTION (MAXDOP 1);";

        private const string SqlReceiptDelay = @"
SELECT TOP (@MaxRows)
 rs.GReceiptStockID,CONVERT(nvarchar(50),rs.ReceiptStockID),rs.ReceiptStockNo,rs.ReceiptStockDate,
 rs.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.Qty,0),0,0,0,ISNULL(x.ValueAmount,0),0,ISNULL(x.LineCount,0),@DelayDays,
 CONVERT(nvarchar(20),ISNULL(rs.FinalStatusCode,0)),ISNULL(rs.ReceiptStockDesc,N''),
 N'OkDate: '+ISNULL(rs.OkDate,N''),N'رسید قدیمی و نهایی‌نشده'
FROM dbo.tblReceiptStock rs WITH (NOLOCK)
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=rs.GInvID
OUTER APPLY
(
 SELECT SUM(ISNULL(ri.Quantityv1,0)) Qty,
        SUM(ISNULL(ri.Quantityv1,0)*ISNULL(ri.UnitPrice,0)) ValueAmount,
        COUNT(*) LineCount
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 WHERE ri.GReceiptStockID=rs.GReceiptStockID
) x
WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 AND rs.ReceiptStockDate<=@StaleDate
 AND (ISNULL(rs.OkDate,N'')='' OR ISNULL(rs.FinalStatusCode,0)=0)
ORDER BY rs.ReceiptStockDate,rs.ReceiptStockNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Issue delay: applies the same rule as the receipt-delay query to issue documents, with
        /// the same column layout, and reads from the order-stock tables.
        /// </summary>
        private const string SqlIssueDelay = @"
SELECT TOP (@MaxRows)
 os.GOrderStockID,CONVERT(nvarchar(50),os.OrderStockID),os.OrderStockNo,os.OrderStockDate,
 os.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',
 ISNULL(x.Qty,0),0,0,0,ISNULL(x.ValueAmount,0),0,ISNULL(x.LineCount,0),@DelayDays,
 CONVERT(nvarchar(20),ISNULL(os.FinalStatusCode,0)),ISNULL(os.OrderStockDesc,N''),
 N'OkDate: '+ISNULL(os.OkDate,N''),N'حواله قدیمی و نهایی‌نشده'
FROM dbo.tblOrderStock os WITH (NOLOCK)
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=os.GInvID
OUTER APPLY
(
 SELECT SUM(ISNULL(oi.Quantityv1,0)) Qty,
        SUM(ISNULL(oi.Quantityv1,0)*ISNULL(oi.UnitPrice,0)) ValueAmount,
        COUNT(*) LineCount
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 WHERE oi.GOrderStockID=os.GOrderStockID
) x
WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
 AND os.OrderStockDate<=@StaleDate
 AND (ISNULL(os.OkDate,N'')='' OR ISNULL(os.FinalStatusCode,0)=0)
ORDER BY os.OrderStockDate,os.OrderStockNo
OPTION (MAXDOP 1);";

        private const string SqlValueAnomaly = @"
;WITH V AS
(
 SELECT ik.GInvKalaId,ik.InvKalaId,ik.GInvID,ik.GKalaID,ik.Amount,ik.OrderPoint,
   ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0) UnitPrice,
   ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0) StockValue
 FROM dbo.tblInvKala ik WITH (NOLOCK)
 WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)<>0
),
A AS
(
 SELECT AVG(CONVERT(decimal(28,6),ABS(StockValue))) AvgValue FROM V WHERE ABS(StockValue)>=@MinimumValue
)
SELECT TOP (@MaxRows)
 v.GInvKalaId,CONVERT(nvarchar(50),v.InvKalaId),k.KalaNo,N'',
 v.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 v.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 v.Amount,v.OrderPoint,0,v.UnitPrice,v.StockValue,
 CASE WHEN a.AvgValue>0 THEN ABS(v.StockValue)/a.AvgValue ELSE 0 END,
 1,0,ISNULL(k.KalaStatus,N''),ISNULL(k.KalaDesc,N''),
 N'میانگین ارزش اقلام: '+CONVERT(nvarchar(50),ISNULL(a.AvgValue,0)),
 N'ضریب ارزش: '+CONVERT(nvarchar(50),CASE WHEN a.AvgValue>0 THEN ABS(v.StockValue)/a.AvgValue ELSE 0 END)
FROM V v CROSS JOIN A a
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=v.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=v.GInvID
WHERE ABS(v.StockValue)>=@MinimumValue
 AND a.AvgValue>0 AND ABS(v.StockValue)>=a.AvgValue*@MovementMultiplier
ORDER BY ABS(v.StockValue) DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlMovementAnomaly = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, S AS
(
 SELECT GKalaID,AVG(CONVERT(decimal(28,6),Qty)) AvgQty
 FROM M WHERE Dte>=@FromDate AND Qty>0 GROUP BY GKalaID
)
SELECT TOP (@MaxRows)
 CAST(NULL AS uniqueidentifier),
 ISNULL(CONVERT(nvarchar(50),m.GKalaID),N''),m.Kind,m.Dte,
 m.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 m.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 m.Qty,s.AvgQty,0,0,0,
 CASE WHEN s.AvgQty>0 THEN m.Qty/s.AvgQty ELSE 0 END,
 1,0,N'',N'',
 N'میانگین گردش: '+CONVERT(nvarchar(50),ISNULL(s.AvgQty,0)),
 N'نوع گردش: '+m.Kind
FROM M m
INNER JOIN S s ON s.GKalaID=m.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=m.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=m.GInvID
WHERE m.Dte>=@FromDate AND s.AvgQty>0 AND m.Qty>=s.AvgQty*@MovementMultiplier
ORDER BY (m.Qty/s.AvgQty) DESC,m.Dte DESC
OPTION (MAXDOP 1);";

        private const string SqlReceiptDuplicate = @"
;WITH R AS
(
 SELECT rs.GReceiptStockID,rs.ReceiptStockID,rs.ReceiptStockNo,rs.ReceiptStockDate,rs.GInvID,rs.GCustID,
        SUM(ISNULL(ri.Quantityv1,0)) Qty,
        SUM(ISNULL(ri.Quantityv1,0)*ISNULL(ri.UnitPrice,0)) Amount,
        COUNT(*) LineCount
 FROM dbo.tblReceiptStock rs WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStockItem ri WITH (NOLOCK) ON ri.GReceiptStockID=rs.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL AND rs.ReceiptStockDate>=@FromDate
 GROUP BY rs.GReceiptStockID,rs.ReceiptStockID,rs.ReceiptStockNo,rs.ReceiptStockDate,rs.GInvID,rs.GCustID
),
D AS
(
 SELECT ReceiptStockDate,GInvID,GCustID,Qty,Amount,LineCount,COUNT(*) Cnt
 FROM R GROUP BY ReceiptStockDate,GInvID,GCustID,Qty,Amount,LineCount HAVING COUNT(*)>1
)
SELECT TOP (@MaxRows)
 r.GReceiptStockID,CONVERT(nvarchar(50),r.ReceiptStockID),r.ReceiptStockNo,r.ReceiptStockDate,
 r.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',r.Qty,0,0,0,r.Amount,0,d.Cnt,0,N'',N'',
 N'تعداد رسید مشابه: '+CONVERT(nvarchar(20),d.Cnt),N''
FROM R r
INNER JOIN D d ON d.ReceiptStockDate=r.ReceiptStockDate
 AND ((d.GInvID=r.GInvID) OR (d.GInvID IS NULL AND r.GInvID IS NULL))
 AND ((d.GCustID=r.GCustID) OR (d.GCustID IS NULL AND r.GCustID IS NULL))
 AND d.Qty=r.Qty AND d.Amount=r.Amount AND d.LineCount=r.LineCount
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=r.GInvID
ORDER BY d.Cnt DESC,r.ReceiptStockDate DESC,r.ReceiptStockNo
OPTION (MAXDOP 1);";

        /// <summary>
        /// Issue duplicate: builds the same signature as the receipt-duplicate query for issue
        /// documents, using GTafzilID in place of the customer and matching NULLs the same way.
        /// </summary>
        private const string SqlIssueDuplicate = @"
;WITH R AS
(
 SELECT os.GOrderStockID,os.OrderStockID,os.OrderStockNo,os.OrderStockDate,os.GInvID,os.GTafzilID,
        SUM(ISNULL(oi.Quantityv1,0)) Qty,
        SUM(ISNULL(oi.Quantityv1,0)*ISNULL(oi.UnitPrice,0)) Amount,
        COUNT(*) LineCount
 FROM dbo.tblOrderStock os WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStockItems oi WITH (NOLOCK) ON oi.GOrderStockID=os.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL AND os.OrderStockDate>=@FromDate
 GROUP BY os.GOrderStockID,os.OrderStockID,os.OrderStockNo,os.OrderStockDate,os.GInvID,os.GTafzilID
),
D AS
(
 SELECT OrderStockDate,GInvID,GTafzilID,Qty,Amount,LineCount,COUNT(*) Cnt
 FROM R GROUP BY OrderStockDate,GInvID,GTafzilID,Qty,Amount,LineCount HAVING COUNT(*)>1
)
SELECT TOP (@MaxRows)
 r.GOrderStockID,CONVERT(nvarchar(50),r.OrderStockID),r.OrderStockNo,r.OrderStockDate,
 r.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 CAST(NULL AS uniqueidentifier),N'',N'',r.Qty,0,0,0,r.Amount,0,d.Cnt,0,N'',N'',
 N'تعداد حواله مشابه: '+CONVERT(nvarchar(20),d.Cnt),N''
FROM R r
INNER JOIN D d ON d.OrderStockDate=r.OrderStockDate
 AND ((d.GInvID=r.GInvID) OR (d.GInvID IS NULL AND r.GInvID IS NULL))
 AND ((d.GTafzilID=r.GTafzilID) OR (d.GTafzilID IS NULL AND r.GTafzilID IS NULL))
 AND d.Qty=r.Qty AND d.Amount=r.Amount AND d.LineCount=r.LineCount
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=r.GInvID
ORDER BY d.Cnt DESC,r.OrderStockDate DESC,r.OrderStockNo
OPTION (MAXDOP 1);";

        private static readonly string SqlAbc = @"
;WITH V AS
(
 SELECT ik.GInvKalaId,ik.InvKalaId,ik.GInvID,ik.GKalaID,ik.Amount,ik.OrderPoint,
        ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0) UnitPrice,
        ABS(ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0)) StockValue
 FROM dbo.tblInvKala ik WITH (NOLOCK)
 WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)<>0
),
R AS
(
 SELECT *,SUM(StockValue) OVER() TotalValue,
        SUM(StockValue) OVER(ORDER BY StockValue DESC,InvKalaId ROWS UNBOUNDED PRECEDING) CumValue
 FROM V
)
SELECT TOP (@MaxRows)
 r.GInvKalaId,CONVERT(nvarchar(50),r.InvKalaId),k.KalaNo,N'',
 r.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 r.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 r.Amount,r.OrderPoint,0,r.UnitPrice,r.StockValue,
 CASE WHEN r.TotalValue>0 THEN r.CumValue*100.0/r.TotalValue ELSE 0 END,
 1,0,
 CASE WHEN r.TotalValue<=0 THEN N'C'
      WHEN r.CumValue*100.0/r.TotalValue<=@AbcAPercent THEN N'A'
      WHEN r.CumValue*100.0/r.TotalValue<=@AbcBPercent THEN N'B' ELSE N'C' END,
 ISNULL(k.KalaDesc,N''),
 N'درصد تجمعی ارزش: '+CONVERT(nvarchar(50),CASE WHEN r.TotalValue>0 THEN r.CumValue*100.0/r.TotalValue ELSE 0 END),
 N'ارزش کل: '+CONVERT(nvarchar(50),r.TotalValue)
FROM R r
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=r.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=r.GInvID
ORDER BY r.StockValue DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlXyz = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, D AS
(
 SELECT GInvID,GKalaID,Dte,SUM(Qty) Qty FROM M WHERE Dte>=@FromDate GROUP BY GInvID,GKalaID,Dte
),
S AS
(
 SELECT GInvID,GKalaID,AVG(CONVERT(decimal(28,6),Qty)) AvgQty,STDEV(CONVERT(float,Qty)) SdQty,COUNT(*) Cnt
 FROM D GROUP BY GInvID,GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),0,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 CASE WHEN ISNULL(s.AvgQty,0)>0 THEN ISNULL(s.SdQty,0)*100.0/s.AvgQty ELSE 999 END,
 ISNULL(s.Cnt,0),@LookbackDays,
 CASE WHEN ISNULL(s.AvgQty,0)<=0 THEN N'Z'
      WHEN ISNULL(s.SdQty,0)*100.0/s.AvgQty<=@XyzXPercent THEN N'X'
      WHEN ISNULL(s.SdQty,0)*100.0/s.AvgQty<=@XyzYPercent THEN N'Y' ELSE N'Z' END,
 ISNULL(k.KalaDesc,N''),
 N'میانگین مقدار گردش: '+CONVERT(nvarchar(50),ISNULL(s.AvgQty,0)),
 N'انحراف معیار: '+CONVERT(nvarchar(50),ISNULL(s.SdQty,0))
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN S s ON s.GInvID=ik.GInvID AND s.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear
ORDER BY CASE WHEN ISNULL(s.AvgQty,0)>0 THEN ISNULL(s.SdQty,0)*100.0/s.AvgQty ELSE 999 END DESC
OPTION (MAXDOP 1);";

        private const string SqlExpiration = @"
;WITH B AS
(
 SELECT ks.GKalaSerialID,ks.GKalaID,ks.SerialNo,ks.ExpDate,
        SUM(ISNULL(s.Varede,0)-ISNULL(s.Sadere,0)) BalanceQty,
        MAX(s.GInvID) GInvID
 FROM dbo.KalaSerial ks WITH (NOLOCK)
 LEFT JOIN dbo.Serial s WITH (NOLOCK) ON s.GKalaSerialId=ks.GKalaSerialID AND s.FinancialYear=@FinancialYear
 WHERE NULLIF(ks.ExpDate,N'') IS NOT NULL
 GROUP BY ks.GKalaSerialID,ks.GKalaID,ks.SerialNo,ks.ExpDate
)
SELECT TOP (@MaxRows)
 b.GKalaSerialID,CONVERT(nvarchar(50),b.GKalaSerialID),b.SerialNo,b.ExpDate,
 b.GInvID,ISNULL(i.InvCode,N''),ISNULL(i.InvName,N''),
 b.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(b.BalanceQty,0),0,0,0,0,0,1,@ExpiryLeadDays,
 CASE WHEN b.ExpDate<@ReferenceDate THEN N'EXPIRED' ELSE N'EXPIRING' END,
 ISNULL(k.KalaDesc,N''),
 N'سریال/بچ: '+b.SerialNo,
 CASE WHEN b.ExpDate<@ReferenceDate THEN N'منقضی شده' ELSE N'نزدیک انقضا' END
FROM B b
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=b.GKalaID
LEFT JOIN dbo.tblInv i WITH (NOLOCK) ON i.GInvID=b.GInvID
WHERE ISNULL(b.BalanceQty,0)>0 AND b.ExpDate<=@ExpiryDate
ORDER BY b.ExpDate,ISNULL(b.BalanceQty,0) DESC
OPTION (MAXDOP 1);";

        private static readonly string SqlTurnover = @"
;WITH M AS
(
 SELECT ri.GInvId GInvID,ri.GKalaID,rs.ReceiptStockDate Dte,ABS(ISNULL(ri.Quantityv1,0)) Qty,N'R' Kind
 FROM dbo.tblReceiptStockItem ri WITH (NOLOCK)
 INNER JOIN dbo.tblReceiptStock rs WITH (NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID
 WHERE rs.FinancialYear=@FinancialYear AND rs.DeletedBy IS NULL
 UNION ALL
 SELECT COALESCE(oi.GInvId,os.GInvID),oi.GKalaID,os.OrderStockDate,ABS(ISNULL(oi.Quantityv1,0)),N'I'
 FROM dbo.tblOrderStockItems oi WITH (NOLOCK)
 INNER JOIN dbo.tblOrderStock os WITH (NOLOCK) ON os.GOrderStockID=oi.GOrderStockID
 WHERE os.FinancialYear=@FinancialYear AND os.DeletedBy IS NULL
)
, I AS
(
 SELECT GInvID,GKalaID,SUM(Qty) IssueQty
 FROM M WHERE Kind=N'I' AND Dte>=@FromDate GROUP BY GInvID,GKalaID
)
SELECT TOP (@MaxRows)
 ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),k.KalaNo,N'',
 ik.GInvID,ISNULL(v.InvCode,N''),ISNULL(v.InvName,N''),
 ik.GKalaID,ISNULL(k.KalaNo,N''),ISNULL(k.KalaName,N''),
 ISNULL(ik.Amount,0),0,0,
 ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0),
 CASE WHEN ISNULL(ik.Amount,0)>0 THEN ISNULL(i.IssueQty,0)/NULLIF(ik.Amount,0) ELSE 0 END,
 1,@LookbackDays,
 CASE WHEN ISNULL(ik.Amount,0)<=0 THEN N'N/A'
      WHEN ISNULL(i.IssueQty,0)/NULLIF(ik.Amount,0)<@TurnoverLow THEN N'LOW'
      WHEN ISNULL(i.IssueQty,0)/NULLIF(ik.Amount,0)>@TurnoverHigh THEN N'HIGH' ELSE N'NORMAL' END,
 ISNULL(k.KalaDesc,N''),
 N'مقدار خروج دوره: '+CONVERT(nvarchar(50),ISNULL(i.IssueQty,0)),
 N'نسبت گردش = خروج دوره / موجودی فعلی'
FROM dbo.tblInvKala ik WITH (NOLOCK)
LEFT JOIN I i ON i.GInvID=ik.GInvID AND i.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblKala k WITH (NOLOCK) ON k.GKalaID=ik.GKalaID
LEFT JOIN dbo.tblInv v WITH (NOLOCK) ON v.GInvID=ik.GInvID
WHERE ik.FinancialYear=@FinancialYear AND ISNULL(ik.Amount,0)>0
ORDER BY CASE WHEN ISNULL(ik.Amount,0)>0 THEN ISNULL(i.IssueQty,0)/NULLIF(ik.Amount,0) ELSE 0 END DESC
OPTION (MAXDOP 1);";

        public InventoryAgentRepository(SqlConnectionFactory rootFactory)
        {
            // Rejects a null factory at construction, so Query can use it without a check.
            _rootFactory=rootFactory??throw new ArgumentNullException(nameof(rootFactory));
        }

        /// <summary>
        /// Returns up to options.MaxRows alerts for one agent code against one database and
        /// financial year. The four date strings are passed through unchanged to whichever query
        /// uses them. An unknown code throws NotSupportedException before any connection is opened.
        /// </summary>
        public IReadOnlyList<InventoryAlertItem> GetAlerts(string databaseName,string agentCode,int financialYear,
            string referenceDate,string fromDate,string staleDate,string expiryDate,InventoryQueryOptions options)
        {
            // Both names must be non-blank: the code chooses the query, and the database name
            // picks the connection target.
            if (string.IsNullOrWhiteSpace(databaseName)) throw new ArgumentException("Database name is required.",nameof(databaseName));
            if (string.IsNullOrWhiteSpace(agentCode)) throw new ArgumentException("Agent code is required.",nameof(agentCode));
            // A null options argument falls back to a new default InventoryQueryOptions instance.
            options=options??new InventoryQueryOptions();
            // The clamp to the range 1 through 5000 is written back into the options object, so a
            // caller that passed its own instance sees the adjusted MaxRows afterwards. For
            // example, 0 becomes 1 and 20000 becomes 5000.
            if (options.MaxRows<1) options.MaxRows=1;
            if (options.MaxRows>5000) options.MaxRows=5000;
            string sql;
            // Matching ignores case and surrounding spaces, so " inventory.abc " selects the ABC
            // query. The untouched agentCode is still what Query receives.
            switch (agentCode.Trim().ToUpperInvariant())
            {
                case "INVENTORY.STOCK.LOW":sql=SqlLowStock;break;
                case "INVENTORY.STOCK.OUT":sql=SqlOutOfStock;break;
                case "INVENTORY.STOCK.NEGATIVE":sql=SqlNegativeStock;break;
                case "INVENTORY.STOCK.OVER":sql=SqlOverStock;break;
                case "INVENTORY.REORDER_POINT":sql=SqlReorderPoint;break;
                case "INVENTORY.PURCHASE.RECOMMENDATION":sql=SqlPurchaseRecommendation;break;
                case "INVENTORY.SLOW_MOVING":sql=SqlSlowMoving;break;
                case "INVENTORY.DEAD_STOCK":sql=SqlDeadStock;break;
                case "INVENTORY.FAST_MOVING":sql=SqlFastMoving;break;
                case "INVENTORY.AGING":sql=SqlAging;break;
                case "INVENTORY.DISCREPANCY":sql=SqlDiscrepancy;break;
                case "INVENTORY.TRANSFER.DELAY":sql=SqlTransferDelay;break;
                case "INVENTORY.RECEIPT.DELAY":sql=SqlReceiptDelay;break;
                case "INVENTORY.ISSUE.DELAY":sql=SqlIssueDelay;break;
                case "INVENTORY.VALUE.ANOMALY":sql=SqlValueAnomaly;break;
                case "INVENTORY.RECEIPT.DUPLICATE":sql=SqlReceiptDuplicate;break;
                case "INVENTORY.ISSUE.DUPLICATE":sql=SqlIssueDuplicate;break;
                case "INVENTORY.MOVEMENT.ANOMALY":sql=SqlMovementAnomaly;break;
                case "INVENTORY.ABC":sql=SqlAbc;break;
                case "INVENTORY.XYZ":sql=SqlXyz;break;
                case "INVENTORY.EXPIRATION":sql=SqlExpiration;break;
                case "INVENTORY.TURNOVER":sql=SqlTurnover;break;
                default:throw new NotSupportedException("Inventory agent is not implemented: "+agentCode);
            }
            // Passes the caller's original agentCode on, so its casing and spacing reach the
            // connection label built in Query.
            return Query(databaseName,agentCode,sql,financialYear,referenceDate,fromDate,staleDate,expiryDate,options);
        }

        /// <summary>
        /// Executes the chosen query and maps each row positionally into an InventoryAlertItem. The
        /// connection, command and reader are all disposed by the using blocks, even when an
        /// exception is thrown. Results are fully buffered into a list before returning.
        /// </summary>
        private IReadOnlyList<InventoryAlertItem> Query(string databaseName,string agentCode,string sql,int financialYear,
            string referenceDate,string fromDate,string staleDate,string expiryDate,InventoryQueryOptions o)
        {
            var output=new List<InventoryAlertItem>();
            // Derives a factory for the requested database and tags it with a label made from the
            // agent code.
            SqlConnectionFactory scoped=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/"+agentCode);
            using (SqlConnection cn=scoped.Create())
            using (SqlCommand cmd=new SqlCommand(sql,cn))
            {
                // Queries get 30 seconds before the command times out. Every known parameter is
                // offered to every query, but the helper methods bind only those whose names
                // appear in the SQL text.
                cmd.CommandTimeout=30;Add(cmd,sql,"@FinancialYear",SqlDbType.Int,financialYear);Add(cmd,sql,"@MaxRows",SqlDbType.Int,o.MaxRows);
                Add(cmd,sql,"@LookbackDays",SqlDbType.Int,o.LookbackDays);Add(cmd,sql,"@StaleDays",SqlDbType.Int,o.StaleDays);Add(cmd,sql,"@AgingDays",SqlDbType.Int,o.AgingDays);
                Add(cmd,sql,"@DelayDays",SqlDbType.Int,o.DelayDays);Add(cmd,sql,"@ExpiryLeadDays",SqlDbType.Int,o.ExpiryLeadDays);Add(cmd,sql,"@MinMovementCount",SqlDbType.Int,o.MinMovementCount);
                // Dates are bound as fixed ten-character strings, matching the textual date
                // comparisons inside the queries; a null date string is sent as DBNull.
                Add(cmd,sql,"@ReferenceDate",SqlDbType.Char,10,referenceDate);Add(cmd,sql,"@FromDate",SqlDbType.Char,10,fromDate);Add(cmd,sql,"@StaleDate",SqlDbType.Char,10,staleDate);Add(cmd,sql,"@ExpiryDate",SqlDbType.Char,10,expiryDate);
                // Thresholds and multipliers are bound as decimals, so fractional values such as a
                // multiplier of 1.5 reach SQL unchanged.
                AddDecimal(cmd,sql,"@LowStockQuantity",o.LowStockQuantity);AddDecimal(cmd,sql,"@OverStockQuantity",o.OverStockQuantity);AddDecimal(cmd,sql,"@OrderPointMultiplier",o.OrderPointMultiplier);
                AddDecimal(cmd,sql,"@SlowMovingQuantity",o.SlowMovingQuantity);AddDecimal(cmd,sql,"@FastMovingQuantity",o.FastMovingQuantity);AddDecimal(cmd,sql,"@MinimumValue",o.MinimumValue);
                AddDecimal(cmd,sql,"@DiscrepancyTolerance",o.DiscrepancyTolerance);AddDecimal(cmd,sql,"@MovementMultiplier",o.MovementMultiplier);
                AddDecimal(cmd,sql,"@AbcAPercent",o.AbcAPercent);AddDecimal(cmd,sql,"@AbcBPercent",o.AbcBPercent);AddDecimal(cmd,sql,"@XyzXPercent",o.XyzXPercent);AddDecimal(cmd,sql,"@XyzYPercent",o.XyzYPercent);
                AddDecimal(cmd,sql,"@TurnoverLow",o.TurnoverLow);AddDecimal(cmd,sql,"@TurnoverHigh",o.TurnoverHigh);
                // The connection opens only after all parameters are bound, so a failure while
                // building the command never opens it.
                cn.Open();
                // SequentialAccess requires columns to be read in increasing index order. The
                // initializer below reads indexes 0 through 21 strictly in order, so reordering
                // its assignments would make the reader throw.
                using (SqlDataReader rd=cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (rd.Read())
                    {
                        // The index-to-property map is the contract with all twenty-two queries;
                        // adding or moving a column means changing every query string to match.
                        output.Add(new InventoryAlertItem
                        {
                            EntityGuid=ToGuid(rd,0),EntityId=ToString(rd,1),Number=ToString(rd,2),Date=ToString(rd,3),
                            InventoryId=ToGuid(rd,4),InventoryCode=ToString(rd,5),InventoryName=ToString(rd,6),
                            ProductId=ToGuid(rd,7),ProductCode=ToString(rd,8),ProductName=ToString(rd,9),
                            CurrentQuantity=ToDecimal(rd,10),ThresholdQuantity=ToDecimal(rd,11),SuggestedQuantity=ToDecimal(rd,12),
                            UnitPrice=ToDecimal(rd,13),Value=ToDecimal(rd,14),MetricValue=ToDecimal(rd,15),
                            Count1=ToInt(rd,16),Days1=ToInt(rd,17),Status=ToString(rd,18),Description=ToString(rd,19),
                            Extra1=ToString(rd,20),Extra2=ToString(rd,21)
                        });
                    }
                }
            }
            // An empty list, never null, is returned when no rows match.
            return output;
        }

        /// <summary>
        /// Binds a parameter only if its name occurs in the SQL, found by a case-insensitive
        /// substring search. A null value is converted to DBNull so the provider accepts it.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,object value)
        {
            // Skipping absent names keeps each command limited to the parameters its own query
            // uses.
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            cmd.Parameters.Add(name,type).Value=value??DBNull.Value;
        }
        /// <summary>
        /// Sized variant of Add, used for the Char(10) date parameters; it performs the same
        /// presence check and the same null handling.
        /// </summary>
        private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,int size,object value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            cmd.Parameters.Add(name,type,size).Value=value??DBNull.Value;
        }
        /// <summary>
        /// Binds a decimal with precision 28 and scale 8 after the same presence check; values are
        /// non-nullable, so no DBNull case is needed.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd,string sql,string name,decimal value)
        {
            if (sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0) return;
            // Scale 8 keeps up to eight fractional digits, so 1.25 is sent exactly, while a value
            // with more decimals is fitted by the provider to that scale.
            var p=cmd.Parameters.Add(name,SqlDbType.Decimal);p.Precision=28;p.Scale=8;p.Value=value;
        }
        /// <summary>
        /// Reads a GUID column and returns Guid.Empty for NULL or for any value that does not
        /// parse, so callers never get an exception from this mapping.
        /// </summary>
        private static Guid ToGuid(IDataRecord rd,int i)
        {
            if (rd.IsDBNull(i)) return Guid.Empty;
            // Native uniqueidentifier values are returned directly; any other type is turned into
            // a string and parsed.
            object v=rd.GetValue(i);if (v is Guid) return (Guid)v;Guid g;return Guid.TryParse(Convert.ToString(v),out g)?g:Guid.Empty;
        }
        /// <summary>
        /// NULL maps to null rather than an empty string, and any other value is trimmed, which
        /// removes the padding of fixed-width char columns.
        /// </summary>
        private static string ToString(IDataRecord rd,int i){return rd.IsDBNull(i)?null:Convert.ToString(rd.GetValue(i)).Trim();}
        /// <summary>
        /// NULL maps to 0; Convert.ToDecimal also accepts the float results that some computed
        /// columns, such as the XYZ ratio, produce.
        /// </summary>
        private static decimal ToDecimal(IDataRecord rd,int i){return rd.IsDBNull(i)?0M:Convert.ToDecimal(rd.GetValue(i));}
        /// <summary>
        /// NULL maps to 0; Convert.ToInt32 throws if a value lies outside the Int32 range.
        /// </summary>
        private static int ToInt(IDataRecord rd,int i){return rd.IsDBNull(i)?0:Convert.ToInt32(rd.GetValue(i));}
    }
}
