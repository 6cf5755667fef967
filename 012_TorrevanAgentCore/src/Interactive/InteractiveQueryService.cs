/*
 * Answers one question end to end. AskAsync routes it, starts a catalog query record, checks
 * access scope, builds the evidence plan, then asks each metric provider for evidence in
 * requirement order. The deterministic engine may then add derived items, after which a status and
 * a local answer are set, and the answer may be replaced by an external AI narrative. Every
 * evidence item and gap is recorded through the catalog under the query id as it appears, and
 * CompleteQuery runs in the finally block once a query id exists. Exceptions raised inside the
 * main try become a Failed result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core.AI;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public sealed class InteractiveQueryService : IInteractiveQueryService
    {
        private readonly IInteractiveCatalogRepository _catalog;
        private readonly IQuestionRouter _router;
        private readonly IEvidencePlanner _planner;
        private readonly IAnswerScopeResolver _scopeResolver;
        private readonly IMetricProviderRegistry _providers;
        private readonly IDeterministicEvidenceEngine _engine;
        private readonly IAiProvider _aiProvider;

        public InteractiveQueryService(
            IInteractiveCatalogRepository catalog,
            IQuestionRouter router,
            IEvidencePlanner planner,
            IAnswerScopeResolver scopeResolver,
            IMetricProviderRegistry providers,
            IDeterministicEvidenceEngine engine,
            IAiProvider aiProvider)
        {
            _catalog = catalog ?? throw new ArgumentNullException("catalog");
            _router = router ?? throw new ArgumentNullException("router");
            _planner = planner ?? throw new ArgumentNullException("planner");
            _scopeResolver = scopeResolver ?? throw new ArgumentNullException("scopeResolver");
            _providers = providers ?? throw new ArgumentNullException("providers");
            _engine = engine ?? throw new ArgumentNullException("engine");
            // Only _aiProvider may be null; when it is, the narrative step is skipped and the
            // local answer stands.
            _aiProvider = aiProvider;
        }

        public async Task<InteractiveQueryResult> AskAsync(InteractiveQuestionRequest request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException("request");
            // The timer starts before routing, so DurationMs covers the whole call, including
            // early returns and caught exceptions.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var result = new InteractiveQueryResult
            {
                Evidence = new List<InteractiveEvidenceItem>(),
                Gaps = new List<CoverageGapItem>()
            };
            // This stays Guid.Empty until StartQuery returns. The finally block uses it to decide
            // whether there is a catalog record to complete.
            var queryId = Guid.Empty;

            try
            {
                var route = _router.Route(request);
                result.Route = route;
                // The query is recorded before the null-route check, so an unrecognized question
                // still gets a stored gap and a completion record.
                queryId = _catalog.StartQuery(request, route);
                result.QueryId = queryId;
                if (route == null)
                {
                    result.Status = InteractiveQueryStatus.Unrecognized;
                    result.AnswerText = "این سؤال هنوز به یک Intent معتبر در کاتالوگ هوش مصنوعی باتیز نگاشت نشده است.";
                    result.Error = "Question could not be routed.";
                    // This gap is stored with null intent and metric codes, and the result returns
                    // with no evidence plan.
                    result.Gaps.Add(_catalog.AddGap(queryId, request, null, null, "UNRECOGNIZED_QUESTION"));
                    return result;
                }

                var scope = _scopeResolver.Resolve(request, route);
                // A null scope is treated as a denial. No gap is recorded here; only the error
                // text explains the refusal.
                if (scope == null || !scope.IsAllowed)
                {
                    result.Status = InteractiveQueryStatus.Unauthorized;
                    result.AnswerText = "کاربر جاری برای مشاهده اطلاعات این شرکت/سال مالی یا این حوزه دسترسی لازم را ندارد.";
                    result.Error = scope == null ? "Scope resolution failed." : scope.DenyReason;
                    return result;
                }

                var plan = _planner.Build(route);
                result.Plan = plan;
                // These casts rely on both lists having been created as List instances above. They
                // are filled in place, so the result carries them without being reassigned.
                var evidence = (List<InteractiveEvidenceItem>)result.Evidence;
                var gaps = (List<CoverageGapItem>)result.Gaps;

                // Requirements run in ascending Ordinal order. Cancellation is checked before each
                // one, so a cancelled token stops the loop before the next provider call.
                foreach (var requirement in plan.Metrics.OrderBy(x => x.Ordinal))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var definition = requirement.Definition;
                    // At this and every later failure point in the loop, optional requirements are
                    // skipped silently and only required ones add a gap.
                    if (definition == null || !definition.IsEnabled)
                    {
                        if (requirement.IsRequired) gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, requirement.MetricCode, "MetricDefinitionMissingOrDisabled"));
                        continue;
                    }
                    // A metric whose category differs from the intent's gets its own scope check.
                    // It uses a copy of the route with only CategoryCode replaced, so access to
                    // the intent's category does not carry over to another category's metrics.
                    if (!string.IsNullOrWhiteSpace(definition.CategoryCode) && !string.Equals(definition.CategoryCode, route.CategoryCode, StringComparison.OrdinalIgnoreCase))
                    {
                        var metricScopeRoute = new InteractiveRoute
                        {
                            IntentCode = route.IntentCode,
                            IntentName = route.IntentName,
                            CategoryCode = definition.CategoryCode,
                            QuestionClass = route.QuestionClass,
                            EngineKey = route.EngineKey,
                            Confidence = route.Confidence,
                            MatchedAlias = route.MatchedAlias,
                            ScenarioParameters = route.ScenarioParameters
                        };
                        var metricScope = _scopeResolver.Resolve(request, metricScopeRoute);
                        if (metricScope == null || !metricScope.IsAllowed)
                        {
                            if (!requirement.IsRequired) {
                                continue;
                            }
                            gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, requirement.MetricCode, "PermissionDeniedForCategory:" + definition.CategoryCode));
                            continue;
                        }
                    }
                    var provider = _providers.Resolve(definition.ProviderKey);
                    if (provider == null)
                    {
                        if (requirement.IsRequired) gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, requirement.MetricCode, "ProviderNotRegistered:" + definition.ProviderKey));
                        continue;
                    }
                    try
                    {
                        // Only NotSupportedException is handled per metric. Any other provider
                        // exception leaves the loop and fails the whole query through the outer
                        // catch.
                        var items = provider.GetEvidence(request, requirement, cancellationToken);
                        if (items != null && items.Count > 0)
                        {
                            // Each item is passed to the catalog as soon as it is received, before
                            // the next requirement is processed.
                            foreach (var item in items) { evidence.Add(item); _catalog.AddEvidence(queryId, item); }
                        }
                        else if (requirement.IsRequired)
                        {
                            gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, requirement.MetricCode, "NoEvidenceReturned"));
                        }
                    }
                    catch (NotSupportedException ex)
                    {
                        if (requirement.IsRequired) gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, requirement.MetricCode, ex.Message));
                    }
                }

                // The engine receives all provider evidence gathered so far, and its derived items
                // are appended after it.
                var derived = _engine.Execute(request, route, plan, evidence);
                if (derived != null)
                {
                    foreach (var item in derived) { evidence.Add(item); _catalog.AddEvidence(queryId, item); }
                }

                // A scenario that produces no derived result is reported as a gap.
                if (route.QuestionClass == InteractiveQuestionClass.Scenario && (derived == null || derived.Count == 0))
                {
                    gaps.Add(_catalog.AddGap(queryId, request, route.IntentCode, null, "ScenarioEngineNotImplemented:" + route.IntentCode));
                }

                // Status counts every gap, including the scenario gap, against required metrics;
                // CapabilityGap needs both enough gaps and no evidence at all.
                var requiredCount = plan.Metrics.Count(x => x.IsRequired);
                var missingRequired = gaps.Count;
                // Example: two required metrics, two gaps and no evidence gives CapabilityGap; two
                // required metrics, one gap and some evidence gives Partial; zero required metrics
                // with any gap also gives Partial.
                if (requiredCount > 0 && missingRequired >= requiredCount && evidence.Count == 0) result.Status = InteractiveQueryStatus.CapabilityGap;
                else if (missingRequired > 0) result.Status = InteractiveQueryStatus.Partial;
                else result.Status = InteractiveQueryStatus.Success;

                // The local answer is built first and stays in place when the AI step is skipped,
                // reports Success false or returns blank text. An exception from GenerateAsync
                // goes to the outer catch, which replaces the answer with the error message.
                result.AnswerText = BuildLocalAnswer(request, route, evidence, gaps);

                // A narrative is requested only when the caller allows it, a provider exists and
                // at least one evidence item was gathered.
                if (request.AllowExternalNarrative && _aiProvider != null && evidence.Count > 0)
                {
                    var ai = await _aiProvider.GenerateAsync(new AiRequest
                    {
                        AgentCode = "INTERACTIVE." + route.IntentCode,
                        SystemPrompt = "شما دستیار مدیریتی باتیز هستید. فقط از Evidence داده شده استفاده کنید. عدد، علت، پیش\u200Cبینی یا واقعیتی خارج از Evidence نسازید. SQL تولید نکنید. اگر Evidence ناکافی است صریحاً بگویید.",
                        Prompt = BuildAiPrompt(request, route, evidence, gaps),
                        MaxOutputCharacters = 5000,
                        AllowExternalProvider = true
                    }, cancellationToken).ConfigureAwait(false);
                    if (ai != null && ai.Success && !string.IsNullOrWhiteSpace(ai.Text))
                    {
                        result.AnswerText = ai.Text;
                        result.UsedExternalProvider = ai.UsedExternalProvider;
                        result.ExternalProviderName = ai.ProviderName;
                    }
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation from either the per-requirement check or the AI call is reported as
                // Failed with a fixed message rather than rethrown.
                result.Status = InteractiveQueryStatus.Failed;
                result.Error = "Operation cancelled.";
                result.AnswerText = "اجرای سؤال لغو شد.";
                return result;
            }
            catch (Exception ex)
            {
                // The exception message is exposed in both Error and AnswerText.
                result.Status = InteractiveQueryStatus.Failed;
                result.Error = ex.Message;
                result.AnswerText = "در پردازش سؤال خطایی رخ داد: " + ex.Message;
                return result;
            }
            finally
            {
                watch.Stop();
                result.DurationMs = watch.ElapsedMilliseconds;
                if (queryId != Guid.Empty)
                {
                    // This records the final status and answer, including values set by the catch
                    // blocks. Completion errors are swallowed so they cannot replace the result
                    // being returned.
                    try { _catalog.CompleteQuery(queryId, result.Status, result.AnswerText, result.Error, result.DurationMs); } catch { }
                }
            }
        }

        /// <summary>
        /// Lists the first 20 evidence items, with numbers formatted as N2 in the current culture.
        /// It then lists gaps deduplicated by metric code plus missing capability; when there is
        /// neither evidence nor any gap, it returns a fixed fallback message.
        /// </summary>
        private static string BuildLocalAnswer(InteractiveQuestionRequest request, InteractiveRoute route, IReadOnlyList<InteractiveEvidenceItem> evidence, IReadOnlyList<CoverageGapItem> gaps)
        {
            var sb = new System.Text.StringBuilder();
            if (evidence != null && evidence.Count > 0)
            {
                sb.AppendLine("Evidence معتبر موجود برای پاسخ:");
                foreach (var item in evidence.Take(20))
                {
                    sb.Append("- ").Append(item.MetricCode).Append(": ");
                    if (item.NumericValue.HasValue)
                    {
                        sb.Append(item.NumericValue.Value.ToString("N2"));
                        if (!string.IsNullOrWhiteSpace(item.Unit)) sb.Append(' ').Append(item.Unit);
                    }
                    if (!string.IsNullOrWhiteSpace(item.TextValue))
                    {
                        // The separator is written only when an item has both a number and text.
                        if (item.NumericValue.HasValue) sb.Append(" | ");
                        sb.Append(item.TextValue);
                    }
                    sb.AppendLine();
                }
            }
            if (gaps != null && gaps.Count > 0)
            {
                // The blank line is added only when evidence lines come before the gap section.
                if (sb.Length > 0) sb.AppendLine();
                sb.AppendLine("برای پاسخ کامل، Capabilityهای زیر هنوز Provider معتبر ندارند:");
                foreach (var gap in gaps.GroupBy(x => x.MetricCode + "|" + x.MissingCapability).Select(x => x.First()))
                    sb.Append("- ").Append(gap.MetricCode).Append(": ").AppendLine(gap.MissingCapability);
            }
            if (sb.Length == 0) sb.Append("برای این سؤال Evidence قابل استفاده\u200Cای در دسترس نیست.");
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Unlike the local answer, this lists up to 40 items and leaves numbers unformatted. Each
        /// line carries a source tag, and every gap is listed, duplicates included.
        /// </summary>
        private static string BuildAiPrompt(InteractiveQuestionRequest request, InteractiveRoute route, IReadOnlyList<InteractiveEvidenceItem> evidence, IReadOnlyList<CoverageGapItem> gaps)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Question: " + request.QuestionText);
            sb.AppendLine("Intent: " + route.IntentCode);
            sb.AppendLine("Evidence:");
            foreach (var item in evidence.Take(40))
            {
                sb.Append("* ").Append(item.MetricCode).Append(" = ");
                if (item.NumericValue.HasValue) sb.Append(item.NumericValue.Value);
                if (!string.IsNullOrWhiteSpace(item.Unit)) sb.Append(' ').Append(item.Unit);
                if (!string.IsNullOrWhiteSpace(item.TextValue)) sb.Append(" | ").Append(item.TextValue);
                sb.Append(" | source=").AppendLine(item.Source ?? string.Empty);
            }
            if (gaps != null && gaps.Count > 0)
            {
                sb.AppendLine("Missing capabilities:");
                foreach (var gap in gaps) sb.Append("* ").Append(gap.MetricCode).Append(" -> ").AppendLine(gap.MissingCapability);
            }
            return sb.ToString();
        }
    }
}
