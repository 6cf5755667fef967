/*
 * Runs one of a fixed set of management SQL reports against a chosen database and turns each
 * result row into a ControlAlertItem. GetAlerts clamps the row limit and picks a query text by the
 * upper-cased agent code. It then binds only the parameters whose names occur in that text and
 * reads the rows in order through ReadItem. Each query projects the same seventeen columns in the
 * same order, because ReadItem maps them by position: identity and label fields, then amount,
 * comparison amount, difference, percent, two counts, status and three text fields. Summary
 * queries yield one row with a null entity key, while the concentration queries yield one row per
 * customer or supplier above a threshold. The only state kept between calls is the injected
 * connection factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Data.Management
{
 /// <summary>Management metrics + alerts repository.</summary>
 public sealed class ManagementAgentRepository : IManagementAgentRepository
 {
  /// <summary>
  /// Root factory from which a per-database factory is derived on every GetAlerts call; it is set
  /// once in the constructor and never null afterwards.
  /// </summary>
  private readonly SqlConnectionFactory _rootFactory;
  private const string SalesAmountExpr="(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0))";
  /// <summary>
  /// One summary row for a single sale date. Revenue is quantity times unit price minus both
  /// discount columns; gross profit uses unit price minus LastBuyPrice; the cost slot is revenue
  /// minus profit. Example: quantity 10, price 50, last buy 30, discount 20 gives revenue 480,
  /// profit 180, cost 300 and margin 180*100/480 = 37.5. Cash plus active bank balances and
  /// customer debt are appended as text. CROSS JOIN of the single-row aggregates always yields
  /// exactly one row, with empty sums turned into 0 by ISNULL.
  /// </summary>
  private const string SqlCeoDaily="\n;WITH S AS\n(\n SELECT SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) Revenue,\n        SUM(ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) GrossProfit,\n        COUNT(DISTINCT sf.GSaleFactorMasterID) InvoiceCount\n FROM dbo.SaleFactorMaster sf WITH(NOLOCK)\n INNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\n WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate=@ReferenceDate\n  AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000'\n  AND ISNULL(sf.EbtalDate,'')=''\n),\nC AS(SELECT SUM(ISNULL(CurrentPrice,0)) CashAmount FROM dbo.Cash WITH(NOLOCK)),\nB AS(SELECT SUM(ISNULL(AccPrice,0)) BankAmount FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1),\nD AS(SELECT SUM(ISNULL(Debit,0)) CustomerDebt FROM dbo.tblCustomer WITH(NOLOCK) WHERE DeletedBy IS NULL)\nSELECT CAST(NULL AS uniqueidentifier),N'CEO_DAILY',N'CEO_DAILY',@ReferenceDate,N'گزارش روزانه مدیرعامل',N'',N'MANAGEMENT',\n ISNULL(S.Revenue,0),ISNULL(S.GrossProfit,0),ISNULL(S.Revenue,0)-ISNULL(S.GrossProfit,0),\n CASE WHEN ISNULL(S.Revenue,0)<>0 THEN ISNULL(S.GrossProfit,0)*100.0/S.Revenue ELSE 0 END,\n ISNULL(S.InvoiceCount,0),0,N'',N'خلاصه فروش، سود ناخالص تقریبی و نقدینگی روز',\n N'نقد و بانک: '+CONVERT(nvarchar(50),ISNULL(C.CashAmount,0)+ISNULL(B.BankAmount,0)),\n N'مطالبات مشتریان: '+CONVERT(nvarchar(50),ISNULL(D.CustomerDebt,0))\nFROM S CROSS JOIN C CROSS JOIN B CROSS JOIN D OPTION(MAXDOP 1);";
  /// <summary>
  /// One row whose numeric slots hold liquidity (cash plus active bank accounts), receivables and
  /// inventory value, so here CompareAmount and Difference carry receivable and inventory rather
  /// than a comparison. Inventory prices each item by the first nonzero of AveragePrice, Price and
  /// UnitPrice, else 0; for example AveragePrice 0 and Price 12 with Amount 5 adds 60.
  /// </summary>
  private const string SqlCfoDaily="\n;WITH A AS(\n SELECT SUM(ISNULL(CurrentPrice,0)) CashAmount FROM dbo.Cash WITH(NOLOCK)\n),B AS(\n SELECT SUM(ISNULL(AccPrice,0)) BankAmount FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1\n),C AS(\n SELECT SUM(ISNULL(Debit,0)) Receivable FROM dbo.tblCustomer WITH(NOLOCK) WHERE DeletedBy IS NULL\n),I AS(\n SELECT SUM(ISNULL(ik.Amount,0)*ISNULL(NULLIF(ik.AveragePrice,0),NULLIF(ik.Price,0),NULLIF(ik.UnitPrice,0),0)) InventoryValue\n FROM dbo.tblInvKala ik WITH(NOLOCK) WHERE ik.FinancialYear=@FinancialYear\n)\nSELECT CAST(NULL AS uniqueidentifier),N'CFO_DAILY',N'CFO_DAILY',@ReferenceDate,N'گزارش روزانه مدیر مالی',N'',N'MANAGEMENT',\n ISNULL(A.CashAmount,0)+ISNULL(B.BankAmount,0),ISNULL(C.Receivable,0),ISNULL(I.InventoryValue,0),0,0,0,N'',\n N'تصویر روزانه نقدینگی، مطالبات و موجودی',\n N'نقد و بانک',N'مطالبات و ارزش موجودی'\nFROM A CROSS JOIN B CROSS JOIN C CROSS JOIN I OPTION(MAXDOP 1);";
  /// <summary>
  /// Compares sales from CurrentFromDate onward with sales between PreviousFromDate and
  /// PreviousToDate inclusive. The WHERE clause starts at PreviousFromDate, so both windows come
  /// from one scan. Dates are compared as strings, so ordering holds only when the parameters use
  /// the same fixed-width, year-first layout as the stored columns. Percent example: current 1200,
  /// previous 1000 gives (1200-1000)*100/1000 = 20; a zero previous total yields 0 instead of
  /// dividing.
  /// </summary>
  private const string SqlWeekly="\nSELECT CAST(NULL AS uniqueidentifier),N'WEEKLY',N'WEEKLY',@ReferenceDate,N'گزارش هفتگی مدیریت',N'',N'MANAGEMENT',\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n 0,\n CASE WHEN SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END)<>0\n THEN (SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END)-\n       SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END))*100.0/\n       NULLIF(SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),0)\n ELSE 0 END,\n COUNT(DISTINCT CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN sf.GSaleFactorMasterID END),0,N'',N'خلاصه هفتگی فروش و تغییر نسبت به دوره قبل',N'',N''\nFROM dbo.SaleFactorMaster sf WITH(NOLOCK)\nINNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\nWHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@PreviousFromDate\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\nOPTION(MAXDOP 1);";
  /// <summary>
  /// Monthly totals from CurrentFromDate onward: sales after discounts, cost at LastBuyPrice, and
  /// gross profit. The margin percent divides profit by gross sales before discounts, so quantity
  /// 10, price 50, last buy 30, discount 20 gives profit 180 over 500, which is 36, not 180 over
  /// 480.
  /// </summary>
  private const string SqlMonthly="\nSELECT CAST(NULL AS uniqueidentifier),N'MONTHLY',N'MONTHLY',@ReferenceDate,N'گزارش ماهانه مالی',N'',N'MANAGEMENT',\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.LastBuyPrice,0) ELSE 0 END),\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n CASE WHEN SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0) ELSE 0 END)<>0\n THEN SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END)*100.0/\n NULLIF(SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0) ELSE 0 END),0) ELSE 0 END,\n COUNT(DISTINCT CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN sf.GSaleFactorMasterID END),0,N'',N'فروش، بهای مبنا و سود ناخالص تقریبی ماه',N'',N''\nFROM dbo.SaleFactorMaster sf WITH(NOLOCK)\nINNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\nWHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@CurrentFromDate\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\nOPTION(MAXDOP 1);";
  private const string SqlRevenueTrend="\nSELECT CAST(NULL AS uniqueidentifier),N'WEEKLY',N'WEEKLY',@ReferenceDate,N'گزارش هفتگی مدیریت',N'',N'MANAGEMENT',\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),\n 0,\n CASE WHEN SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END)<>0\n THEN (SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END)-\n       SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END))*100.0/\n       NULLIF(SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END),0)\n ELSE 0 END,\n COUNT(DISTINCT CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN sf.GSaleFactorMasterID END),0,N'',N'خلاصه هفتگی فروش و تغییر نسبت به دوره قبل',N'',N''\nFROM dbo.SaleFactorMaster sf WITH(NOLOCK)\nINNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\nWHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@PreviousFromDate\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\nOPTION(MAXDOP 1);";
  /// <summary>
  /// Gross profit for the current and previous windows. The change percent divides by ABS(Prev) so
  /// its sign follows the direction of change even when the earlier profit was negative: Cur -50,
  /// Prev -100 gives 50*100/100 = 50. Count1 is fixed at 1.
  /// </summary>
  private const string SqlProfitTrend="\n;WITH X AS(\n SELECT\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) Cur,\n SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) Prev\n FROM dbo.SaleFactorMaster sf WITH(NOLOCK) INNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\n WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@PreviousFromDate\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\n)\nSELECT CAST(NULL AS uniqueidentifier),N'PROFIT_TREND',N'PROFIT_TREND',@ReferenceDate,N'روند سود ناخالص',N'',N'MANAGEMENT',\n ISNULL(Cur,0),ISNULL(Prev,0),ISNULL(Cur,0)-ISNULL(Prev,0),\n CASE WHEN ISNULL(Prev,0)<>0 THEN (Cur-Prev)*100.0/ABS(Prev) ELSE 0 END,1,0,N'',N'مقایسه سود ناخالص تقریبی دو دوره',N'',N''\nFROM X OPTION(MAXDOP 1);";
  /// <summary>
  /// Compares current balances (CurrentPrice, AccPrice) with first-period balances (FirstPrice,
  /// AccFirstPrice) over all cash rows and active bank accounts; Count1 is the number of those
  /// rows. It takes no date filter, so ReferenceDate is the only parameter bound.
  /// </summary>
  private const string SqlCashTrend="\nSELECT CAST(NULL AS uniqueidentifier),N'CASH_TREND',N'CASH_TREND',@ReferenceDate,N'وضعیت نقدینگی',N'',N'MANAGEMENT',\n (SELECT ISNULL(SUM(CurrentPrice),0) FROM dbo.Cash WITH(NOLOCK))+\n (SELECT ISNULL(SUM(AccPrice),0) FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1),\n (SELECT ISNULL(SUM(FirstPrice),0) FROM dbo.Cash WITH(NOLOCK))+\n (SELECT ISNULL(SUM(AccFirstPrice),0) FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1),\n 0,0,\n (SELECT COUNT(*) FROM dbo.Cash WITH(NOLOCK))+(SELECT COUNT(*) FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1),0,N'',\n N'مقایسه مانده جاری نقد و بانک با مانده اول دوره',N'',N'';";
  /// <summary>
  /// Amount is receivables plus inventory plus liquidity, with receivables and inventory repeated
  /// in the next two slots and liquidity shown as text in Extra1. Inventory uses the same
  /// first-nonzero price rule as the financial daily brief.
  /// </summary>
  private const string SqlWorkingCapital="\n;WITH X AS(\n SELECT (SELECT ISNULL(SUM(Debit),0) FROM dbo.tblCustomer WITH(NOLOCK) WHERE DeletedBy IS NULL) Receivable,\n        (SELECT ISNULL(SUM(Amount*ISNULL(NULLIF(AveragePrice,0),NULLIF(Price,0),NULLIF(UnitPrice,0),0)),0) FROM dbo.tblInvKala WITH(NOLOCK) WHERE FinancialYear=@FinancialYear) Inventory,\n        (SELECT ISNULL(SUM(CurrentPrice),0) FROM dbo.Cash WITH(NOLOCK))+(SELECT ISNULL(SUM(AccPrice),0) FROM dbo.tblAccountNo WITH(NOLOCK) WHERE IsActive=1) Liquid\n)\nSELECT CAST(NULL AS uniqueidentifier),N'WORKING_CAPITAL',N'WORKING_CAPITAL',@ReferenceDate,N'سرمایه در گردش عملیاتی',N'',N'MANAGEMENT',\n Receivable+Inventory+Liquid,Receivable,Inventory,0,1,0,N'',N'شاخص مدیریتی مبتنی بر نقد و بانک، مطالبات و موجودی',N'نقد='+CONVERT(nvarchar(50),Liquid),N'' FROM X;";
  private const string SqlCustomerConcentration="\n;WITH C AS(\n SELECT sf.GCustomerID,SUM(ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0)-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0)) Amount\n FROM dbo.SaleFactorMaster sf WITH(NOLOCK) INNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\n WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@CurrentFromDate AND sf.GCustomerID IS NOT NULL\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\n GROUP BY sf.GCustomerID\n),T AS(SELECT SUM(Amount) Total FROM C)\nSELECT TOP(@MaxRows) c.GCustomerID,CONVERT(nvarchar(50),c.GCustomerID),ISNULL(tc.CustNo,N''),@ReferenceDate,\n ISNULL(tc.CustName,N''),ISNULL(tc.CustNo,N''),N'CUSTOMER',c.Amount,t.Total,c.Amount-t.Total,\n CASE WHEN t.Total>0 THEN c.Amount*100.0/t.Total ELSE 0 END,1,0,N'',N'تمرکز فروش روی مشتری',\n N'سهم از فروش کل',N''\nFROM C c CROSS JOIN T t LEFT JOIN dbo.tblCustomer tc WITH(NOLOCK) ON tc.GCustomerID=c.GCustomerID\nWHERE t.Total>0 AND c.Amount*100.0/t.Total>=@ConcentrationPercent\nORDER BY c.Amount DESC OPTION(MAXDOP 1);";
  /// <summary>
  /// Same shape as the customer query but over purchase items, valued as Quantityv1 times UnitPrice
  /// plus OtherCost. It has no date window, so it covers the whole financial year.
  /// </summary>
  private const string SqlSupplierConcentration="\n;WITH C AS(\n SELECT b.GSupplierID,SUM(ISNULL(i.Quantityv1,0)*ISNULL(i.UnitPrice,0)+ISNULL(i.OtherCost,0)) Amount\n FROM dbo.BuyFacture b WITH(NOLOCK) INNER JOIN dbo.BuyFactureItem i WITH(NOLOCK) ON i.GBuyFactureID=b.GBuyFactureID\n WHERE b.FinancialYear=@FinancialYear AND b.GSupplierID IS NOT NULL\n GROUP BY b.GSupplierID\n),T AS(SELECT SUM(Amount) Total FROM C)\nSELECT TOP(@MaxRows) c.GSupplierID,CONVERT(nvarchar(50),c.GSupplierID),ISNULL(s.SupplierCode,N''),@ReferenceDate,\n ISNULL(s.SupplierName,N''),ISNULL(s.SupplierCode,N''),N'SUPPLIER',c.Amount,t.Total,c.Amount-t.Total,\n CASE WHEN t.Total>0 THEN c.Amount*100.0/t.Total ELSE 0 END,1,0,N'',N'تمرکز خرید روی تامین\u200Cکننده',N'سهم از خرید کل',N''\nFROM C c CROSS JOIN T t LEFT JOIN dbo.Supplier s WITH(NOLOCK) ON s.GSupplierID=c.GSupplierID\nWHERE t.Total>0 AND c.Amount*100.0/t.Total>=@ConcentrationPercent\nORDER BY c.Amount DESC OPTION(MAXDOP 1);";
  /// <summary>
  /// BuyFactureDate is passed through dbo.DateMDToSHD before it is compared with the date
  /// parameters. A row appears only when the previous total is positive and growth reaches
  /// ChangePercent: Prev 800, Cur 1000 gives 25, so the row is returned when the threshold is 25 or
  /// less. Otherwise no row is returned.
  /// </summary>
  private const string SqlExpenseGrowth="\n;WITH M AS(\n SELECT SUM(CASE WHEN dbo.DateMDToSHD(BuyFactureDate)>=@CurrentFromDate THEN ISNULL(i.Quantityv1,0)*ISNULL(i.UnitPrice,0)+ISNULL(i.OtherCost,0) ELSE 0 END) Cur,\n        SUM(CASE WHEN dbo.DateMDToSHD(BuyFactureDate)>=@PreviousFromDate AND dbo.DateMDToSHD(BuyFactureDate)<=@PreviousToDate THEN ISNULL(i.Quantityv1,0)*ISNULL(i.UnitPrice,0)+ISNULL(i.OtherCost,0) ELSE 0 END) Prev\n FROM dbo.BuyFacture b WITH(NOLOCK) INNER JOIN dbo.BuyFactureItem i WITH(NOLOCK) ON i.GBuyFactureID=b.GBuyFactureID\n WHERE b.FinancialYear=@FinancialYear\n)\nSELECT CAST(NULL AS uniqueidentifier),N'EXPENSE_GROWTH',N'EXPENSE_GROWTH',@ReferenceDate,N'رشد هزینه خرید',N'',N'MANAGEMENT',\n ISNULL(Cur,0),ISNULL(Prev,0),ISNULL(Cur,0)-ISNULL(Prev,0),\n CASE WHEN ISNULL(Prev,0)<>0 THEN (Cur-Prev)*100.0/ABS(Prev) ELSE 0 END,1,0,N'',N'روند خرید به عنوان شاخص عملیاتی رشد هزینه',N'',N''\nFROM M WHERE ISNULL(Prev,0)>0 AND (Cur-Prev)*100.0/Prev>=@ChangePercent OPTION(MAXDOP 1);";
  /// <summary>
  /// Margins are profit over gross sales for each window, or 0 when a window has no positive sales.
  /// A row appears only when the margin fell by at least MarginDropPercent points. Example:
  /// PrevMargin 25, CurMargin 18 drops by 7, and the percent slot shows (18-25)*100/25 = -28.
  /// </summary>
  private const string SqlMarginErosion="\n;WITH X AS(\n SELECT\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0) ELSE 0 END) CurSales,\n SUM(CASE WHEN sf.SaleFactorDate>=@CurrentFromDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) CurProfit,\n SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*ISNULL(d.UnitPrice,0) ELSE 0 END) PrevSales,\n SUM(CASE WHEN sf.SaleFactorDate>=@PreviousFromDate AND sf.SaleFactorDate<=@PreviousToDate THEN ISNULL(d.Quantity,0)*(ISNULL(d.UnitPrice,0)-ISNULL(d.LastBuyPrice,0))-ISNULL(d.Discount,0)-ISNULL(d.Discount_Koli,0) ELSE 0 END) PrevProfit\n FROM dbo.SaleFactorMaster sf WITH(NOLOCK) INNER JOIN dbo.SaleFactorDetail d WITH(NOLOCK) ON d.GSaleFactorMasterID=sf.GSaleFactorMasterID\n WHERE sf.AccYear=@FinancialYear AND sf.SaleFactorDate>=@PreviousFromDate\n AND ISNULL(sf.DeletedBy,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' AND ISNULL(sf.EbtalDate,'')=''\n),M AS(\n SELECT CASE WHEN CurSales>0 THEN CurProfit*100.0/CurSales ELSE 0 END CurMargin,\n        CASE WHEN PrevSales>0 THEN PrevProfit*100.0/PrevSales ELSE 0 END PrevMargin FROM X\n)\nSELECT CAST(NULL AS uniqueidentifier),N'MARGIN_EROSION',N'MARGIN_EROSION',@ReferenceDate,N'افت حاشیه سود',N'',N'MANAGEMENT',\n CurMargin,PrevMargin,CurMargin-PrevMargin,\n CASE WHEN PrevMargin<>0 THEN (CurMargin-PrevMargin)*100.0/ABS(PrevMargin) ELSE 0 END,1,0,N'',N'مقایسه حاشیه سود ناخالص تقریبی دو دوره',N'',N''\nFROM M WHERE PrevMargin-CurMargin>=@MarginDropPercent OPTION(MAXDOP 1);";
  /// <summary>
  /// Throws ArgumentNullException when no factory is given.
  /// </summary>
  public ManagementAgentRepository(SqlConnectionFactory rootFactory){_rootFactory=rootFactory??throw new ArgumentNullException("rootFactory");}
  /// <summary>
  /// The date arguments are bound as char(10), and null ones are bound as SQL NULL. A null options
  /// object is replaced with defaults, and MaxRows is clamped to 1..5000, so 0 becomes 1 and 10000
  /// becomes 5000.
  /// </summary>
  public IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName,string agentCode,int financialYear,string referenceDate,string currentFromDate,string previousFromDate,string previousToDate,ManagementQueryOptions o)
  {o=o??new ManagementQueryOptions();if(o.MaxRows<1)o.MaxRows=1;if(o.MaxRows>5000)o.MaxRows=5000;
   // Matching ignores case, and a null code becomes an empty string, which falls to the default
   // branch.
   string sql;switch((agentCode??"").ToUpperInvariant()){
   case "MANAGEMENT.CEO.DAILY_BRIEF":sql=SqlCeoDaily;break;
   case "MANAGEMENT.CFO.DAILY_BRIEF":sql=SqlCfoDaily;break;
   case "MANAGEMENT.WEEKLY_BRIEF":sql=SqlWeekly;break;
   case "MANAGEMENT.MONTHLY_FINANCIAL_BRIEF":sql=SqlMonthly;break;
   case "MANAGEMENT.REVENUE.TREND":sql=SqlRevenueTrend;break;
   case "MANAGEMENT.PROFIT.TREND":sql=SqlProfitTrend;break;
   case "MANAGEMENT.CASH.TREND":sql=SqlCashTrend;break;
   case "MANAGEMENT.WORKING_CAPITAL":sql=SqlWorkingCapital;break;
   case "MANAGEMENT.CUSTOMER.CONCENTRATION":sql=SqlCustomerConcentration;break;
   case "MANAGEMENT.SUPPLIER.CONCENTRATION":sql=SqlSupplierConcentration;break;
   case "MANAGEMENT.EXPENSE.GROWTH":sql=SqlExpenseGrowth;break;
   case "MANAGEMENT.MARGIN.EROSION":sql=SqlMarginErosion;break;
   // Any code outside this list throws before a connection is opened.
   default:throw new NotSupportedException("Management agent is not implemented: "+agentCode);}
   // The factory's second argument uses the agent code as passed, not the upper-cased form.
   var r=new List<ControlAlertItem>();var f=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/"+agentCode);
   // Connection and command are disposed when the block ends, even when reading throws; each query
   // gets at most 30 seconds.
   using(var c=f.Create())using(var cmd=new SqlCommand(sql,c)){cmd.CommandTimeout=30;
    // Every candidate parameter is offered, but Add and AddDecimal bind only names that appear in
    // the chosen SQL, so each query gets exactly the parameters it references.
    Add(cmd,sql,"@FinancialYear",SqlDbType.Int,(object)financialYear);
    Add(cmd,sql,"@ReferenceDate",SqlDbType.Char,10,(object)referenceDate);
    Add(cmd,sql,"@CurrentFromDate",SqlDbType.Char,10,(object)currentFromDate);
    Add(cmd,sql,"@PreviousFromDate",SqlDbType.Char,10,(object)previousFromDate);
    Add(cmd,sql,"@PreviousToDate",SqlDbType.Char,10,(object)previousToDate);
    Add(cmd,sql,"@MaxRows",SqlDbType.Int,(object)o.MaxRows);
    // MinimumAmount is passed through the same filter as the other parameters.
    AddDecimal(cmd,sql,"@MinimumAmount",o.MinimumAmount);
    AddDecimal(cmd,sql,"@ChangePercent",o.ChangePercent);
    AddDecimal(cmd,sql,"@ConcentrationPercent",o.ConcentrationPercent);
    AddDecimal(cmd,sql,"@MarginDropPercent",o.MarginDropPercent);
    // The connection opens only after all parameters are set. SequentialAccess requires columns to
    // be read in rising ordinal order, which ReadItem keeps by reading 0 through 16 in turn.
    c.Open();using(var rd=cmd.ExecuteReader(CommandBehavior.SequentialAccess)){while(rd.Read())r.Add(ReadItem(rd));}}
   return r;}
  /// <summary>
  /// Skips the parameter when its name does not occur in the SQL, matching case-insensitively; a
  /// null value is sent as DBNull.
  /// </summary>
  private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,object value){if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;cmd.Parameters.Add(name,type).Value=value??DBNull.Value;}
  /// <summary>
  /// Sized overload used for the char(10) date parameters, with the same skip-and-null rule.
  /// </summary>
  private static void Add(SqlCommand cmd,string sql,string name,SqlDbType type,int size,object value){if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;cmd.Parameters.Add(name,type,size).Value=value??DBNull.Value;}
  /// <summary>
  /// Decimal thresholds are sent with precision 28 and scale 6. A decimal cannot be null, so no
  /// DBNull handling is needed.
  /// </summary>
  private static void AddDecimal(SqlCommand cmd,string sql,string name,decimal value){if(sql.IndexOf(name,StringComparison.OrdinalIgnoreCase)<0)return;var p=cmd.Parameters.Add(name,SqlDbType.Decimal);p.Precision=28;p.Scale=6;p.Value=value;}
  /// <summary>
  /// Returns Guid.Empty for a database null, such as the NULL key of every summary row. Otherwise
  /// it takes a Guid value directly or parses the value's text, falling back to Guid.Empty when
  /// parsing fails.
  /// </summary>
  private static Guid ToGuid(IDataRecord r,int i){if(r.IsDBNull(i))return Guid.Empty;var v=r.GetValue(i);if(v is Guid)return (Guid)v;Guid g;return Guid.TryParse(Convert.ToString(v),out g)?g:Guid.Empty;}
  /// <summary>
  /// A database null maps to null; any other value is converted to text and trimmed.
  /// </summary>
  private static string ToString(IDataRecord r,int i){return r.IsDBNull(i)?null:Convert.ToString(r.GetValue(i)).Trim();}
  /// <summary>
  /// A database null maps to zero, so absent sums read as 0.
  /// </summary>
  private static decimal ToDecimal(IDataRecord r,int i){return r.IsDBNull(i)?decimal.Zero:Convert.ToDecimal(r.GetValue(i));}
  /// <summary>
  /// A database null maps to 0; other values go through Convert.ToInt32.
  /// </summary>
  private static int ToInt(IDataRecord r,int i){return r.IsDBNull(i)?0:Convert.ToInt32(r.GetValue(i));}
  /// <summary>
  /// The column positions here are the contract every query above follows. Adding or reordering a
  /// projected column in one query shifts every later field for that report.
  /// </summary>
  private static ControlAlertItem ReadItem(IDataRecord rd){return new ControlAlertItem{EntityGuid=ToGuid(rd,0),EntityId=ToString(rd,1),Number=ToString(rd,2),Date=ToString(rd,3),Name=ToString(rd,4),Code=ToString(rd,5),GroupName=ToString(rd,6),Amount=ToDecimal(rd,7),CompareAmount=ToDecimal(rd,8),Difference=ToDecimal(rd,9),PercentValue=ToDecimal(rd,10),Count1=ToInt(rd,11),Count2=ToInt(rd,12),Status=ToString(rd,13),Description=ToString(rd,14),Extra1=ToString(rd,15),Extra2=ToString(rd,16)};}
 }
}
