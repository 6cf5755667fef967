/*
 * Costs stock movements in the SanadKala kardex and supplies the figures that accounting vouchers
 * are built from. Dates come from SelectOperDateList and each day's rows from
 * SelectOperationByDate. Each row or multi-row operation is priced by UpdateUnitPrice or one of
 * the operation variants, which all write into the shared SanadKalaTemp table and read earlier
 * results back through ISNULL(t.TotalPrice, s.TotalPrice). UpdateSanadKalaFromTemp has to run
 * before UpdateOperationsFromTemp, which empties the temp table, and the voucher queries then read
 * the costs these two copied out. Every method gets its command from ConfigureCommand and hands
 * the connection back through CloseConnection with the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ArgessAccModel;
using Inventory.Entity;
using JalnovoAccModel;

using Dorsanex.Data;

namespace Inventory.Data
{
    /// <summary>
    /// The costing queries. The pricing pass writes each stock row's cost into SanadKalaTemp; costs
    /// read back during the pass prefer the temp value, and UpdateSanadKalaFromTemp and
    /// UpdateOperationsFromTemp carry them into the kardex and the documents afterwards.
    /// </summary>
    public class CalculateCostDAL
    {
        /// <summary>
        /// Quoted SQL literal spliced straight into query text in ISNULL and COALESCE fallbacks and
        /// constant columns, so those id columns never come back as NULL to the DataSet readers.
        /// </summary>
        private const string EmptyGuid = "'00000000-0000-0000-0000-000000000000'";

        /// <summary>
        /// The distinct operation dates of the year in the range, in order.
        /// </summary>
        public static List<string> SelectOperDateList(string FromDate, string ToDate, int FinancialYear, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The caller's connection, transaction and database name decide which connection the
            // command runs on; CloseConnection gets the same sqlTran, so callers inside one
            // transaction keep every step of the pass on that transaction.
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // DISTINCT with ORDER BY gives each date once in ascending order; a range or year with
            // no stock rows gives an empty list.
            cmd.CommandText = @"SELECT DISTINCT OperDate FROM SanadKala
 WHERE FinancialYear = @FinancialYear AND OperDate BETWEEN @FromDate AND @ToDate ORDER BY OperDate";
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            cmd.Parameters.AddWithValue("@FromDate", FromDate);
            cmd.Parameters.AddWithValue("@ToDate", ToDate);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<string>();
            while (MyReader.Read())
            {
                mylist.Add(MyReader[0].ToString());
            }
            // The reader is closed before the connection is handed back because a SqlConnection
            // without MARS allows only one open reader, and the next command on a shared
            // transaction connection would otherwise fail.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// The stock rows of one day with their item, warehouse and the stock on hand before each row,
        /// ordered by Filo and then incoming before outgoing (by order and tracking number first when
        /// SefRad is set). Transfer issues (kind 134, code 10) are left out unless OrderSadere is set.
        /// </summary>
        public static List<SanadKalaPricingEntity> SelectOperationByDate(string OperDate, int FinancialYear, bool OrderSadere, bool SefRad, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // KRemain nets Varede minus Sadere over the other rows of the same item, warehouse and
            // year dated earlier, plus same-day incoming rows. Example: receipt 10 on day 1, issue
            // 4 on day 2, then receipt 5 and issue 3 on day 3; the day-3 issue gets 10 - 4 + 5 =
            // 11 and the day-3 receipt gets 10 - 4 = 6. Quantity adds Varede and Sadere, which
            // gives the row's size when only one of them is set. Kinds missing from the CASE show
            // their number as text.
            cmd.CommandText = @"SELECT s.GSanadKalaID, s.GKalaID, s.GInvID, s.GOperID, s.OperKind, ISNULL(s.OperKindCode, 0) AS OperKindCode, ISNULL(s.Filo, 0) AS Filo,
       s.OperNo, s.SefareshNo, s.RadyabiNo, k.KalaNo, k.KalaName, i.InvName, s.Varede + s.Sadere AS Quantity, s.Descript,
       CASE s.OperKind WHEN 133 THEN N'رسید' WHEN 134 THEN N'حواله' WHEN 135 THEN N'انتقال بین انبار' WHEN 140 THEN N'مونتاژ و برش'
                       WHEN 141 THEN N'بسته بندی و پک' WHEN 147 THEN N'کالای امانی' WHEN 148 THEN N'برون سپاری' WHEN 149 THEN N'ارسال به پیمانکار'
                       WHEN 150 THEN N'تولید' WHEN 151 THEN N'تکمیل محصول' ELSE CONVERT(nvarchar(10), s.OperKind) END AS OperKindName,
       ISNULL((SELECT SUM(p.Varede - p.Sadere) FROM SanadKala p
                WHERE p.FinancialYear = s.FinancialYear AND p.GKalaID = s.GKalaID AND p.GInvID = s.GInvID AND p.GSanadKalaID <> s.GSanadKalaID
                  AND (p.OperDate < s.OperDate OR (p.OperDate = s.OperDate AND p.Varede > 0))), 0) AS KRemain
  FROM SanadKala s
  LEFT JOIN tblKala k ON k.GKalaID = s.GKalaID
  LEFT JOIN tblInv i ON i.GInvID = s.GInvID
 WHERE s.FinancialYear = @FinancialYear AND s.OperDate = @OperDate
   AND (@OrderSadere = 1 OR NOT (s.OperKind = 134 AND ISNULL(s.OperKindCode, 0) = 10))
 ORDER BY ISNULL(s.Filo, 0), CASE WHEN @SefRad = 1 THEN ISNULL(s.SefareshNo, '') + '|' + ISNULL(s.RadyabiNo, '') ELSE '' END,
          CASE WHEN s.Varede > 0 THEN 0 ELSE 1 END";
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            cmd.Parameters.AddWithValue("@OperDate", OperDate);
            // The bool parameters go to SQL as bit, which is why the query compares them with 1.
            cmd.Parameters.AddWithValue("@OrderSadere", OrderSadere);
            cmd.Parameters.AddWithValue("@SefRad", SefRad);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<SanadKalaPricingEntity>();
            while (MyReader.Read())
            {
                SanadKalaPricingEntity mmdl = new SanadKalaPricingEntity();
                mmdl.GSanadKalaID = DbValue.ToGuid(MyReader["GSanadKalaID"]);
                mmdl.GKalaID = DbValue.ToGuid(MyReader["GKalaID"]);
                mmdl.GInvID = DbValue.ToGuid(MyReader["GInvID"]);
                mmdl.GOperID = DbValue.ToGuid(MyReader["GOperID"]);
                mmdl.OperKind = DbValue.ToInt(MyReader["OperKind"]);
                mmdl.OperKindCode = DbValue.ToInt(MyReader["OperKindCode"]);
                mmdl.Filo = DbValue.ToInt(MyReader["Filo"]);
                mmdl.OperNo = DbValue.ToStr(MyReader["OperNo"]);
                mmdl.OperKindName = DbValue.ToStr(MyReader["OperKindName"]);
                mmdl.SefareshNo = DbValue.ToStr(MyReader["SefareshNo"]);
                mmdl.RadyabiNo = DbValue.ToStr(MyReader["RadyabiNo"]);
                mmdl.KalaNo = DbValue.ToStr(MyReader["KalaNo"]);
                mmdl.KalaName = DbValue.ToStr(MyReader["KalaName"]);
                mmdl.InvName = DbValue.ToStr(MyReader["InvName"]);
                mmdl.Quantity = DbValue.ToDecimal(MyReader["Quantity"]);
                mmdl.Descript = DbValue.ToStr(MyReader["Descript"]);
                mmdl.KRemain = DbValue.ToDecimal(MyReader["KRemain"]);
                mylist.Add(mmdl);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// Costs one stock row into SanadKalaTemp, valuing the item in warehouse GInvID. Outgoing rows,
        /// transfer rows (kind 135) and sales returns (kind 133, code 6) take the average cost: over the
        /// stock before the row, or with SimplePricing over every receipt up to the day; with SefRad only
        /// rows of the same order and tracking numbers count. Other incoming rows keep their own price
        /// and other costs. An outgoing row larger than the stock before it is reported by item and
        /// warehouse.
        /// </summary>
        public static ErrorEntity UpdateUnitPrice(Guid GSanadKalaID, Guid GKalaID, Guid GInvID, int FinancialYear, string OperDate, Guid GOperID, int OperKind, int Filo, int OperKindCode, bool SimplePricing, bool SefRad, string SefareshNo, string RadyabiNo, decimal Quantity, string Descript, decimal KRemain, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The batch makes one round trip: it reads the row, measures stock and value, picks a
            // cost, rewrites the row's temp entry and returns the shortage flag.
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"DECLARE @Varede decimal(38, 10), @Sadere decimal(38, 10), @Own decimal(38, 10), @Qty decimal(38, 10), @Val decimal(38, 10), @Stock decimal(38, 10), @Price decimal(38, 10)
SELECT @Varede = Varede, @Sadere = Sadere, @Own = ISNULL(TotalPrice, 0) + ISNULL(OtherCost, 0) FROM SanadKala WHERE GSanadKalaID = @GSanadKalaID

SELECT @Stock = ISNULL(SUM(s.Varede - s.Sadere), 0),
       @Qty = ISNULL(SUM(s.Varede - s.Sadere), 0),
       @Val = ISNULL(SUM(CASE WHEN s.Varede > 0 THEN 1 ELSE -1 END * ISNULL(t.TotalPrice, s.TotalPrice)), 0)
  FROM SanadKala s LEFT JOIN SanadKalaTemp t ON t.GSanadKalaID = s.GSanadKalaID
 WHERE s.FinancialYear = @FinancialYear AND s.GKalaID = @GKalaID AND s.GInvID = @GInvID AND s.GSanadKalaID <> @GSanadKalaID
   AND (s.OperDate < @OperDate OR (s.OperDate = @OperDate AND s.Varede > 0))
   AND (@SefRad = 0 OR (ISNULL(s.SefareshNo, '') = @SefareshNo AND ISNULL(s.RadyabiNo, '') = @RadyabiNo))

IF @SimplePricing = 1
    SELECT @Qty = ISNULL(SUM(s.Varede), 0), @Val = ISNULL(SUM(ISNULL(t.TotalPrice, s.TotalPrice)), 0)
      FROM SanadKala s LEFT JOIN SanadKalaTemp t ON t.GSanadKalaID = s.GSanadKalaID
     WHERE s.FinancialYear = @FinancialYear AND s.GKalaID = @GKalaID AND s.GInvID = @GInvID AND s.GSanadKalaID <> @GSanadKalaID
       AND s.Varede > 0 AND s.OperDate <= @OperDate
       AND (@SefRad = 0 OR (ISNULL(s.SefareshNo, '') = @SefareshNo AND ISNULL(s.RadyabiNo, '') = @RadyabiNo))

IF @Sadere > 0 OR @OperKind = 135 OR (@OperKind = 133 AND @OperKindCode = 6)
    SET @Price = CASE WHEN @Qty > 0 THEN @Val / @Qty ELSE 0 END * @Quantity
ELSE
    SET @Price = @Own

DELETE FROM SanadKalaTemp WHERE GSanadKalaID = @GSanadKalaID
INSERT INTO SanadKalaTemp (GSanadKalaID, GOperID, GKalaID, GInvID, UnitPrice, TotalPrice)
SELECT GSanadKalaID, GOperID, GKalaID, GInvID, CASE WHEN Varede + Sadere <> 0 THEN @Price / (Varede + Sadere) ELSE 0 END, @Price
  FROM SanadKala WHERE GSanadKalaID = @GSanadKalaID

SELECT CASE WHEN @Sadere > 0 AND @Stock < @Sadere THEN 1 ELSE 0 END AS Shortage,
       (SELECT KalaNo FROM tblKala WHERE GKalaID = @GKalaID) AS KalaNo,
       (SELECT InvName FROM tblInv WHERE GInvID = @GInvID) AS InvName";
            cmd.Parameters.AddWithValue("@GSanadKalaID", GSanadKalaID);
            cmd.Parameters.AddWithValue("@GKalaID", GKalaID);
            cmd.Parameters.AddWithValue("@GInvID", GInvID);
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            cmd.Parameters.AddWithValue("@OperDate", OperDate);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.Parameters.AddWithValue("@OperKindCode", OperKindCode);
            cmd.Parameters.AddWithValue("@SimplePricing", SimplePricing);
            cmd.Parameters.AddWithValue("@SefRad", SefRad);
            // A null order or tracking number is sent as "", matching the ISNULL(column, '') in
            // the query, so rows with no number on either side still count as the same pair.
            cmd.Parameters.AddWithValue("@SefareshNo", SefareshNo ?? "");
            cmd.Parameters.AddWithValue("@RadyabiNo", RadyabiNo ?? "");
            // The average is multiplied by this caller-given quantity, not by the row's own Varede
            // or Sadere.
            cmd.Parameters.AddWithValue("@Quantity", Quantity);
            // Left untouched when there is no shortage; PriceOperation reads an empty ECode as "no
            // shortage".
            ErrorEntity err = new ErrorEntity();
            var MyReader = cmd.ExecuteReader();
            // Variable assignments, DELETE and INSERT return no result set, so the reader's first
            // result is the final SELECT, which always gives exactly one row.
            if (MyReader.Read() && DbValue.ToInt(MyReader["Shortage"]) == 1)
            {
                err.ECode = DbValue.ToStr(MyReader["KalaNo"]);
                err.ECode1 = DbValue.ToStr(MyReader["InvName"]);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return err;
        }

        /// <summary>
        /// Assembly and cutting (kind 140): consumed rows take the average cost and the products share
        /// the consumed cost by quantity.
        /// </summary>
        public static ErrorEntity UpdateUnitPrice_KalaAssembly(Guid GOperID, bool SimplePricing, bool SefRad, string OperDate, int FinancialYear, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Extra cost 0, so the products carry only the consumed rows' cost; the wrapper's
            // OperDate and FinancialYear are reordered into PriceOperation's order.
            return PriceOperation(GOperID, 140, FinancialYear, OperDate, SimplePricing, SefRad, 0, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Packing (kind 141), costed as assembly is.
        /// </summary>
        public static ErrorEntity UpdateUnitPrice_Montaj(Guid GOperID, bool SimplePricing, bool SefRad, string OperDate, int FinancialYear, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Same path as assembly with kind 141 and no extra cost.
            return PriceOperation(GOperID, 141, FinancialYear, OperDate, SimplePricing, SefRad, 0, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Outsourcing (kind 148): what comes back carries the cost of the materials sent out.
        /// </summary>
        public static void UpdateUnitPrice_BoroonSepari(Guid GOperID, int FinancialYear, string OperDate, bool SimplePricing, bool SefRad, Guid GuCode, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The ErrorEntity that PriceOperation returns is not passed on, so this method reports
            // no shortage to its caller.
            PriceOperation(GOperID, 148, FinancialYear, OperDate, SimplePricing, SefRad, 0, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Production (kind 150): the products carry the materials' cost plus the absorbed labour,
        /// overhead and contractor cost.
        /// </summary>
        public static void UpdateUnitPrice_Production(Guid GOperID, Guid GKalaID, Guid GInvID, int FinancialYear, int Month, bool SimplePricing, bool SefRad, Guid GuCode, string OperDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            decimal AbsPayment, AbsHead, AbsContractor;
            bool isSipasariPymankar;
            // Fills the absorbed labour and overhead and tells whether the production has service
            // lines with their total.
            CalculatePaymentForProduct(GOperID, out AbsPayment, out AbsHead, out isSipasariPymankar, out AbsContractor, FinancialYear, Month, sqlcon, sqlTran, DatabaseName);
            // With service lines the contractor cost replaces absorbed labour and overhead is
            // added either way. Example: labour 500, overhead 200, contractor 800 gives an extra
            // cost of 1000 with service lines and 700 without.
            PriceOperation(GOperID, 150, FinancialYear, OperDate, SimplePricing, SefRad, (isSipasariPymankar ? AbsContractor : AbsPayment) + AbsHead, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Product completion (kind 151): the completed products carry the materials' cost plus the
        /// absorbed labour and overhead.
        /// </summary>
        public static void UpdateUnitPrice_PinpProduct(Guid GOperID, Guid GKalaID, Guid GInvID, int FinancialYear, int Month, bool SimplePricing, bool SefRad, string OperDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            decimal AbsPayment, AbsHead;
            // Both absorbed amounts are computed from the quantity the completion produced and the
            // year's rates, then added to the materials' cost when it is spread over the products.
            AbsorbedCost(GOperID, 151, FinancialYear, out AbsPayment, out AbsHead, sqlcon, sqlTran, DatabaseName);
            PriceOperation(GOperID, 151, FinancialYear, OperDate, SimplePricing, SefRad, AbsPayment + AbsHead, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// A receipt of goods in transit (kind 133, code 10) takes the unit cost of the transfer issue
        /// it receives (tblReceiptStock.GOrderStockID). A receipt whose issue carries no cost is reported.
        /// </summary>
        public static ErrorEntity UpdateUnitPrice_Reciept_Enteghal(Guid GSanadKalaID, Guid GOperID, Guid GKalaID, Guid GInvID, int FinancialYear, bool SimplePricing, decimal Quantity, decimal KRemain, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // @Unit is the linked issue's total cost for this item, preferring temp values, over
            // its issued quantity; NULLIF turns a zero quantity into NULL instead of a divide
            // error, and no matching issue rows also leave it NULL. Issue rows are matched by
            // operation and item only. Example: issue rows of 4 at 400 and 6 at 660 give 1060 / 10
            // = 106, so a receipt of 10 is costed at 1060. When @Unit is NULL or 0 a zero-cost
            // temp row is still written and the Shortage column flags the row; here the flag means
            // no usable cost, not missing stock.
            cmd.CommandText = @"DECLARE @Unit decimal(38, 10)
SELECT @Unit = SUM(ISNULL(t.TotalPrice, s.TotalPrice)) / NULLIF(SUM(s.Sadere), 0)
  FROM SanadKala s LEFT JOIN SanadKalaTemp t ON t.GSanadKalaID = s.GSanadKalaID
 WHERE s.OperKind = 134 AND s.GKalaID = @GKalaID AND s.Sadere > 0
   AND s.GOperID = (SELECT GOrderStockID FROM tblReceiptStock WHERE GReceiptStockID = @GOperID)

DELETE FROM SanadKalaTemp WHERE GSanadKalaID = @GSanadKalaID
INSERT INTO SanadKalaTemp (GSanadKalaID, GOperID, GKalaID, GInvID, UnitPrice, TotalPrice)
VALUES (@GSanadKalaID, @GOperID, @GKalaID, @GInvID, ISNULL(@Unit, 0), ISNULL(@Unit, 0) * @Quantity)

SELECT CASE WHEN ISNULL(@Unit, 0) = 0 THEN 1 ELSE 0 END AS Shortage,
       (SELECT KalaNo FROM tblKala WHERE GKalaID = @GKalaID) AS KalaNo,
       (SELECT InvName FROM tblInv WHERE GInvID = @GInvID) AS InvName";
            cmd.Parameters.AddWithValue("@GSanadKalaID", GSanadKalaID);
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@GKalaID", GKalaID);
            cmd.Parameters.AddWithValue("@GInvID", GInvID);
            // The receipt's total is @Unit times this caller-given quantity.
            cmd.Parameters.AddWithValue("@Quantity", Quantity);
            ErrorEntity err = new ErrorEntity();
            var MyReader = cmd.ExecuteReader();
            // Same single-row result as in UpdateUnitPrice, but a set flag here means the linked
            // issue gave no cost.
            if (MyReader.Read() && DbValue.ToInt(MyReader["Shortage"]) == 1)
            {
                err.ECode = DbValue.ToStr(MyReader["KalaNo"]);
                err.ECode1 = DbValue.ToStr(MyReader["InvName"]);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return err;
        }

        /// <summary>
        /// Costs the outgoing rows of an operation one by one, then spreads their total plus ExtraCost
        /// over the incoming rows by quantity. The first shortage found is returned.
        /// </summary>
        private static ErrorEntity PriceOperation(Guid GOperID, int OperKind, int FinancialYear, string OperDate, bool SimplePricing, bool SefRad, decimal ExtraCost, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Only the outgoing rows are read here; the incoming rows are priced afterwards from
            // their total.
            cmd.CommandText = @"SELECT GSanadKalaID, GKalaID, GInvID, ISNULL(OperKindCode, 0) AS OperKindCode, Sadere, SefareshNo, RadyabiNo
  FROM SanadKala WHERE GOperID = @GOperID AND OperKind = @OperKind AND Sadere > 0";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            var rows = new List<SanadKalaPricingEntity>();
            var MyReader = cmd.ExecuteReader();
            while (MyReader.Read())
            {
                SanadKalaPricingEntity row = new SanadKalaPricingEntity();
                row.GSanadKalaID = DbValue.ToGuid(MyReader["GSanadKalaID"]);
                row.GKalaID = DbValue.ToGuid(MyReader["GKalaID"]);
                row.GInvID = DbValue.ToGuid(MyReader["GInvID"]);
                row.OperKindCode = DbValue.ToInt(MyReader["OperKindCode"]);
                row.Quantity = DbValue.ToDecimal(MyReader["Sadere"]);
                row.SefareshNo = DbValue.ToStr(MyReader["SefareshNo"]);
                row.RadyabiNo = DbValue.ToStr(MyReader["RadyabiNo"]);
                rows.Add(row);
            }
            // The rows are loaded into a list and the reader closed before costing, because each
            // UpdateUnitPrice call runs its own command on the same connection.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            ErrorEntity first = new ErrorEntity();
            foreach (SanadKalaPricingEntity row in rows)
            {
                // Each row is costed with the operation's own kind and date; since every row here
                // is outgoing, UpdateUnitPrice takes the average branch and multiplies it by the
                // row's Sadere.
                ErrorEntity err = UpdateUnitPrice(row.GSanadKalaID, row.GKalaID, row.GInvID, FinancialYear, OperDate, GOperID, OperKind, 0, row.OperKindCode, SimplePricing, SefRad, row.SefareshNo, row.RadyabiNo, row.Quantity, "", 0, sqlcon, sqlTran, DatabaseName);
                // The first result with an ECode stays; earlier empty results are simply
                // overwritten. Example: rows A (no shortage), B (shortage) and C (shortage) leave
                // B's report.
                if (string.IsNullOrEmpty(first.ECode)) first = err;
            }

            cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Runs after every outgoing row has its temp cost, so @Total sums those costs plus
            // ExtraCost and @In is the total incoming quantity. Each incoming row's earlier temp
            // entry is deleted, then each gets unit @Total / @In and total @Total × Varede / @In.
            // Example: materials 1000 plus extra 200 give 1200; products of 30 and 10 give @In 40,
            // unit 30, and totals 900 and 300. With no incoming rows the INSERT selects nothing,
            // so the NULL @In is never divided by.
            cmd.CommandText = @"DECLARE @Total decimal(38, 10), @In decimal(38, 10)
SELECT @Total = ISNULL(SUM(t.TotalPrice), 0) + @ExtraCost
  FROM SanadKala s INNER JOIN SanadKalaTemp t ON t.GSanadKalaID = s.GSanadKalaID
 WHERE s.GOperID = @GOperID AND s.OperKind = @OperKind AND s.Sadere > 0
SELECT @In = SUM(Varede) FROM SanadKala WHERE GOperID = @GOperID AND OperKind = @OperKind AND Varede > 0

DELETE t FROM SanadKalaTemp t INNER JOIN SanadKala s ON s.GSanadKalaID = t.GSanadKalaID
 WHERE s.GOperID = @GOperID AND s.OperKind = @OperKind AND s.Varede > 0
INSERT INTO SanadKalaTemp (GSanadKalaID, GOperID, GKalaID, GInvID, UnitPrice, TotalPrice)
SELECT GSanadKalaID, GOperID, GKalaID, GInvID, @Total / @In, @Total * Varede / @In
  FROM SanadKala WHERE GOperID = @GOperID AND OperKind = @OperKind AND Varede > 0";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.Parameters.AddWithValue("@ExtraCost", ExtraCost);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            // The spread runs even when shortages were found; the caller sees only the first one.
            return first;
        }

        /// <summary>
        /// Absorbed labour (NerkhJazb CalcKind 1) and overhead (CalcKind 2): the year's rate times the
        /// quantity the operation produced.
        /// </summary>
        private static void AbsorbedCost(Guid GOperID, int OperKind, int FinancialYear, out decimal AbsPayment, out decimal AbsHead, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // @Produced sums Varede over every row of the operation and kind, and each absorbed
            // amount is that quantity times the total of the year's NerkhJazb rates of one
            // CalcKind. Example: 40 produced, CalcKind 1 rates 5 and 3 and a CalcKind 2 rate of 2
            // give labour 320 and overhead 80. No rates or no output give 0.
            cmd.CommandText = @"DECLARE @Produced decimal(38, 10)
SELECT @Produced = ISNULL(SUM(Varede), 0) FROM SanadKala WHERE GOperID = @GOperID AND OperKind = @OperKind
SELECT @Produced * ISNULL((SELECT SUM(NerkhJazbPrice) FROM NerkhJazb WHERE FinancialYear = @FinancialYear AND CalcKind = 1), 0) AS AbsPayment,
       @Produced * ISNULL((SELECT SUM(NerkhJazbPrice) FROM NerkhJazb WHERE FinancialYear = @FinancialYear AND CalcKind = 2), 0) AS AbsHead";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@OperKind", OperKind);
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            var MyReader = cmd.ExecuteReader();
            // A SELECT without FROM always returns one row, so Read always finds it.
            MyReader.Read();
            AbsPayment = DbValue.ToDecimal(MyReader["AbsPayment"]);
            AbsHead = DbValue.ToDecimal(MyReader["AbsHead"]);
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Absorbed labour and overhead of a production, and its contractor cost: a production with
        /// service lines (ProductionService) is done by a contractor, whose cost is their total.
        /// </summary>
        public static void CalculatePaymentForProduct(Guid GOperID, out decimal AbsPayment, out decimal AbsHead, out bool isSipasariPymankar, out decimal AbsContractor, int FinancialYear, int Month, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Production always uses kind 150 for the absorbed amounts.
            AbsorbedCost(GOperID, 150, FinancialYear, out AbsPayment, out AbsHead, sqlcon, sqlTran, DatabaseName);
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // COUNT with SUM always returns one row, with Price 0 when there are no lines.
            // Example: lines of 3 × 100 and 1 × 50 give Cnt 2 and a contractor cost of 350.
            cmd.CommandText = "SELECT COUNT(*) AS Cnt, ISNULL(SUM(Quantity * UnitPrice), 0) AS Price FROM ProductionService WHERE GProductionId = @GOperID";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            var MyReader = cmd.ExecuteReader();
            MyReader.Read();
            isSipasariPymankar = DbValue.ToInt(MyReader["Cnt"]) > 0;
            AbsContractor = DbValue.ToDecimal(MyReader["Price"]);
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// The cost of the materials a production consumed.
        /// </summary>
        public static decimal GetSumMaterialsForProduct(Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Reads the kardex TotalPrice, not SanadKalaTemp, so pass costs show here only after
            // UpdateSanadKalaFromTemp. All outgoing rows of the operation count, whatever their
            // kind.
            return Scalar("SELECT ISNULL(SUM(TotalPrice), 0) FROM SanadKala WHERE GOperID = @GOperID AND Sadere > 0", cmd => cmd.Parameters.AddWithValue("@GOperID", GOperID), sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The cost of the materials a completion consumed, with its absorbed labour and overhead.
        /// </summary>
        public static decimal GetSumPriceForPinpProduct(Guid GOperID, out decimal AbsPayment, out decimal AbsHead, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The year comes from the operation's own rows; with no rows it is 0, and AbsorbedCost
            // then finds no produced quantity and returns 0 amounts.
            int FinancialYear = (int)Scalar("SELECT ISNULL(MAX(FinancialYear), 0) FROM SanadKala WHERE GOperID = @GOperID", cmd => cmd.Parameters.AddWithValue("@GOperID", GOperID), sqlcon, sqlTran, DatabaseName);
            AbsorbedCost(GOperID, 151, FinancialYear, out AbsPayment, out AbsHead, sqlcon, sqlTran, DatabaseName);
            // Read from the kardex, so it reflects pricing only after the write-back.
            return GetSumMaterialsForProduct(GOperID, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The warehouse a transfer leaves.
        /// </summary>
        public static Guid SelectSInv(Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT GFromInvID FROM tblTransfer WHERE GTransferID = @GOperID";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            // ExecuteScalar returns null when no transfer matches, and that value goes to
            // DbValue.ToGuid as it is.
            Guid result = DbValue.ToGuid(cmd.ExecuteScalar());
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return result;
        }

        /// <summary>
        /// The warehouse that took the consignment item in under the operation.
        /// </summary>
        public static Guid SelectBSInv(Guid GOperID, Guid GKalaID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // TOP 1 without ORDER BY picks one of the warehouses when the item came in to more
            // than one under the operation.
            cmd.CommandText = "SELECT TOP 1 GInvID FROM SanadKala WHERE GOperID = @GOperID AND GKalaID = @GKalaID AND Varede > 0";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@GKalaID", GKalaID);
            Guid result = DbValue.ToGuid(cmd.ExecuteScalar());
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return result;
        }

        /// <summary>
        /// Writes the costs of the pricing pass into the kardex.
        /// </summary>
        public static void UpdateSanadKalaFromTemp(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Copies every temp row, of any operation, over its kardex row; temp rows whose stock
            // row is gone are skipped by the inner join. The temp table is left intact for
            // UpdateOperationsFromTemp.
            Execute(@"UPDATE s SET UnitPrice = t.UnitPrice, TotalPrice = t.TotalPrice
  FROM SanadKala s INNER JOIN SanadKalaTemp t ON t.GSanadKalaID = s.GSanadKalaID", cmd => { }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Writes the costs of the pricing pass into the issue items (QfiPrice) and the transfer items
        /// (UnitPrice), then empties the temp table.
        /// </summary>
        public static void UpdateOperationsFromTemp(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // QfiPrice takes the sum of all temp rows of the issue and item, so stock rows of 300
            // and 200 give 500 on the item line. Transfer items take the largest unit price among
            // the transfer's rows of that item. Temp rows whose operation is not an issue or a
            // transfer match nothing. The closing DELETE empties the whole table, so the kardex
            // write-back has to run before this.
            Execute(@"UPDATE i SET QfiPrice = t.TotalPrice
  FROM tblOrderStockItems i
 INNER JOIN (SELECT GOperID, GKalaID, SUM(TotalPrice) AS TotalPrice FROM SanadKalaTemp GROUP BY GOperID, GKalaID) t
    ON t.GOperID = i.GOrderStockID AND t.GKalaID = i.GKalaID

UPDATE i SET UnitPrice = t.UnitPrice
  FROM tblTransferItems i
 INNER JOIN (SELECT GOperID, GKalaID, MAX(UnitPrice) AS UnitPrice FROM SanadKalaTemp GROUP BY GOperID, GKalaID) t
    ON t.GOperID = i.GTransferID AND t.GKalaID = i.GKalaID

DELETE FROM SanadKalaTemp", cmd => { }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Reversal rows of assembly and packing (code 10, made by returning an issue) take the unit cost
        /// of the row they reverse, up to ToDate.
        /// </summary>
        public static void SanadKalaFix10R(int FinancialYear, string ToDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Reads kardex UnitPrice, so it sees this pass's costs only after
            // UpdateSanadKalaFromTemp. SIGN(Varede) differing picks a row of the other direction
            // with a code below 10. Example: a reversal of 3 against a row costed at 109 gets 327.
            // Reversals with no such row are dropped by CROSS APPLY and keep their price; with
            // several candidates TOP 1 takes any one.
            Execute(@"UPDATE r SET UnitPrice = o.UnitPrice, TotalPrice = o.UnitPrice * (r.Varede + r.Sadere)
  FROM SanadKala r
 CROSS APPLY (SELECT TOP 1 s.UnitPrice FROM SanadKala s
               WHERE s.GOperID = r.GOperID AND s.GKalaID = r.GKalaID AND ISNULL(s.OperKindCode, 0) < 10
                 AND SIGN(s.Varede) <> SIGN(r.Varede)) o
 WHERE r.FinancialYear = @FinancialYear AND r.OperDate <= @ToDate AND r.OperKind IN (140, 141) AND r.OperKindCode = 10", cmd =>
            {
                cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// After costing, the draft receipts and issues of the range become final (status 2).
        /// </summary>
        public static void Update_Resid_Havale_Status(string FromDate, string ToDate, int FinancialYear, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Only status-1 documents move, so running it again over the same range changes
            // nothing more; both date bounds are inclusive.
            Execute(@"UPDATE tblReceiptStock SET FinalStatusCode = 2
 WHERE FinancialYear = @FinancialYear AND ReceiptStockDate BETWEEN @FromDate AND @ToDate AND FinalStatusCode = 1
UPDATE tblOrderStock SET FinalStatusCode = 2
 WHERE FinancialYear = @FinancialYear AND OrderStockDate BETWEEN @FromDate AND @ToDate AND FinalStatusCode = 1", cmd =>
            {
                cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
                cmd.Parameters.AddWithValue("@FromDate", FromDate);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The operations of the range, one row per operation and warehouse, with the operation's
        /// party as GSubDetailID (the receipt's customer or the issue's sub-detail). Transfer issues
        /// (kind 134, code 10) are left out unless OrderSadere is set.
        /// </summary>
        public static DataSet SelectOperationForSanad(string FromDate, string ToDate, bool OrderSadere, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Filtered by date and kind only, not by financial year. The receipt's customer wins
            // over the issue's GTafzilID, and the literal fills in when the operation is neither
            // or both are NULL. DISTINCT leaves one row per operation, warehouse, kind, code and
            // party.
            return Fill(@"SELECT DISTINCT s.GOperID, s.GInvID, s.OperKind, ISNULL(s.OperKindCode, 0) AS OperKindCode,
       COALESCE(r.GCustID, o.GTafzilID, " + EmptyGuid + @") AS GSubDetailID
  FROM SanadKala s
  LEFT JOIN tblReceiptStock r ON r.GReceiptStockID = s.GOperID
  LEFT JOIN tblOrderStock o ON o.GOrderStockID = s.GOperID
 WHERE s.OperDate BETWEEN @FromDate AND @ToDate
   AND (@OrderSadere = 1 OR NOT (s.OperKind = 134 AND ISNULL(s.OperKindCode, 0) = 10))", cmd =>
            {
                cmd.Parameters.AddWithValue("@FromDate", FromDate);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
                cmd.Parameters.AddWithValue("@OrderSadere", OrderSadere);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The cost of the operation's stock rows in the warehouse.
        /// </summary>
        public static decimal GetSumPrice(Guid GOperID, Guid GInvID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Incoming and outgoing costs are added together; the sum is 0 when the operation has
            // no rows in that warehouse.
            return Scalar("SELECT ISNULL(SUM(TotalPrice), 0) FROM SanadKala WHERE GOperID = @GOperID AND GInvID = @GInvID", cmd =>
            {
                cmd.Parameters.AddWithValue("@GOperID", GOperID);
                cmd.Parameters.AddWithValue("@GInvID", GInvID);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The cost (QfiPrice) of an issue's items from the warehouse: the award items when IsAward is
        /// set, the others when not.
        /// </summary>
        public static decimal GetSumPrice(Guid GOperID, Guid GInvID, bool IsAward, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // Lines with a NULL IsAward count as non-award, and IsAward goes to SQL as bit.
            return Scalar(@"SELECT ISNULL(SUM(i.QfiPrice), 0) FROM tblOrderStockItems i INNER JOIN tblOrderStock o ON o.GOrderStockID = i.GOrderStockID
 WHERE o.GOrderStockID = @GOperID AND o.GInvID = @GInvID AND ISNULL(i.IsAward, 0) = @IsAward", cmd =>
            {
                cmd.Parameters.AddWithValue("@GOperID", GOperID);
                cmd.Parameters.AddWithValue("@GInvID", GInvID);
                cmd.Parameters.AddWithValue("@IsAward", IsAward);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The debit lines of a sale issue, one per item account and sub-details; a group whose items
        /// carry no account comes back with an empty account.
        /// </summary>
        public static List<SanadradModel> GetBTSanadradDebit(Guid GOperID, Guid GInvID, bool IsAward, string MonthName, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Zero and negative groups are dropped by HAVING. Lines whose account columns are NULL
            // fall into one group together.
            cmd.CommandText = @"SELECT i.GAccID, i.GSubDetailID4, i.GSubDetailID5, i.GSubDetailID6, SUM(i.QfiPrice) AS Price
  FROM tblOrderStockItems i INNER JOIN tblOrderStock o ON o.GOrderStockID = i.GOrderStockID
 WHERE o.GOrderStockID = @GOperID AND o.GInvID = @GInvID AND ISNULL(i.IsAward, 0) = @IsAward
 GROUP BY i.GAccID, i.GSubDetailID4, i.GSubDetailID5, i.GSubDetailID6
HAVING SUM(i.QfiPrice) > 0";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@GInvID", GInvID);
            cmd.Parameters.AddWithValue("@IsAward", IsAward);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<SanadradModel>();
            while (MyReader.Read())
            {
                SanadradModel Article = new SanadradModel();
                Article.GAccID = DbValue.ToGuid(MyReader["GAccID"]);
                // The fourth sub-detail column goes into the model's plain GSubDetailID.
                Article.GSubDetailID = DbValue.ToGuid(MyReader["GSubDetailID4"]);
                Article.GSubDetailID5 = DbValue.ToGuid(MyReader["GSubDetailID5"]);
                Article.GSubDetailID6 = DbValue.ToGuid(MyReader["GSubDetailID6"]);
                Article.Debit = DbValue.ToDecimal(MyReader["Price"]);
                Article.Credit = 0;
                Article.CurrencyTypeName = "";
                // The Persian cost-of-sales text gets the caller's month name appended.
                Article.Description = "قیمت تمام شده کالای فروش رفته " + MonthName;
                mylist.Add(Article);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// Transfers of the range: per transfer and warehouse, the cost that came in (with the
        /// transfer's service costs on the receiving side) and went out, on the warehouse's account;
        /// then per service debit account, the service costs (CostPrice).
        /// </summary>
        public static DataSet GetTransferPrice(string FromDate, string ToDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // The first SELECT gives, per transfer, warehouse and warehouse account, the incoming
            // and outgoing kardex cost. The service cost c.Cost is added outside SUM and sits in
            // GROUP BY, so it is added once, and only on the destination warehouse's row. Example:
            // the destination takes in 1060 with services of 2 × 50, giving VaredePrice 1160; the
            // source shows SaderePrice 1060. The second SELECT totals service costs per debit
            // account with zero amounts elsewhere; CostPrice is converted to decimal(38,10) in the
            // first part so the union column takes a decimal type. Both parts come back as one
            // table.
            return Fill(@"SELECT ISNULL(i.GAccID, " + EmptyGuid + @") AS GAccID, ISNULL(i.GTafzilID, " + EmptyGuid + @") AS GTafzilID,
       ISNULL(i.GTafzilID5, " + EmptyGuid + @") AS GTafzilID5, ISNULL(i.GTafzilID6, " + EmptyGuid + @") AS GTafzilID6,
       SUM(CASE WHEN s.Varede > 0 THEN s.TotalPrice ELSE 0 END) + CASE WHEN s.GInvID = t.GToInvID THEN ISNULL(c.Cost, 0) ELSE 0 END AS VaredePrice,
       SUM(CASE WHEN s.Sadere > 0 THEN s.TotalPrice ELSE 0 END) AS SaderePrice,
       CONVERT(decimal(38, 10), 0) AS CostPrice,
       " + EmptyGuid + @" AS GDebitAccID, " + EmptyGuid + @" AS GDebitSubDetailID, " + EmptyGuid + @" AS GDebitSubDetailID5, " + EmptyGuid + @" AS GDebitSubDetailID6
  FROM SanadKala s
 INNER JOIN tblTransfer t ON t.GTransferID = s.GOperID
  LEFT JOIN tblInv i ON i.GInvID = s.GInvID
 OUTER APPLY (SELECT SUM(UnitPrice * Quantity) AS Cost FROM tblTransferService WHERE GTransferId = t.GTransferID) c
 WHERE s.OperKind = 135 AND t.TransferDate BETWEEN @FromDate AND @ToDate
 GROUP BY t.GTransferID, t.GToInvID, s.GInvID, c.Cost, i.GAccID, i.GTafzilID, i.GTafzilID5, i.GTafzilID6
UNION ALL
SELECT " + EmptyGuid + @", " + EmptyGuid + @", " + EmptyGuid + @", " + EmptyGuid + @", 0, 0, SUM(ts.UnitPrice * ts.Quantity),
       ISNULL(ts.GDebitAccID, " + EmptyGuid + @"), ISNULL(ts.GDebitSubDetailID, " + EmptyGuid + @"),
       ISNULL(ts.GDebitSubDetailID5, " + EmptyGuid + @"), ISNULL(ts.GDebitSubDetailID6, " + EmptyGuid + @")
  FROM tblTransferService ts INNER JOIN tblTransfer t ON t.GTransferID = ts.GTransferId
 WHERE t.TransferDate BETWEEN @FromDate AND @ToDate
 GROUP BY ts.GDebitAccID, ts.GDebitSubDetailID, ts.GDebitSubDetailID5, ts.GDebitSubDetailID6", cmd =>
            {
                cmd.Parameters.AddWithValue("@FromDate", FromDate);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The other side of the goods sent to contractors (kind 149) in the range: per item account,
        /// what was sent out less what came back, as a debit (or a credit when more came back).
        /// </summary>
        public static List<SanadradModel> GetKalaFromPymankar(string FromDate, string ToDate, string MonthName, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Outgoing rows count positive and the rest negative. Each stock row is matched to the
            // issue item line of the same operation and item for its account; rows with no
            // matching line group under a NULL account. Example: 1000 sent and 400 returned give
            // 600; 300 sent and 500 returned give -200.
            cmd.CommandText = @"SELECT i.GAccID, i.GSubDetailID4, i.GSubDetailID5, i.GSubDetailID6,
       SUM(CASE WHEN s.Sadere > 0 THEN s.TotalPrice ELSE -s.TotalPrice END) AS Price
  FROM SanadKala s
  LEFT JOIN tblOrderStockItems i ON i.GOrderStockID = s.GOperID AND i.GKalaID = s.GKalaID
 WHERE s.OperKind = 149 AND s.OperDate BETWEEN @FromDate AND @ToDate
 GROUP BY i.GAccID, i.GSubDetailID4, i.GSubDetailID5, i.GSubDetailID6
HAVING SUM(CASE WHEN s.Sadere > 0 THEN s.TotalPrice ELSE -s.TotalPrice END) <> 0";
            cmd.Parameters.AddWithValue("@FromDate", FromDate);
            cmd.Parameters.AddWithValue("@ToDate", ToDate);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<SanadradModel>();
            while (MyReader.Read())
            {
                decimal Price = DbValue.ToDecimal(MyReader["Price"]);
                SanadradModel Article = new SanadradModel();
                Article.GAccID = DbValue.ToGuid(MyReader["GAccID"]);
                Article.GSubDetailID = DbValue.ToGuid(MyReader["GSubDetailID4"]);
                Article.GSubDetailID5 = DbValue.ToGuid(MyReader["GSubDetailID5"]);
                Article.GSubDetailID6 = DbValue.ToGuid(MyReader["GSubDetailID6"]);
                // A positive total becomes a debit and a negative one a credit of the same size:
                // -200 becomes credit 200.
                Article.Debit = Price > 0 ? Price : 0;
                Article.Credit = Price < 0 ? -Price : 0;
                Article.CurrencyTypeName = "";
                Article.Description = "قیمت تمام شده کالای نزد پیمانکار " + MonthName;
                mylist.Add(Article);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// The items of an issue from the warehouse with their cost (QfiPrice), item account and
        /// sub-details, and the issue's own sub-detail (GTafzilID). The caller closes the reader.
        /// </summary>
        public static IDataReader SelectOrderStockItems(Guid GOperID, Guid GInvID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"SELECT i.QfiPrice, i.GAccID, i.GSubDetailID4, i.GSubDetailID5, i.GSubDetailID6, o.GTafzilID
  FROM tblOrderStockItems i INNER JOIN tblOrderStock o ON o.GOrderStockID = i.GOrderStockID
 WHERE o.GOrderStockID = @GOperID AND o.GInvID = @GInvID";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            cmd.Parameters.AddWithValue("@GInvID", GInvID);
            // Returns the reader still open and never calls CloseConnection, so the connection
            // stays as ConfigureCommand left it until the caller is done reading.
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// One row for a purchase return: the amount its voucher credits to the warehouse
        /// (MasterQFiPrice) and its items' cost (QfiPrice). The caller closes the reader.
        /// </summary>
        public static IDataReader SelectOrderStockItems_RetBuy(Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // MasterQFiPrice sums the credits on the issue's own voucher (GSanadID) that post to
            // the account of the issue's warehouse; QfiPrice sums the issue's item costs. Either
            // is 0 when nothing matches, and an unknown issue id gives no row at all.
            cmd.CommandText = @"SELECT ISNULL((SELECT SUM(sr.Credit) FROM tblSanadrad sr INNER JOIN tblInv v ON v.GAccID = sr.GAccID
                WHERE sr.GSanadID = o.GSanadID AND v.GInvID = o.GInvID), 0) AS MasterQFiPrice,
       ISNULL((SELECT SUM(i.QfiPrice) FROM tblOrderStockItems i WHERE i.GOrderStockID = o.GOrderStockID), 0) AS QfiPrice
  FROM tblOrderStock o WHERE o.GOrderStockID = @GOperID";
            cmd.Parameters.AddWithValue("@GOperID", GOperID);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Productions of the range: IsKala tells goods from service production, PGInvID is the product
        /// warehouse, and GAccId with its sub-details balances a service production.
        /// </summary>
        public static DataSet SelectForSanadProduction(string FromDate, string ToDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // A NULL IsKala is read as goods production. The range is compared against
            // dbo.DateMDToSHD2's output, not the raw ProductionDate, and no financial year filter
            // applies.
            return Fill(@"SELECT GProductionId AS GOperID, ISNULL(IsKala, 1) AS IsKala, ISNULL(GInvID, " + EmptyGuid + @") AS PGInvID,
       ISNULL(GAccId, " + EmptyGuid + @") AS GAccId, ISNULL(GSubDetailId, " + EmptyGuid + @") AS GSubDetailId,
       ISNULL(GSubDetailId5, " + EmptyGuid + @") AS GSubDetailId5, ISNULL(GSubDetailId6, " + EmptyGuid + @") AS GSubDetailId6
  FROM Production WHERE dbo.DateMDToSHD2(ProductionDate) BETWEEN @FromDate AND @ToDate", cmd =>
            {
                cmd.Parameters.AddWithValue("@FromDate", FromDate);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Product completions of the range.
        /// </summary>
        public static DataSet SelectForSanadPinpProduct(string FromDate, string ToDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            return Fill("SELECT GPinpProductID AS GOperID FROM PinpProduct WHERE PinpProductDate BETWEEN @FromDate AND @ToDate", cmd =>
            {
                cmd.Parameters.AddWithValue("@FromDate", FromDate);
                cmd.Parameters.AddWithValue("@ToDate", ToDate);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Per warehouse, the cost of the operation's incoming (vp) and outgoing (sp) rows.
        /// </summary>
        public static DataSet GetProductionPrice(Guid GOperID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // One row per warehouse. Example: materials of 1000 leave warehouse A and products
            // worth 1200 enter warehouse B, giving A with vp 0 and sp 1000 and B with vp 1200 and
            // sp 0.
            return Fill(@"SELECT GInvID, SUM(CASE WHEN Varede > 0 THEN TotalPrice ELSE 0 END) AS vp, SUM(CASE WHEN Sadere > 0 THEN TotalPrice ELSE 0 END) AS sp
  FROM SanadKala WHERE GOperID = @GOperID GROUP BY GInvID", cmd => cmd.Parameters.AddWithValue("@GOperID", GOperID), sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Per stock row of the operation in the warehouse, its cost as incoming (vp) or outgoing (sp).
        /// </summary>
        public static DataSet GetSanadKalaPrice(Guid GOperID, Guid GInvID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            // One row per stock row, not grouped; a row with both Varede and Sadere at 0 shows 0
            // in both columns.
            return Fill(@"SELECT CASE WHEN Varede > 0 THEN TotalPrice ELSE 0 END AS vp, CASE WHEN Sadere > 0 THEN TotalPrice ELSE 0 END AS sp
  FROM SanadKala WHERE GOperID = @GOperID AND GInvID = @GInvID", cmd =>
            {
                cmd.Parameters.AddWithValue("@GOperID", GOperID);
                cmd.Parameters.AddWithValue("@GInvID", GInvID);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// The production voucher settings (accounts of absorbed labour, overhead, materials and
        /// contractors). The caller closes the reader.
        /// </summary>
        public static IDataReader SelectIndustrySanadSetting(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // TOP 1 without ORDER BY returns one settings row even if the table holds more; the
            // reader is returned open, as in SelectOrderStockItems.
            cmd.CommandText = "SELECT TOP 1 * FROM IndustrySanadSetting";
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// The year-month links of the given type whose voucher date falls in the range.
        /// </summary>
        public static List<YearMonthSanadModel> SelectYearMonthSanadByDate(int FinancialYear, string FromDate, string ToDate, int YearMonthSanadTypeCode, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"SELECT FinancialYear, Month, GSanadID, YearMonthSanadTypeCode, SanadDate FROM YearMonthSanad
 WHERE FinancialYear = @FinancialYear AND YearMonthSanadTypeCode = @YearMonthSanadTypeCode AND SanadDate BETWEEN @FromDate AND @ToDate";
            cmd.Parameters.AddWithValue("@FinancialYear", FinancialYear);
            cmd.Parameters.AddWithValue("@YearMonthSanadTypeCode", YearMonthSanadTypeCode);
            cmd.Parameters.AddWithValue("@FromDate", FromDate);
            cmd.Parameters.AddWithValue("@ToDate", ToDate);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<YearMonthSanadModel>();
            while (MyReader.Read())
            {
                YearMonthSanadModel mmdl = new YearMonthSanadModel();
                mmdl.FinancialYear = DbValue.ToInt(MyReader["FinancialYear"]);
                // Month is stored in the model as a byte.
                mmdl.Month = (byte)DbValue.ToInt(MyReader["Month"]);
                mmdl.GSanadID = DbValue.ToGuid(MyReader["GSanadID"]);
                mmdl.YearMonthSanadTypeCode = DbValue.ToInt(MyReader["YearMonthSanadTypeCode"]);
                mmdl.SanadDate = DbValue.ToStr(MyReader["SanadDate"]);
                mylist.Add(mmdl);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return mylist;
        }

        /// <summary>
        /// Adds one year-month link row; DeleteYearMonthSanad removes links by voucher and type.
        /// </summary>
        public static void InsertYearMonthSanad(YearMonthSanadModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            Execute(@"INSERT INTO YearMonthSanad (FinancialYear, Month, GSanadID, YearMonthSanadTypeCode, SanadDate)
VALUES (@FinancialYear, @Month, @GSanadID, @YearMonthSanadTypeCode, @SanadDate)", cmd =>
            {
                cmd.Parameters.AddWithValue("@FinancialYear", mmdl.FinancialYear);
                cmd.Parameters.AddWithValue("@Month", mmdl.Month);
                cmd.Parameters.AddWithValue("@GSanadID", mmdl.GSanadID);
                cmd.Parameters.AddWithValue("@YearMonthSanadTypeCode", mmdl.YearMonthSanadTypeCode);
                cmd.Parameters.AddWithValue("@SanadDate", DbValue.From(mmdl.SanadDate));
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Only voucher and type are matched, so every link of that voucher and type is removed,
        /// whatever its year or month.
        /// </summary>
        public static void DeleteYearMonthSanad(YearMonthSanadModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            Execute("DELETE FROM YearMonthSanad WHERE GSanadID = @GSanadID AND YearMonthSanadTypeCode = @YearMonthSanadTypeCode", cmd =>
            {
                cmd.Parameters.AddWithValue("@GSanadID", mmdl.GSanadID);
                cmd.Parameters.AddWithValue("@YearMonthSanadTypeCode", mmdl.YearMonthSanadTypeCode);
            }, sqlcon, sqlTran, DatabaseName);
        }

        /// <summary>
        /// Shared runner for statements that return nothing: addParameters fills the command's
        /// parameters before it runs. Callers that add none pass an empty lambda.
        /// </summary>
        private static void Execute(string sql, Action<System.Data.SqlClient.SqlCommand> addParameters, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = sql;
            addParameters(cmd);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Converts the first column of the first row; the queries passed in use ISNULL or MAX, so
        /// a value always comes back.
        /// </summary>
        private static decimal Scalar(string sql, Action<System.Data.SqlClient.SqlCommand> addParameters, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = sql;
            addParameters(cmd);
            decimal result = DbValue.ToDecimal(cmd.ExecuteScalar());
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return result;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens the connection itself when it is closed and restores that
        /// state afterwards. Each result set becomes one table, so a UNION ALL query fills a single
        /// table.
        /// </summary>
        private static DataSet Fill(string sql, Action<System.Data.SqlClient.SqlCommand> addParameters, System.Data.SqlClient.SqlConnection sqlcon, System.Data.SqlClient.SqlTransaction sqlTran, string DatabaseName)
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = sql;
            addParameters(cmd);
            DataSet ds = new DataSet();
            new System.Data.SqlClient.SqlDataAdapter(cmd).Fill(ds);
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            return ds;
        }
    }
}
