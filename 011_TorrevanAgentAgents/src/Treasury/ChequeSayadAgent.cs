/*
 * Looks forward rather than back: it asks for cheques with missing Sayad registration up to
 * LeadDays from today and reports each as a warning. Config values are read from the run's JSON
 * before the query is timed. TreasuryChequeAgentSupport.BuildResult turns each row into a finding
 * through the lambda.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Agents.Treasury
{
    public sealed class ChequeSayadAgent : ITorrevanAgent
    {
        private readonly ITreasuryChequeMonitorRepository _repository;

        public ChequeSayadAgent(ITreasuryChequeMonitorRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public string AgentCode => "TREASURY.CHEQUE.SAYAD";

        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var config = TreasuryChequeAgentSupport.ParseJson(context.ConfigJson);
            // 0 and 365 are passed as bounds, so LeadDays may be 0, which makes the bound today
            // itself; the default 15 gives today plus 15 days.
            var leadDays = TreasuryChequeAgentSupport.ReadInt(config, "LeadDays", 15, 0, 365);
            var minimumAmount = TreasuryChequeAgentSupport.ReadDecimal(config, "MinimumAmount", 0m);
            var maxRows = TreasuryChequeAgentSupport.ReadInt(config, "MaxRows", 500, 1, 2000);
            var toPersian = TreasuryChequeAgentSupport.ToPersianDate(DateTime.Today.AddDays(leadDays));
            var total = Stopwatch.StartNew();
            var db = Stopwatch.StartNew();
            var rows = _repository.GetMissingSayadRegistration(context.DatabaseName, toPersian, minimumAmount, maxRows);
            db.Stop();
            // The description embeds leadDays as ReadInt returned it, not the raw JSON text. The
            // fingerprint is built from the GUID in N format with a fixed prefix.
            return TreasuryChequeAgentSupport.BuildResult(rows, total, db, row => new AgentFinding
            {
                FindingType = "CHEQUE_SAYAD_NOT_REGISTERED",
                Severity = FindingSeverity.Warning,
                EntityType = "RECEIVABLE_CHEQUE",
                EntityId = row.ChequeGuid.ToString("D"),
                Title = "ثبت صیاد برای چک تکمیل نشده است",
                Description = TreasuryChequeAgentSupport.BuildDescription(row, "تا " + leadDays + " روز آینده سررسید می‌شود و ثبت صیاد برای آن ثبت نشده است"),
                Fingerprint = "CHKSAYAD:" + row.ChequeGuid.ToString("N"),
                DetectedDate = DateTime.UtcNow,
                DataJson = TreasuryChequeAgentSupport.BuildDataJson(row)
            }, cancellationToken);
        }
    }
}
