/*
 * Runs eleven report-style agents that each turn stored findings into one written analysis. Each
 * agent reads a summary and a list of source findings for its category from the repository and
 * builds a bounded text prompt. It sends the prompt to the AI provider and, if that gives no
 * usable text, writes a local Persian summary from the same data. The text is wrapped in a single
 * finding whose fingerprint depends only on the agent code, database and financial year. Per-run
 * limits come from optional JSON configuration, and every numeric value is clamped to a fixed
 * range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.AI;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data.Intelligence;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.AI
{
    public static class AiCompleteAgentPack
    {
        /// <summary>
        /// Creates one AiInsightAgent per code below, each scheduled every six hours. All eleven
        /// agents share the same repository and provider instances.
        /// </summary>
        public static void Register(AgentRegistry registry, IIntelligenceAgentRepository repository, IAiProvider provider)
        {
            string[] codes =
            {
                "AI.COPILOT", "AI.CFO", "AI.ACCOUNTING.EXPLAIN", "AI.SALES.ANALYST",
                "AI.INVENTORY.ANALYST", "AI.TREASURY.ANALYST", "AI.PRODUCTION.ANALYST",
                "AI.PAYROLL.ANALYST", "AI.ASSET.ANALYST", "AI.ROOT_CAUSE", "AI.MANAGEMENT.REPORT_WRITER"
            };
            foreach (var code in codes)
                registry.Register(new AiInsightAgent(code, repository, provider), TimeSpan.FromHours(6));
        }
    }

    /// <summary>
    /// The agent code alone drives the category, title, finding type and severity choices below, so
    /// instances differ in behaviour only through those switches.
    /// </summary>
    internal sealed class AiInsightAgent : ITorrevanAgent
    {
        private readonly IIntelligenceAgentRepository _repository;
        private readonly IAiProvider _provider;

        public AiInsightAgent(string code, IIntelligenceAgentRepository repository, IAiProvider provider)
        {
            AgentCode = code;
            _repository = repository;
            _provider = provider;
        }

        public string AgentCode { get; private set; }

        /// <summary>
        /// Steps run in a fixed order: parse config, read summary and sources, build the prompt,
        /// call the provider, pick the provider text or the fallback, then wrap it in exactly one
        /// finding. A provider exception is not caught here and propagates to the caller.
        /// </summary>
        public async Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            var config = AiAgentConfig.Parse(context.ConfigJson);
            var sw = Stopwatch.StartNew();
            // db times only the two repository reads. sw also covers prompt building and the
            // provider call, so DurationMs includes AI latency.
            var db = Stopwatch.StartNew();
            var summary = _repository.GetSummary(context.DatabaseName, context.FinancialYear);
            // MinSeverity is either the default or a value clamped to 1..3 by Parse, so the byte
            // cast cannot overflow. AI.COPILOT and AI.ROOT_CAUSE pass an empty category string
            // here.
            var sources = _repository.GetSources(context.DatabaseName, context.FinancialYear, ResolveCategory(AgentCode), (byte)config.MinSeverity, config.MaxSourceFindings);
            db.Stop();
            var prompt = BuildPrompt(context, summary, sources, config.MaxPromptCharacters);
            var request = new AiRequest
            {
                AgentCode = AgentCode,
                SystemPrompt = BuildSystemPrompt(AgentCode),
                Prompt = prompt,
                Model = config.Model,
                MaxOutputCharacters = config.MaxOutputCharacters,
                AllowExternalProvider = config.AllowExternalProvider
            };
            var ai = await _provider.GenerateAsync(request, cancellationToken).ConfigureAwait(false);
            // The provider text is used only when the result is non-null, successful and not
            // blank. Otherwise the fallback is built from the same summary and sources, so a
            // description is always present.
            var text = ai != null && ai.Success && !string.IsNullOrWhiteSpace(ai.Text) ? ai.Text : BuildLocalFallback(summary, sources);
            // Fingerprint example: code AI.CFO, database "Main", year 3 gives "AI:AI_CFO:Main:3".
            // It is identical on every run for that combination. DataJson records "Local" as
            // provider only when the result is null; a failed but non-null result still reports
            // its ProviderName.
            var finding = new AgentFinding
            {
                FindingType = ResolveFindingType(AgentCode),
                Severity = ResolveSeverity(AgentCode, summary),
                EntityType = "AI_ANALYSIS",
                EntityId = context.DatabaseName + ":" + context.FinancialYear,
                Title = ResolveTitle(AgentCode),
                Description = text,
                Fingerprint = "AI:" + AgentCode.Replace(".", "_") + ":" + context.DatabaseName + ":" + context.FinancialYear,
                DetectedDate = DateTime.UtcNow,
                DataJson = new JavaScriptSerializer().Serialize(new { Provider = ai == null ? "Local" : ai.ProviderName, Model = ai == null ? null : ai.Model, UsedExternalProvider = ai != null && ai.UsedExternalProvider, SourceCount = sources.Count, Summary = summary })
            };
            sw.Stop();
            // Success is set to true whichever text source was used. RowsRead is the source count,
            // and FindingsCount is always 1.
            var result = new AgentResult { Success = true, Message = "AI analysis completed. Sources=" + sources.Count };
            result.Findings.Add(finding);
            result.Metrics.RowsRead = sources.Count;
            result.Metrics.FindingsCount = 1;
            result.Metrics.DatabaseTimeMs = db.ElapsedMilliseconds;
            result.Metrics.DurationMs = sw.ElapsedMilliseconds;
            return result;
        }

        /// <summary>
        /// Matching ignores case. AI.CFO and AI.MANAGEMENT.REPORT_WRITER share MANAGEMENT. Any
        /// unlisted code, including AI.COPILOT and AI.ROOT_CAUSE, yields an empty string.
        /// </summary>
        private static string ResolveCategory(string code)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "AI.ACCOUNTING.EXPLAIN": return "ACCOUNTING";
                case "AI.SALES.ANALYST": return "SALES";
                case "AI.INVENTORY.ANALYST": return "INVENTORY";
                case "AI.TREASURY.ANALYST": return "TREASURY";
                case "AI.PRODUCTION.ANALYST": return "PRODUCTION";
                case "AI.PAYROLL.ANALYST": return "PAYROLL";
                case "AI.ASSET.ANALYST": return "ASSET";
                case "AI.CFO":
                case "AI.MANAGEMENT.REPORT_WRITER": return "MANAGEMENT";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The fixed instructions restrict the model to supplied evidence and ask for a Persian
        /// reply. The agent code is appended last so the provider side can see which agent asked.
        /// </summary>
        private static string BuildSystemPrompt(string code)
        {
            return "You are the Torrevan accounting ERP analysis engine. Use only the evidence supplied by Torrevan Agent. " +
                   "Do not invent balances, documents, people, causes or dates. Clearly distinguish observed facts from hypotheses. " +
                   "Never propose direct SQL or autonomous posting. Respond in Persian, concise, management-friendly and action-oriented. Agent=" + code;
        }

        /// <summary>
        /// Writes the summary counts first, then one line per source with its description cut to
        /// 600 characters. Example with maxChars 1000: if the third line brings the length to 1050,
        /// the loop stops and the first 1000 characters are returned.
        /// </summary>
        private static string BuildPrompt(AgentContext context, IntelligenceSummaryItem summary, IReadOnlyList<IntelligenceSourceItem> sources, int maxChars)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Database: " + context.DatabaseName);
            sb.AppendLine("FinancialYear: " + context.FinancialYear);
            sb.AppendLine("Active findings: " + summary.ActiveFindingCount);
            sb.AppendLine("Critical: " + summary.CriticalFindingCount);
            sb.AppendLine("Warnings: " + summary.WarningFindingCount);
            sb.AppendLine("Failed executions 24h: " + summary.FailedExecutionCount24Hours);
            sb.AppendLine("Evidence:");
            foreach (var item in sources)
            {
                sb.Append("- [").Append(item.CategoryCode).Append("] ").Append(item.Title)
                  .Append(" | Severity=").Append(item.Severity)
                  .Append(" | Occurrence=").Append(item.OccurrenceCount);
                if (!string.IsNullOrWhiteSpace(item.Description)) sb.Append(" | ").Append(Trim(item.Description, 600));
                sb.AppendLine();
                // The check runs after each whole line is added, so the buffer can overshoot
                // maxChars by up to one line before the cut below.
                if (sb.Length >= maxChars) break;
            }
            // A hard cut that can end mid-line or mid-word. Shorter text is returned whole.
            if (sb.Length > maxChars) return sb.ToString(0, maxChars);
            return sb.ToString();
        }

        /// <summary>
        /// Uses fixed Persian phrases with the summary counts. With no sources it returns only the
        /// counts and a single closing sentence. Otherwise it lists titles in repository order and
        /// adds an occurrence note only when OccurrenceCount exceeds 1.
        /// </summary>
        private static string BuildLocalFallback(IntelligenceSummaryItem summary, IReadOnlyList<IntelligenceSourceItem> sources)
        {
            var sb = new StringBuilder();
            sb.Append("خلاصه مبتنی بر شواهد داخلی باتیز: ")
              .Append(summary.ActiveFindingCount).Append(" یافته فعال، ")
              .Append(summary.CriticalFindingCount).Append(" بحرانی و ")
              .Append(summary.WarningFindingCount).Append(" هشدار. ");
            if (sources.Count == 0)
            {
                sb.Append("برای حوزه این Agent یافته فعالی در بازه فعلی وجود ندارد.");
                return sb.ToString();
            }
            sb.Append("مهم‌ترین موارد: ");
            // At most five titles: 8 sources list 5, and 3 sources list 3.
            var take = Math.Min(5, sources.Count);
            for (var i = 0; i < take; i++)
            {
                if (i > 0) sb.Append("؛ ");
                sb.Append(sources[i].Title);
                if (sources[i].OccurrenceCount > 1) sb.Append(" (تکرار ").Append(sources[i].OccurrenceCount).Append(" بار)");
            }
            sb.Append(". این متن در حالت Local Evidence تولید شده و علت‌هایی که در داده‌ها اثبات نشده‌اند به‌عنوان واقعیت اعلام نمی‌شوند.");
            return sb.ToString();
        }

        /// <summary>
        /// Critical applies only to AI.CFO and AI.ROOT_CAUSE, compared exactly and
        /// case-sensitively, and only when CriticalFindingCount is above zero. Any other code with
        /// critical or warning counts gets Warning. All counts zero gives Info.
        /// </summary>
        private static FindingSeverity ResolveSeverity(string code, IntelligenceSummaryItem summary)
        {
            if (summary.CriticalFindingCount > 0 && (code == "AI.CFO" || code == "AI.ROOT_CAUSE")) return FindingSeverity.Critical;
            if (summary.WarningFindingCount > 0 || summary.CriticalFindingCount > 0) return FindingSeverity.Warning;
            return FindingSeverity.Info;
        }

        /// <summary>
        /// Example: "AI.SALES.ANALYST" becomes "AI_AI_SALES_ANALYST"; a null code becomes
        /// "AI_ANALYSIS".
        /// </summary>
        private static string ResolveFindingType(string code)
        {
            return "AI_" + (code ?? "ANALYSIS").Replace(".", "_");
        }

        private static string ResolveTitle(string code)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "AI.COPILOT": return "جمع‌بندی دستیار هوشمند باتیز";
                case "AI.CFO": return "تحلیل هوشمند مدیر مالی";
                case "AI.ACCOUNTING.EXPLAIN": return "توضیح هوشمند وضعیت حسابداری";
                case "AI.SALES.ANALYST": return "تحلیل هوشمند فروش";
                case "AI.INVENTORY.ANALYST": return "تحلیل هوشمند انبار";
                case "AI.TREASURY.ANALYST": return "تحلیل هوشمند خزانه";
                case "AI.PRODUCTION.ANALYST": return "تحلیل هوشمند تولید";
                case "AI.PAYROLL.ANALYST": return "تحلیل هوشمند حقوق و دستمزد";
                case "AI.ASSET.ANALYST": return "تحلیل هوشمند دارایی ثابت";
                case "AI.ROOT_CAUSE": return "تحلیل علت ریشه‌ای";
                case "AI.MANAGEMENT.REPORT_WRITER": return "گزارش هوشمند مدیریت";
                default: return "تحلیل هوشمند باتیز";
            }
        }

        /// <summary>
        /// Returns null or empty input unchanged, and text no longer than max as is.
        /// </summary>
        private static string Trim(string text, int max)
        {
            return !string.IsNullOrEmpty(text) && text.Length > max ? text.Substring(0, max) : text;
        }
    }

    /// <summary>
    /// Defaults are 30 sources, Info minimum severity, 12000 prompt characters, 6000 output
    /// characters, external provider off and no model.
    /// </summary>
    internal sealed class AiAgentConfig
    {
        public int MaxSourceFindings { get; set; }
        public int MinSeverity { get; set; }
        public int MaxPromptCharacters { get; set; }
        public int MaxOutputCharacters { get; set; }
        public bool AllowExternalProvider { get; set; }
        public string Model { get; set; }

        public static AiAgentConfig Parse(string json)
        {
            var result = new AiAgentConfig { MaxSourceFindings = 30, MinSeverity = (int)FindingSeverity.Info, MaxPromptCharacters = 12000, MaxOutputCharacters = 6000, AllowExternalProvider = false, Model = null };
            // Blank or null JSON skips parsing and keeps every default.
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                var dict = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                result.MaxSourceFindings = ReadInt(dict, "MaxSourceFindings", result.MaxSourceFindings, 1, 200);
                result.MinSeverity = ReadInt(dict, "MinSeverity", result.MinSeverity, 1, 3);
                result.MaxPromptCharacters = ReadInt(dict, "MaxPromptCharacters", result.MaxPromptCharacters, 1000, 100000);
                result.MaxOutputCharacters = ReadInt(dict, "MaxOutputCharacters", result.MaxOutputCharacters, 500, 30000);
                object value;
                // Set to true for the string "true" in any case, or for a value that converts to
                // integer 1. An absent key leaves it false.
                if (dict.TryGetValue("AllowExternalProvider", out value)) result.AllowExternalProvider = string.Equals(Convert.ToString(value), "true", StringComparison.OrdinalIgnoreCase) || Convert.ToInt32(value) == 1;
                if (dict.TryGetValue("Model", out value)) result.Model = Convert.ToString(value);
            }
            catch { }
            return result;
        }

        /// <summary>
        /// A missing key or non-integer text returns the fallback. Otherwise the value is clamped:
        /// MaxSourceFindings 500 becomes 200, and 0 becomes 1.
        /// </summary>
        private static int ReadInt(Dictionary<string, object> d, string key, int fallback, int min, int max)
        {
            object value; int parsed;
            if (d == null || !d.TryGetValue(key, out value) || !int.TryParse(Convert.ToString(value), out parsed)) return fallback;
            if (parsed < min) parsed = min;
            if (parsed > max) parsed = max;
            return parsed;
        }
    }
}
