/*
 * Reads treasury alert lists and a one-row summary snapshot from a SQL Server database chosen per
 * call. Each public alert method holds a fixed SQL text that returns up to eleven columns in a
 * shared positional order. It passes that text through QueryCheque, QueryPayable or
 * QueryReceivable into QueryGeneric, which opens a connection from a per-database factory, binds
 * only the parameters named in the SQL and maps every row into a TreasuryAlertItem. GetSnapshot
 * runs its own single-row query of scalar subqueries and derives a projected balance from them.
 * The root connection factory given to the constructor is the only state shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Treasury
{
    /// <summary>
    /// Every alert query here selects its columns in the same order: guid, id, number, date,
    /// amount, name, description, status, OperKind, then two extra text columns. QueryGeneric reads
    /// them by position, so a new query must keep that order, using NULL or N'' for slots it does
    /// not fill.
    /// </summary>
    public sealed class TreasuryRepository : ITreasuryRepository
    {
        /// <summary>
        /// Root factory from which a database-specific factory is derived on each call through
        /// ForDatabase, so one repository instance can serve many databases.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        /// <summary>
        /// A null factory is rejected here, so later calls can use _rootFactory without checking
        /// it.
        /// </summary>
        public TreasuryRepository(SqlConnectionFactory rootFactory)
        {
            _rootFactory = rootFactory ?? throw new ArgumentNullException(nameof(rootFactory));
        }

        /// <summary>
        /// Selects cheque rows whose SarDate lies in the half-open range from fromDate up to but
        /// excluding toDate, whose CheckPrice is at least minimumAmount, and whose OperKind is in
        /// the listed set. Results are ordered by SarDate, then by larger CheckPrice first, and are
        /// capped at maxRows.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetChequeOverdue(
            string databaseName,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(cs.CashName,N''),ISNULL(an.AccountNo,N'')
FROM dbo.tblChkd c WITH (NOLOCK)
LEFT JOIN dbo.Cash cs WITH (NOLOCK) ON cs.GCashID=c.GCashID
LEFT JOIN dbo.tblAccountNo an WITH (NOLOCK) ON an.GAccountId=c.GAccountId
WHERE c.SarDate>=@FromDate AND c.SarDate<@ToDate AND c.CheckPrice>=@MinimumAmount
  AND c.OperKind IN (100,13,119,120,128,129)
ORDER BY c.SarDate,c.CheckPrice DESC,c.ChkdID;";
            // The SQL names @MaxRows, @MinimumAmount, @FromDate and @ToDate, so QueryGeneric binds
            // all four; no multiplier is used.
            return QueryCheque(databaseName, "ChequeOverdue", sql, maxRows, minimumAmount, fromDate, toDate, null, null);
        }

        /// <summary>
        /// Flags cheques whose OperKind is one of six values but whose date column for that kind is
        /// blank. Each OperKind is checked against its own date column. NULLIF(LTRIM(RTRIM(x)),'')
        /// turns NULL, empty and whitespace-only text all into NULL. For example, OperKind 122 with
        /// VosolDate holding only spaces trims to '', becomes NULL, and the row is returned.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetChequeStatusAnomalies(string databaseName, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(cs.CashName,N''),ISNULL(an.AccountNo,N'')
FROM dbo.tblChkd c WITH (NOLOCK)
LEFT JOIN dbo.Cash cs WITH (NOLOCK) ON cs.GCashID=c.GCashID
LEFT JOIN dbo.tblAccountNo an WITH (NOLOCK) ON an.GAccountId=c.GAccountId
WHERE (c.OperKind=121 AND NULLIF(LTRIM(RTRIM(c.NaghdDate)),'') IS NULL)
   OR (c.OperKind=122 AND NULLIF(LTRIM(RTRIM(c.VosolDate)),'') IS NULL)
   OR (c.OperKind=125 AND NULLIF(LTRIM(RTRIM(c.VakhastFromBankDate)),'') IS NULL)
   OR (c.OperKind=126 AND NULLIF(LTRIM(RTRIM(c.VakhastFromCustomerDate)),'') IS NULL)
   OR (c.OperKind=127 AND NULLIF(LTRIM(RTRIM(c.ReturnToCustomerDate)),'') IS NULL)
   OR (c.OperKind=128 AND NULLIF(LTRIM(RTRIM(c.ReturnFromCustomerDate)),'') IS NULL)
ORDER BY c.SarDate,c.ChkdID;";
            // Only @MaxRows occurs in this SQL, so the zero amount and null dates passed here are
            // never bound.
            return QueryCheque(databaseName, "ChequeStatusAnomaly", sql, maxRows, 0, null, null, null, null);
        }

        /// <summary>
        /// Lists OperKind 120 cheques dated on or before toDate, with the upper bound inclusive,
        /// and at least minimumAmount, where both VosolDate and VakhastFromBankDate are blank after
        /// trimming.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetChequeCollectionPending(
            string databaseName,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(cs.CashName,N''),ISNULL(an.AccountNo,N'')
FROM dbo.tblChkd c WITH (NOLOCK)
LEFT JOIN dbo.Cash cs WITH (NOLOCK) ON cs.GCashID=c.GCashID
LEFT JOIN dbo.tblAccountNo an WITH (NOLOCK) ON an.GAccountId=c.GAccountId
WHERE c.OperKind=120 AND c.SarDate<=@ToDate AND c.CheckPrice>=@MinimumAmount
  AND NULLIF(LTRIM(RTRIM(c.VosolDate)),'') IS NULL
  AND NULLIF(LTRIM(RTRIM(c.VakhastFromBankDate)),'') IS NULL
ORDER BY c.SarDate,c.CheckPrice DESC;";
            // fromDate is null here, but @FromDate does not occur in the SQL, so no null date
            // parameter is sent.
            return QueryCheque(databaseName, "ChequeCollectionPending", sql, maxRows, minimumAmount, null, toDate, null, null);
        }

        /// <summary>
        /// Lists cheques with OperKind 125, 126 or 127 whose effective date is on or after
        /// fromDate. The effective date is the first of VakhastFromBankDate,
        /// VakhastFromCustomerDate and ReturnToCustomerDate that is not empty, falling back to
        /// SarDate. If all three are empty, SarDate is compared. These NULLIF calls do not trim, so
        /// a value of spaces counts as set here, unlike in the other queries.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetReturnedCheques(
            string databaseName,
            string fromDate,
            decimal minimumAmount,
            int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(cs.CashName,N''),ISNULL(an.AccountNo,N'')
FROM dbo.tblChkd c WITH (NOLOCK)
LEFT JOIN dbo.Cash cs WITH (NOLOCK) ON cs.GCashID=c.GCashID
LEFT JOIN dbo.tblAccountNo an WITH (NOLOCK) ON an.GAccountId=c.GAccountId
WHERE c.CheckPrice>=@MinimumAmount AND c.OperKind IN (125,126,127)
  AND COALESCE(NULLIF(c.VakhastFromBankDate,''),NULLIF(c.VakhastFromCustomerDate,''),NULLIF(c.ReturnToCustomerDate,''),c.SarDate)>=@FromDate
ORDER BY c.SarDate DESC,c.CheckPrice DESC;";
            return QueryCheque(databaseName, "ChequeReturned", sql, maxRows, minimumAmount, fromDate, null, null, null);
        }

        /// <summary>
        /// Starts from tblTransChkd rows with OperKind 13 whose TransDate is on or after fromDate
        /// and joins each one to its cheque. A cheque with several such rows appears once per row.
        /// Extra1 carries OrginalSarDate and Extra2 carries TransDate, newest first.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetChequeDateAgreements(string databaseName, string fromDate, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(c.OrginalSarDate,N''),ISNULL(t.TransDate,N'')
FROM dbo.tblTransChkd t WITH (NOLOCK)
INNER JOIN dbo.tblChkd c WITH (NOLOCK) ON c.GChkdID=t.GChkdID
WHERE t.OperKind=13 AND t.TransDate>=@FromDate
ORDER BY t.TransDate DESC,c.ChkdID;";
            return QueryCheque(databaseName, "ChequeDateAgreement", sql, maxRows, 0, fromDate, null, null, null);
        }

        /// <summary>
        /// The CTE groups cheques with a non-blank CheckNo and a listed OperKind by CheckNo,
        /// SarDate and CheckPrice, and keeps only groups with more than one row. Each group is
        /// returned once, as its row with the smallest ChkdID, with the group size in Extra1. For
        /// example, three rows sharing number, date and price yield one item for the lowest ChkdID,
        /// with Extra1 "3".
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetDuplicateCheques(string databaseName, int maxRows)
        {
            const string sql = @"
;WITH d AS
(
 SELECT CheckNo,SarDate,CheckPrice,MIN(ChkdID) MinId,COUNT(*) Cnt
 FROM dbo.tblChkd WITH (NOLOCK)
 WHERE NULLIF(LTRIM(RTRIM(CheckNo)),'') IS NOT NULL
   AND OperKind IN (100,13,119,120,128,129)
 GROUP BY CheckNo,SarDate,CheckPrice
 HAVING COUNT(*)>1
)
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       CONVERT(nvarchar(50),d.Cnt),N''
FROM d INNER JOIN dbo.tblChkd c WITH (NOLOCK) ON c.ChkdID=d.MinId
ORDER BY d.Cnt DESC,c.CheckPrice DESC;";
            return QueryCheque(databaseName, "ChequeDuplicate", sql, maxRows, 0, null, null, null, null);
        }

        public IReadOnlyList<TreasuryAlertItem> GetChequeAmountAnomalies(
            string databaseName,
            string receiptFromDate,
            decimal minimumAmount,
            decimal multiplier,
            int maxRows)
        {
            const string sql = @"
DECLARE @AvgAmount decimal(18,2);
SELECT @AvgAmount=AVG(CONVERT(decimal(18,2),CheckPrice))
FROM dbo.tblChkd WITH (NOLOCK)
WHERE DaryaftDate>=@FromDate AND CheckPrice>=@MinimumAmount;
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       CONVERT(nvarchar(50),ISNULL(@AvgAmount,0)),CONVERT(nvarchar(50),@Multiplier)
FROM dbo.tblChkd c WITH (NOLOCK)
WHERE c.DaryaftDate>=@FromDate AND c.CheckPrice>=@MinimumAmount
  AND @AvgAmount>0 AND c.CheckPrice>=(@AvgAmount*@Multiplier)
ORDER BY c.CheckPrice DESC;";
            // receiptFromDate is bound as @FromDate. Because multiplier is non-nullable here, the
            // default of 3 in QueryGeneric does not apply.
            return QueryCheque(databaseName, "ChequeAmountAnomaly", sql, maxRows, minimumAmount, receiptFromDate, null, multiplier, null);
        }

        /// <summary>
        /// Upper bound inclusive: rows dated on toDate are counted as due.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetPayableDue(
            string databaseName,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            return QueryPayable(databaseName, "PayableDue", fromDate, toDate, minimumAmount, maxRows, false);
        }

        /// <summary>
        /// Upper bound exclusive: rows dated on toDate are left out, so a due and an overdue call
        /// with the same toDate do not both include that day.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetPayableOverdue(
            string databaseName,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            return QueryPayable(databaseName, "PayableOverdue", fromDate, toDate, minimumAmount, maxRows, true);
        }

        /// <summary>
        /// Due and overdue receivables run the identical query and differ only in the connection
        /// tag. Which rows count as overdue depends entirely on the date range the caller passes.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetReceivableDue(
            string databaseName,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            return QueryReceivable(databaseName, "ReceivableDue", fromDate, toDate, minimumAmount, maxRows);
        }

        public IReadOnlyList<TreasuryAlertItem> GetReceivableOverdue(
            string databaseName,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            return QueryReceivable(databaseName, "ReceivableOverdue", fromDate, toDate, minimumAmount, maxRows);
        }

        /// <summary>
        /// Returns every Cash row ordered by name, with CurrentPrice as Amount (0 when NULL). Date,
        /// status and the extra slots are blank, and OperKind is NULL.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetCashBalances(string databaseName, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GCashID,CONVERT(nvarchar(50),c.CashID),c.CashName,N'',ISNULL(c.CurrentPrice,0),N'',N'',N'',NULL,N'',N''
FROM dbo.Cash c WITH (NOLOCK)
ORDER BY c.CashName;";
            return QueryGeneric(databaseName, "CashBalance", sql, maxRows, 0, null, null, null);
        }

        /// <summary>
        /// Only active accounts are returned. Name carries AccountName, Number carries AccountNo,
        /// and Extra1 carries the bank name from the left join, or an empty string when there is no
        /// bank row.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetBankBalances(string databaseName, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) a.GAccountId,CONVERT(nvarchar(50),a.AccountId),a.AccountNo,N'',ISNULL(a.AccPrice,0),a.AccountName,N'',N'',NULL,
       ISNULL(b.BankName,N''),N''
FROM dbo.tblAccountNo a WITH (NOLOCK)
LEFT JOIN dbo.Bank b WITH (NOLOCK) ON b.GBankId=a.GBankID
WHERE a.IsActive=1
ORDER BY a.AccountName,a.AccountNo;";
            return QueryGeneric(databaseName, "BankBalance", sql, maxRows, 0, null, null, null);
        }

        /// <summary>
        /// Produces one row per reconciliation master that has detail lines with IsMogheyarat=1.
        /// Amount sums the absolute debit minus credit of those lines, and Extra1 counts them. For
        /// example, lines of 500 debit and 200 credit give Amount 700 and Extra1 "2". EntityId and
        /// Number both carry MoghayeratMosalsal.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetBankReconciliationIssues(string databaseName, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) m.GMoghayeratID,CONVERT(nvarchar(50),m.MoghayeratMosalsal),CONVERT(nvarchar(50),m.MoghayeratMosalsal),m.MoghayeratDate,
       SUM(ABS(ISNULL(d.Debit,0)-ISNULL(d.Credit,0))),ISNULL(m.MoghayeratDesc,N''),ISNULL(m.Status,N''),N'',NULL,
       CONVERT(nvarchar(50),COUNT(*)),N''
FROM dbo.MoghayeratBankiMaster m WITH (NOLOCK)
INNER JOIN dbo.MoghayeratBankiDetail d WITH (NOLOCK) ON d.GMoghayeratID=m.GMoghayeratID
WHERE d.IsMogheyarat=1
GROUP BY m.GMoghayeratID,m.MoghayeratMosalsal,m.MoghayeratDate,m.MoghayeratDesc,m.Status
ORDER BY m.MoghayeratDate DESC;";
            return QueryGeneric(databaseName, "BankReconciliation", sql, maxRows, 0, null, null, null);
        }

        /// <summary>
        /// Lists each detail line with IsMogheyarat=1, newest RegDate first. EntityId is a
        /// ROW_NUMBER over the same ordering, so the returned items are numbered 1, 2, 3 in order.
        /// Extra1 and Extra2 hold the raw debit and credit.
        /// </summary>
        public IReadOnlyList<TreasuryAlertItem> GetUnmatchedBankTransactions(string databaseName, int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) d.GMoghayeratDetailID,CONVERT(nvarchar(50),ROW_NUMBER() OVER(ORDER BY d.RegDate DESC)),ISNULL(d.PegiryNo,N''),d.RegDate,
       ABS(ISNULL(d.Debit,0)-ISNULL(d.Credit,0)),ISNULL(d.Description,N''),N'',N'',NULL,
       CONVERT(nvarchar(50),ISNULL(d.Debit,0)),CONVERT(nvarchar(50),ISNULL(d.Credit,0))
FROM dbo.MoghayeratBankiDetail d WITH (NOLOCK)
WHERE d.IsMogheyarat=1
ORDER BY d.RegDate DESC;";
            return QueryGeneric(databaseName, "BankUnmatched", sql, maxRows, 0, null, null, null);
        }

        /// <summary>
        /// Every total is computed in one round trip. Each amount subquery is wrapped in
        /// ISNULL(...,0), and each count comes from COUNT(*), so an empty table yields zeros rather
        /// than NULL. Due windows run from today through horizonDate inclusive, while overdue
        /// windows run from overdueFromDate up to but excluding today.
        /// </summary>
        public TreasurySnapshot GetSnapshot(string databaseName, string today, string horizonDate, string overdueFromDate)
        {
            const string sql = @"
SELECT
 (SELECT ISNULL(SUM(ISNULL(CurrentPrice,0)),0) FROM dbo.Cash WITH (NOLOCK)) CashBalance,
 (SELECT ISNULL(SUM(ISNULL(AccPrice,0)),0) FROM dbo.tblAccountNo WITH (NOLOCK) WHERE IsActive=1) BankBalance,
 (SELECT ISNULL(SUM(CheckPrice),0) FROM dbo.tblChkd WITH (NOLOCK) WHERE SarDate>=@Today AND SarDate<=@Horizon AND OperKind IN (100,13,119,120,128,129)) IncomingDue,
 (SELECT COUNT(*) FROM dbo.tblChkd WITH (NOLOCK) WHERE SarDate>=@Today AND SarDate<=@Horizon AND OperKind IN (100,13,119,120,128,129)) IncomingDueCount,
 (SELECT ISNULL(SUM(CheckPrice),0) FROM dbo.tblChkd WITH (NOLOCK) WHERE SarDate>=@OverdueFrom AND SarDate<@Today AND OperKind IN (100,13,119,120,128,129)) IncomingOverdue,
 (SELECT COUNT(*) FROM dbo.tblChkd WITH (NOLOCK) WHERE SarDate>=@OverdueFrom AND SarDate<@Today AND OperKind IN (100,13,119,120,128,129)) IncomingOverdueCount,
 (SELECT ISNULL(SUM(CONVERT(decimal(18,0),CheckPrice)),0) FROM dbo.tblCheckDetail WITH (NOLOCK) WHERE CheckDate>=@Today AND CheckDate<=@Horizon AND GPassID IS NULL AND GEbtalID IS NULL) OutgoingDue,
 (SELECT COUNT(*) FROM dbo.tblCheckDetail WITH (NOLOCK) WHERE CheckDate>=@Today AND CheckDate<=@Horizon AND GPassID IS NULL AND GEbtalID IS NULL) OutgoingDueCount,
 (SELECT ISNULL(SUM(CONVERT(decimal(18,0),CheckPrice)),0) FROM dbo.tblCheckDetail WITH (NOLOCK) WHERE CheckDate>=@OverdueFrom AND CheckDate<@Today AND GPassID IS NULL AND GEbtalID IS NULL) OutgoingOverdue,
 (SELECT COUNT(*) FROM dbo.tblCheckDetail WITH (NOLOCK) WHERE CheckDate>=@OverdueFrom AND CheckDate<@Today AND GPassID IS NULL AND GEbtalID IS NULL) OutgoingOverdueCount,
 (SELECT ISNULL(SUM(d.Price),0) FROM dbo.RequestPardakhtDetail d WITH (NOLOCK) WHERE d.RpdDate<=@Horizon AND d.GPardakhtId IS NULL AND d.EbtalDate IS NULL) PendingPaymentRequests,
 (SELECT COUNT(*) FROM dbo.RequestPardakhtDetail d WITH (NOLOCK) WHERE d.RpdDate<=@Horizon AND d.GPardakhtId IS NULL AND d.EbtalDate IS NULL) PendingPaymentRequestCount,
 (SELECT ISNULL(SUM(ABS(ISNULL(Debit,0)-ISNULL(Credit,0))),0) FROM dbo.MoghayeratBankiDetail WITH (NOLOCK) WHERE IsMogheyarat=1) UnresolvedBankDifference,
 (SELECT COUNT(*) FROM dbo.MoghayeratBankiDetail WITH (NOLOCK) WHERE IsMogheyarat=1) UnresolvedBankDifferenceCount;";

            // The tag passed here is separate from the "Torrevan.Agent/" plus app tags used by
            // QueryGeneric, keeping snapshot connections apart.
            SqlConnectionFactory factory = _rootFactory.ForDatabase(
                databaseName,
                "Torrevan.Agent/TreasurySnapshot");
            using (SqlConnection conn = factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // Applies the same 20-second limit used for the alert queries.
                cmd.CommandTimeout = 20;
                // The three dates go in as 10-character fixed-length strings. Unlike QueryGeneric,
                // null values here are not converted to DBNull.
                cmd.Parameters.Add("@Today", SqlDbType.Char, 10).Value = today;
                cmd.Parameters.Add("@Horizon", SqlDbType.Char, 10).Value = horizonDate;
                cmd.Parameters.Add("@OverdueFrom", SqlDbType.Char, 10).Value = overdueFromDate;

                conn.Open();
                // SingleRow matches the query, which returns exactly one row of scalar subqueries.
                using (SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    // If no row is read, a default-constructed snapshot is returned instead of
                    // null.
                    if (!rd.Read()) return new TreasurySnapshot();
                    TreasurySnapshot snapshot = new TreasurySnapshot
                    {
                        CashBalance = ToDecimal(rd, 0),
                        BankBalance = ToDecimal(rd, 1),
                        IncomingDue = ToDecimal(rd, 2),
                        IncomingDueCount = ToInt(rd, 3),
                        IncomingOverdue = ToDecimal(rd, 4),
                        IncomingOverdueCount = ToInt(rd, 5),
                        OutgoingDue = ToDecimal(rd, 6),
                        OutgoingDueCount = ToInt(rd, 7),
                        OutgoingOverdue = ToDecimal(rd, 8),
                        OutgoingOverdueCount = ToInt(rd, 9),
                        PendingPaymentRequests = ToDecimal(rd, 10),
                        PendingPaymentRequestCount = ToInt(rd, 11),
                        UnresolvedBankDifference = ToDecimal(rd, 12),
                        UnresolvedBankDifferenceCount = ToInt(rd, 13)
                    };
                    // Overdue totals and unresolved bank differences are reported but left out of
                    // the projection. For example, cash 100, bank 400, incoming due 50, outgoing
                    // due 120 and pending requests 30 give 100 + 400 + 50 − 120 − 30 = 400.
                    snapshot.ProjectedBalance = snapshot.CashBalance + snapshot.BankBalance
                        + snapshot.IncomingDue - snapshot.OutgoingDue
                        - snapshot.PendingPaymentRequests;
                    return snapshot;
                }
            }
        }

        /// <summary>
        /// Shares one SQL text for payable due and overdue; only the comparison operator on the
        /// upper date bound is spliced in, while every value stays a bound parameter. Rows with
        /// GPassID or GEbtalID set are excluded. CheckPrice is converted to decimal(18,0), with
        /// NULL treated as 0, both for the output and for the minimum comparison. Extra1 and Extra2
        /// carry the account name and number.
        /// </summary>
        private IReadOnlyList<TreasuryAlertItem> QueryPayable(
            string databaseName,
            string app,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows,
            bool overdue)
        {
            string sql = @"
SELECT TOP (@MaxRows) d.GSerialId,CONVERT(nvarchar(50),d.SerialId),CONVERT(nvarchar(50),d.CheckSerial),d.CheckDate,
       CONVERT(decimal(18,0),ISNULL(d.CheckPrice,0)),ISNULL(d.CheckFor,N''),ISNULL(d.CheckSubject,N''),ISNULL(d.CheckStatus,N''),d.OperKind,
       ISNULL(a.AccountName,N''),ISNULL(a.AccountNo,N'')
FROM dbo.tblCheckDetail d WITH (NOLOCK)
LEFT JOIN dbo.tblAccountNo a WITH (NOLOCK) ON a.GAccountId=d.GAccountId
WHERE d.CheckDate>=@FromDate AND d.CheckDate" + (overdue ? "<" : "<=") + @"@ToDate
  AND CONVERT(decimal(18,0),ISNULL(d.CheckPrice,0))>=@MinimumAmount
  AND d.GPassID IS NULL AND d.GEbtalID IS NULL
ORDER BY d.CheckDate, d.CheckPrice DESC;";
            return QueryCheque(databaseName, app, sql, maxRows, minimumAmount, fromDate, toDate, null, null);
        }

        /// <summary>
        /// Both date bounds are inclusive. The OperKind set is the same one used by the overdue,
        /// duplicate and snapshot cheque queries.
        /// </summary>
        private IReadOnlyList<TreasuryAlertItem> QueryReceivable(
            string databaseName,
            string app,
            string fromDate,
            string toDate,
            decimal minimumAmount,
            int maxRows)
        {
            const string sql = @"
SELECT TOP (@MaxRows) c.GChkdID,CONVERT(nvarchar(50),c.ChkdID),c.CheckNo,c.SarDate,c.CheckPrice,
       ISNULL(c.CheckFor,N''),ISNULL(c.CheckSubject,N''),ISNULL(c.CheckStatus,N''),c.OperKind,
       ISNULL(cs.CashName,N''),ISNULL(an.AccountNo,N'')
FROM dbo.tblChkd c WITH (NOLOCK)
LEFT JOIN dbo.Cash cs WITH (NOLOCK) ON cs.GCashID=c.GCashID
LEFT JOIN dbo.tblAccountNo an WITH (NOLOCK) ON an.GAccountId=c.GAccountId
WHERE c.SarDate>=@FromDate AND c.SarDate<=@ToDate AND c.CheckPrice>=@MinimumAmount
  AND c.OperKind IN (100,13,119,120,128,129)
ORDER BY c.SarDate,c.CheckPrice DESC;";
            return QueryCheque(databaseName, app, sql, maxRows, minimumAmount, fromDate, toDate, null, null);
        }

        /// <summary>
        /// Delegates to QueryGeneric, forwarding database, tag, SQL, row limit, minimum amount,
        /// dates and multiplier.
        /// </summary>
        private IReadOnlyList<TreasuryAlertItem> QueryCheque(
            string databaseName,
            string app,
            string sql,
            int maxRows,
            decimal minimumAmount,
            string fromDate,
            string toDate,
            decimal? multiplier,
            decimal? threshold)
        {
            return QueryGeneric(databaseName, app, sql, maxRows, minimumAmount, fromDate, toDate, multiplier);
        }

        /// <summary>
        /// Shared executor for every alert list: it validates input, binds parameters, runs the SQL
        /// and maps each row positionally into a TreasuryAlertItem. Results are materialized into a
        /// list before the connection is disposed.
        /// </summary>
        private IReadOnlyList<TreasuryAlertItem> QueryGeneric(
            string databaseName,
            string app,
            string sql,
            int maxRows,
            decimal minimumAmount,
            string fromDate,
            string toDate,
            decimal? multiplier)
        {
            // A blank database name fails before any connection is created.
            if (string.IsNullOrWhiteSpace(databaseName))
                throw new ArgumentException("Database name is required.", nameof(databaseName));
            // maxRows is clamped to 1..5000. For example, 0 becomes 1 and 10000 becomes 5000, so
            // TOP (@MaxRows) always gets a positive bounded value.
            if (maxRows < 1) maxRows = 1;
            if (maxRows > 5000) maxRows = 5000;

            List<TreasuryAlertItem> rows = new List<TreasuryAlertItem>();
            // The app name becomes part of the connection tag, so each alert kind is tagged
            // separately.
            SqlConnectionFactory factory = _rootFactory.ForDatabase(databaseName, "Torrevan.Agent/" + app);
            using (SqlConnection conn = factory.Create())
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandTimeout = 20;
                // Each parameter is bound only when its name appears in the SQL text, compared
                // without regard to case. A query that uses a new parameter name needs a matching
                // branch here, or SQL Server will report it as undeclared.
                if (sql.IndexOf("@MaxRows", StringComparison.OrdinalIgnoreCase) >= 0)
                    cmd.Parameters.Add("@MaxRows", SqlDbType.Int).Value = maxRows;
                if (sql.IndexOf("@MinimumAmount", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The minimum amount is declared as decimal(18,0), matching the decimal(18,0)
                    // conversions applied to prices in the payable query.
                    SqlParameter p = cmd.Parameters.Add("@MinimumAmount", SqlDbType.Decimal);
                    p.Precision = 18;
                    p.Scale = 0;
                    p.Value = minimumAmount;
                }
                if (sql.IndexOf("@FromDate", StringComparison.OrdinalIgnoreCase) >= 0)
                    cmd.Parameters.Add("@FromDate", SqlDbType.Char, 10).Value = fromDate ?? (object)DBNull.Value;
                if (sql.IndexOf("@ToDate", StringComparison.OrdinalIgnoreCase) >= 0)
                    cmd.Parameters.Add("@ToDate", SqlDbType.Char, 10).Value = toDate ?? (object)DBNull.Value;
                if (sql.IndexOf("@Multiplier", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    SqlParameter p = cmd.Parameters.Add("@Multiplier", SqlDbType.Decimal);
                    p.Precision = 18;
                    p.Scale = 4;
                    // A missing multiplier defaults to 3. It is declared with four decimal places.
                    p.Value = multiplier ?? 3m;
                }

                conn.Open();
                // SequentialAccess requires columns to be read in increasing index order. The
                // initializer below reads index 0 through 10 in turn, checking IsDBNull before
                // GetValue at each index; reading them out of order would throw.
                using (SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (rd.Read())
                    {
                        rows.Add(new TreasuryAlertItem
                        {
                            EntityGuid = rd.IsDBNull(0) ? Guid.Empty : rd.GetGuid(0),
                            EntityId = rd.IsDBNull(1) ? null : Convert.ToString(rd.GetValue(1)),
                            Number = rd.IsDBNull(2) ? null : Convert.ToString(rd.GetValue(2)).Trim(),
                            Date = rd.IsDBNull(3) ? null : Convert.ToString(rd.GetValue(3)).Trim(),
                            Amount = ToDecimal(rd, 4),
                            Name = rd.IsDBNull(5) ? null : Convert.ToString(rd.GetValue(5)),
                            Description = rd.IsDBNull(6) ? null : Convert.ToString(rd.GetValue(6)),
                            Status = rd.IsDBNull(7) ? null : Convert.ToString(rd.GetValue(7)),
                            OperKind = rd.IsDBNull(8) ? (byte?)null : Convert.ToByte(rd.GetValue(8)),
                            Extra1 = rd.FieldCount > 9 && !rd.IsDBNull(9) ? Convert.ToString(rd.GetValue(9)) : null,
                            Extra2 = rd.FieldCount > 10 && !rd.IsDBNull(10) ? Convert.ToString(rd.GetValue(10)) : null
                        });
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Maps DBNull to 0 and converts any other numeric type, such as money or bigint, through
        /// Convert.ToDecimal.
        /// </summary>
        private static decimal ToDecimal(IDataRecord rd, int index)
        {
            return rd.IsDBNull(index) ? 0m : Convert.ToDecimal(rd.GetValue(index));
        }

        /// <summary>
        /// Maps DBNull to 0, so a missing count reads as zero instead of throwing.
        /// </summary>
        private static int ToInt(IDataRecord rd, int index)
        {
            return rd.IsDBNull(index) ? 0 : Convert.ToInt32(rd.GetValue(index));
        }
    }
}
