/*
 * Finds protested receivable cheques dated on or after a lookback start and reports each one as a
 * critical finding. The run's JSON config gives the window, minimum amount and row cap, and the
 * repository query uses them. TreasuryChequeAgentSupport.BuildResult then maps each row to a
 * finding through the lambda and also receives both stopwatches.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Agents.Treasury
{
    public sealed class ChequeProtestAgent : ITorrevanAgent
    {
        private readonly ITreasuryChequeMonitorRepository _repository;

        public ChequeProtestAgent(ITreasuryChequeMonitorRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public string AgentCode => "TREASURY.CHEQUE.PROTEST";

        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var config = TreasuryChequeAgentSupport.ParseJson(context.ConfigJson);
            // The default is 30 and 1 and 3650 are passed as bounds; with 30, the start date is
            // the day 30 days before today.
            var lookbackDays = TreasuryChequeAgentSupport.ReadInt(config, "LookbackDays", 30, 1, 3650);
            var minimumAmount = TreasuryChequeAgentSupport.ReadDecimal(config, "MinimumAmount", 0m);
            var maxRows = TreasuryChequeAgentSupport.ReadInt(config, "MaxRows", 500, 1, 2000);
            var fromPersian = TreasuryChequeAgentSupport.ToPersianDate(DateTime.Today.AddDays(-lookbackDays));
            // Both stopwatches start after config parsing. db is stopped straight after the query,
            // so it times only the repository call, while total is passed on still running.
            var total = Stopwatch.StartNew();
            var db = Stopwatch.StartNew();
            var rows = _repository.GetProtested(context.DatabaseName, fromPersian, minimumAmount, maxRows);
            db.Stop();
            // The fingerprint puts the cheque GUID in N format (32 hex digits, no hyphens) after a
            // fixed prefix, so the same cheque gives the same fingerprint on every run. A missing
            // bank or customer protest date is shown as "-".
            return TreasuryChequeAgentSupport.BuildResult(rows, total, db, row => new AgentFinding
            {
                FindingType = "CHEQUE_PROTEST",
                Severity = FindingSeverity.Critical,
                EntityType = "RECEIVABLE_CHEQUE",
                EntityId = row.ChequeGuid.ToString("D"),
                Title = "چک دریافتنی در وضعیت واخواست قرار دارد",
                Description = TreasuryChequeAgentSupport.BuildDescription(row, "واخواست بانک: " + (row.ProtestFromBankDate ?? "-") + " | واخواست مشتری: " + (row.ProtestFromCustomerDate ?? "-")),
                Fingerprint = "CHKPROTEST:" + row.ChequeGuid.ToString("N"),
                DetectedDate = DateTime.UtcNow,
                DataJson = TreasuryChequeAgentSupport.BuildDataJson(row)
            }, cancellationToken);
        }
    }
}
