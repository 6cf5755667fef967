/*
 * Reports receivable cheques whose return to the customer is at least FollowupDays old as
 * warnings. The cutoff date, minimum amount and row cap come from the run's JSON config and go to
 * the repository. TreasuryChequeAgentSupport.BuildResult then turns each row into a finding
 * through the lambda.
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
    public sealed class ChequeReturnFollowupAgent : ITorrevanAgent
    {
        private readonly ITreasuryChequeMonitorRepository _repository;

        public ChequeReturnFollowupAgent(ITreasuryChequeMonitorRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public string AgentCode => "TREASURY.CHEQUE.RETURN_FOLLOWUP";

        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var config = TreasuryChequeAgentSupport.ParseJson(context.ConfigJson);
            var followupDays = TreasuryChequeAgentSupport.ReadInt(config, "FollowupDays", 3, 1, 3650);
            var minimumAmount = TreasuryChequeAgentSupport.ReadDecimal(config, "MinimumAmount", 0m);
            var maxRows = TreasuryChequeAgentSupport.ReadInt(config, "MaxRows", 500, 1, 2000);
            // The cutoff is in the past: with the default FollowupDays of 3, the date three days
            // before today is converted and passed to GetReturnFollowup as its date bound.
            var toPersian = TreasuryChequeAgentSupport.ToPersianDate(DateTime.Today.AddDays(-followupDays));
            var total = Stopwatch.StartNew();
            var db = Stopwatch.StartNew();
            var rows = _repository.GetReturnFollowup(context.DatabaseName, toPersian, minimumAmount, maxRows);
            db.Stop();
            // ReturnToCustomerDate is concatenated with no fallback, so a null date leaves that
            // part of the description empty. The fingerprint uses the GUID in N format, so it
            // stays the same for a cheque on every run.
            return TreasuryChequeAgentSupport.BuildResult(rows, total, db, row => new AgentFinding
            {
                FindingType = "CHEQUE_RETURN_FOLLOWUP",
                Severity = FindingSeverity.Warning,
                EntityType = "RECEIVABLE_CHEQUE",
                EntityId = row.ChequeGuid.ToString("D"),
                Title = "چک برگشت داده‌شده به مشتری نیاز به پیگیری دارد",
                Description = TreasuryChequeAgentSupport.BuildDescription(row, "تاریخ برگشت به مشتری: " + row.ReturnToCustomerDate + " | هنوز عودت چک از مشتری ثبت نشده است"),
                Fingerprint = "CHKRETURNFOLLOW:" + row.ChequeGuid.ToString("N"),
                DetectedDate = DateTime.UtcNow,
                DataJson = TreasuryChequeAgentSupport.BuildDataJson(row)
            }, cancellationToken);
        }
    }
}
