/*
 * Declares the treasury alert queries run against a company database. They cover cheque overdue,
 * status, collection, return, date-agreement, duplicate and amount checks; due and overdue windows
 * for payables and receivables; cash and bank balances; bank reconciliation issues and unmatched
 * bank transactions; plus an aggregate snapshot. Each list query takes a maxRows cap and, where it
 * applies, a date window and a minimum amount.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Treasury
{
    public interface ITreasuryRepository
    {
        IReadOnlyList<TreasuryAlertItem> GetChequeOverdue(string databaseName, string fromDate, string toDate, decimal minimumAmount, int maxRows);
        /// <summary>
        /// Status anomalies and duplicate cheques take no date or amount filter, only a row cap.
        /// </summary>
        IReadOnlyList<TreasuryAlertItem> GetChequeStatusAnomalies(string databaseName, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetChequeCollectionPending(string databaseName, string toDate, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetReturnedCheques(string databaseName, string fromDate, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetChequeDateAgreements(string databaseName, string fromDate, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetDuplicateCheques(string databaseName, int maxRows);
        /// <summary>
        /// Besides the receipt start date and minimum amount, the amount-anomaly check takes a
        /// separate decimal multiplier.
        /// </summary>
        IReadOnlyList<TreasuryAlertItem> GetChequeAmountAnomalies(string databaseName, string receiptFromDate, decimal minimumAmount, decimal multiplier, int maxRows);
        /// <summary>
        /// The payable and receivable due and overdue queries share the same from and to window and
        /// minimum amount parameters.
        /// </summary>
        IReadOnlyList<TreasuryAlertItem> GetPayableDue(string databaseName, string fromDate, string toDate, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetPayableOverdue(string databaseName, string fromDate, string toDate, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetReceivableDue(string databaseName, string fromDate, string toDate, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetReceivableOverdue(string databaseName, string fromDate, string toDate, decimal minimumAmount, int maxRows);
        /// <summary>
        /// The balance, reconciliation and unmatched-transaction queries take only the database and
        /// a row cap.
        /// </summary>
        IReadOnlyList<TreasuryAlertItem> GetCashBalances(string databaseName, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetBankBalances(string databaseName, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetBankReconciliationIssues(string databaseName, int maxRows);
        IReadOnlyList<TreasuryAlertItem> GetUnmatchedBankTransactions(string databaseName, int maxRows);
        /// <summary>
        /// The snapshot returns a single object rather than a list, built from today, a horizon
        /// date and an overdue start date.
        /// </summary>
        TreasurySnapshot GetSnapshot(string databaseName, string today, string horizonDate, string overdueFromDate);
    }
}
