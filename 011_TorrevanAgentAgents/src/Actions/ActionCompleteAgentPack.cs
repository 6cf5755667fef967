/*
 * Runs nine action agents that turn stored source findings into draft action proposals instead of
 * findings. Each run reads the sources the repository returns for the agent's own code, bounded by
 * a minimum severity and a maximum count from optional JSON configuration. It emits one proposal
 * per source. Every proposal carries a JSON payload, a risk level fixed by the action code, a
 * dedup key built from the code and source finding id, and an approval requirement.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Intelligence;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Actions
{
    public static class ActionCompleteAgentPack
    {
        /// <summary>
        /// All nine codes are scheduled every six hours and share one repository instance.
        /// </summary>
        public static void Register(AgentRegistry registry, IIntelligenceAgentRepository repository)
        {
            string[] actions =
            {
                "ACTION.CREATE.FOLLOWUP_TASK",
                "ACTION.CREATE.PURCHASE_REQUEST",
                "ACTION.CREATE.COLLECTION_TASK",
                "ACTION.CREATE.DRAFT_VOUCHER",
                "ACTION.CREATE.INVENTORY_REQUEST",
                "ACTION.CREATE.APPROVAL_REQUEST",
                "ACTION.PREPARE.BANK_RECONCILIATION",
                "ACTION.PREPARE.PAYMENT_PLAN",
                "ACTION.PREPARE.CASH_PLAN"
            };
            foreach (var code in actions)
                registry.Register(new SmartActionAgent(code, repository), TimeSpan.FromHours(6));
        }
    }

    internal sealed class SmartActionAgent : ITorrevanAgent
    {
        private readonly IIntelligenceAgentRepository _repository;

        public SmartActionAgent(string code, IIntelligenceAgentRepository repository)
        {
            AgentCode = code;
            _repository = repository;
        }

        public string AgentCode { get; private set; }

        /// <summary>
        /// The work runs synchronously and is returned as a completed task, so callers awaiting it
        /// get no asynchronous gap.
        /// </summary>
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            var config = ActionAgentConfig.Parse(context.ConfigJson);
            var sw = Stopwatch.StartNew();
            var dbWatch = Stopwatch.StartNew();
            // The agent's own code is passed as the filter, so each action type reads its own
            // source set, capped at MaxActions rows.
            var sources = _repository.GetActionSources(context.DatabaseName, context.FinancialYear, AgentCode, (byte)config.MinSeverity, config.MaxActions);
            dbWatch.Stop();
            var result = new AgentResult { Success = true };
            foreach (var source in sources)
            {
                // Cancellation is checked before each proposal. Cancelling throws out of the
                // method, so proposals built so far are not returned.
                cancellationToken.ThrowIfCancellationRequested();
                result.Actions.Add(BuildProposal(AgentCode, source));
            }
            result.Message = result.Actions.Count + " smart action proposal(s).";
            result.Metrics.RowsRead = sources.Count;
            // FindingsCount is zero because this agent's output is the Actions list only.
            result.Metrics.FindingsCount = 0;
            result.Metrics.DatabaseTimeMs = dbWatch.ElapsedMilliseconds;
            sw.Stop();
            result.Metrics.DurationMs = sw.ElapsedMilliseconds;
            return Task.FromResult(result);
        }

        /// <summary>
        /// The payload copies the source finding's fields, adds the action title and marks
        /// CreateDraftOnly. The dedup key is the action code, a colon and the finding id as 32 hex
        /// digits without hyphens, so the same code and finding always give the same key.
        /// </summary>
        private static AgentActionProposal BuildProposal(string code, IntelligenceSourceItem source)
        {
            var payload = new
            {
                SourceFindingId = source.FindingId,
                source.AgentCode,
                source.CategoryCode,
                source.FindingType,
                source.Severity,
                source.EntityType,
                source.EntityId,
                source.Title,
                source.Description,
                ActionTitle = ResolveActionTitle(code),
                CreateDraftOnly = true,
                RequestedByAgent = "Torrevan.Agent"
            };
            return new AgentActionProposal
            {
                FindingId = source.FindingId,
                ActionType = code,
                DedupKey = code + ":" + source.FindingId.ToString("N"),
                PayloadJson = new JavaScriptSerializer().Serialize(payload),
                RiskLevel = ResolveRisk(code),
                NeedApproval = true
            };
        }

        /// <summary>
        /// Matching ignores case. Draft voucher and payment plan map to Critical. Bank
        /// reconciliation, purchase request and inventory request map to Warning. Every other code
        /// maps to Info.
        /// </summary>
        private static byte ResolveRisk(string code)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "ACTION.CREATE.DRAFT_VOUCHER":
                case "ACTION.PREPARE.PAYMENT_PLAN": return (byte)FindingSeverity.Critical;
                case "ACTION.PREPARE.BANK_RECONCILIATION":
                case "ACTION.CREATE.PURCHASE_REQUEST":
                case "ACTION.CREATE.INVENTORY_REQUEST": return (byte)FindingSeverity.Warning;
                default: return (byte)FindingSeverity.Info;
            }
        }

        /// <summary>
        /// Gives a Persian title per known code, or a generic title for anything else.
        /// </summary>
        private static string ResolveActionTitle(string code)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "ACTION.CREATE.FOLLOWUP_TASK": return "ایجاد کار پیگیری";
                case "ACTION.CREATE.PURCHASE_REQUEST": return "پیشنهاد درخواست خرید";
                case "ACTION.CREATE.COLLECTION_TASK": return "ایجاد کار وصول مطالبات";
                case "ACTION.CREATE.DRAFT_VOUCHER": return "آماده‌سازی پیش‌نویس سند حسابداری";
                case "ACTION.CREATE.INVENTORY_REQUEST": return "پیشنهاد درخواست انبار";
                case "ACTION.CREATE.APPROVAL_REQUEST": return "ایجاد درخواست تایید";
                case "ACTION.PREPARE.BANK_RECONCILIATION": return "آماده‌سازی پرونده مغایرت بانکی";
                case "ACTION.PREPARE.PAYMENT_PLAN": return "آماده‌سازی برنامه پرداخت";
                case "ACTION.PREPARE.CASH_PLAN": return "آماده‌سازی برنامه نقدینگی";
                default: return "اقدام پیشنهادی";
            }
        }
    }

    internal sealed class ActionAgentConfig
    {
        public int MaxActions { get; set; }
        public int MinSeverity { get; set; }
        public static ActionAgentConfig Parse(string json)
        {
            // Defaults are 20 actions and Warning minimum severity, used for blank JSON or missing
            // keys.
            var result = new ActionAgentConfig { MaxActions = 20, MinSeverity = (int)FindingSeverity.Warning };
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                var dict = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                object value; int parsed;
                // Clamped to 1..100: 0 becomes 1, and 250 becomes 100. Non-integer text leaves the
                // default.
                if (dict.TryGetValue("MaxActions", out value) && int.TryParse(Convert.ToString(value), out parsed)) result.MaxActions = Math.Max(1, Math.Min(100, parsed));
                if (dict.TryGetValue("MinSeverity", out value) && int.TryParse(Convert.ToString(value), out parsed)) result.MinSeverity = Math.Max((int)FindingSeverity.Info, Math.Min((int)FindingSeverity.Critical, parsed));
            }
            catch { }
            return result;
        }
    }
}
