/*
 * Declares treasury cheque monitoring queries, each taking a database, one date bound, a minimum
 * amount and a row cap. They cover cheques stuck in the cashbox, cheques pending bank deposit,
 * cheques missing Sayad registration, returned cheques needing follow-up, and protested cheques.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Treasury
{
    public interface ITreasuryChequeMonitorRepository
    {
        IReadOnlyList<TreasuryChequeMonitorItem> GetStuckInCashbox(string databaseName, string receiptDateTo, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryChequeMonitorItem> GetBankDepositPending(string databaseName, string dueDateTo, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryChequeMonitorItem> GetMissingSayadRegistration(string databaseName, string dueDateTo, decimal minimumAmount, int maxRows);
        IReadOnlyList<TreasuryChequeMonitorItem> GetReturnFollowup(string databaseName, string returnDateTo, decimal minimumAmount, int maxRows);
        /// <summary>
        /// Unlike the other four queries, which take an upper date bound, this one takes a start
        /// date, protestDateFrom.
        /// </summary>
        IReadOnlyList<TreasuryChequeMonitorItem> GetProtested(string databaseName, string protestDateFrom, decimal minimumAmount, int maxRows);
    }
}
