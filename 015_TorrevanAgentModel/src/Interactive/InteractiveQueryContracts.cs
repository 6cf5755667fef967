/*
 * Defines the records an interactive question passes through: the incoming request, intent
 * definitions and locale aliases, the chosen route, an evidence plan of metric requirements,
 * evidence items, an answer scope, coverage gaps and the query result, plus acceptance-test
 * questions and their results. InteractiveQueryResult holds the Route, Plan, Evidence, Gaps and
 * answer text of one query. No type here has logic or initializers, so every list, dictionary and
 * nested object stays null until something fills it.
 */
using System;
using System.Collections.Generic;

namespace Torrevan.Agent.Model.Interactive
{
    public sealed class InteractiveQuestionRequest
    {
        public Guid GuCode { get; set; }

        public Guid? GCompanyId { get; set; }

        public int? CompanyId { get; set; }

        public int FinancialYear { get; set; }

        public string DatabaseName { get; set; }

        public string QuestionText { get; set; }

        public string Locale { get; set; }

        public bool AllowExternalNarrative { get; set; }
    }

    public sealed class InteractiveIntentDefinition
    {
        public string IntentCode { get; set; }

        public string IntentName { get; set; }

        public string CategoryCode { get; set; }

        public InteractiveQuestionClass QuestionClass { get; set; }

        public string EngineKey { get; set; }

        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// Links to an intent only by matching IntentCode text, with its own Locale and Priority.
    /// Nothing here makes IntentCode unique, so several aliases can point at one intent.
    /// </summary>
    public sealed class InteractiveIntentAlias
    {
        public Guid AliasId { get; set; }

        public string IntentCode { get; set; }

        public string Locale { get; set; }

        public string AliasText { get; set; }

        public short Priority { get; set; }

        public string SourceCode { get; set; }
    }

    /// <summary>
    /// Repeats the intent fields of InteractiveIntentDefinition and adds how the question matched:
    /// a decimal Confidence and the alias text that matched.
    /// </summary>
    public sealed class InteractiveRoute
    {
        public string IntentCode { get; set; }

        public string IntentName { get; set; }

        public string CategoryCode { get; set; }

        public InteractiveQuestionClass QuestionClass { get; set; }

        public string EngineKey { get; set; }

        public decimal Confidence { get; set; }

        public string MatchedAlias { get; set; }

        /// <summary>
        /// Has no initializer, so it is null unless the router sets it; when set, each name maps to
        /// a decimal value.
        /// </summary>
        public IDictionary<string, decimal> ScenarioParameters { get; set; }
    }

    public sealed class MetricDefinition
    {
        public string MetricCode { get; set; }

        public string MetricName { get; set; }

        public string CategoryCode { get; set; }

        public string Unit { get; set; }

        public string ProviderKey { get; set; }

        public string ProviderArgument { get; set; }

        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// MetricCode and Definition are set separately, and nothing here keeps Definition.MetricCode
    /// equal to MetricCode or fills Definition, so code must check Definition for null first.
    /// </summary>
    public sealed class MetricRequirement
    {
        public string IntentCode { get; set; }

        public string MetricCode { get; set; }

        public int Ordinal { get; set; }

        public bool IsRequired { get; set; }

        public string RoleCode { get; set; }

        public MetricDefinition Definition { get; set; }
    }

    public sealed class EvidencePlan
    {
        public string IntentCode { get; set; }

        public string EngineKey { get; set; }

        public IList<MetricRequirement> Metrics { get; set; }
    }

    public sealed class InteractiveEvidenceItem
    {
        public string EvidenceCode { get; set; }

        public string MetricCode { get; set; }

        /// <summary>
        /// Nullable so an item can carry only TextValue; nothing here makes the two exclusive, so
        /// both can be set.
        /// </summary>
        public decimal? NumericValue { get; set; }

        public string TextValue { get; set; }

        public string Unit { get; set; }

        public DateTime AsOfUtc { get; set; }

        public string Source { get; set; }

        public string EntityCode { get; set; }

        public string EntityName { get; set; }
    }

    /// <summary>
    /// Pairs the allow decision and its reason with the GuCode, company, year and category it was
    /// made for. IsAllowed and DenyReason are independent properties.
    /// </summary>
    public sealed class AnswerScope
    {
        public bool IsAllowed { get; set; }

        public string DenyReason { get; set; }

        public Guid GuCode { get; set; }

        public Guid? GCompanyId { get; set; }

        public int FinancialYear { get; set; }

        public string CategoryCode { get; set; }
    }

    public sealed class CoverageGapItem
    {
        public Guid GapId { get; set; }

        public string QuestionText { get; set; }

        public string IntentCode { get; set; }

        public string MissingCapability { get; set; }

        public string MetricCode { get; set; }
    }

    public sealed class InteractiveQueryResult
    {
        public Guid QueryId { get; set; }

        public InteractiveQueryStatus Status { get; set; }

        public InteractiveRoute Route { get; set; }

        public EvidencePlan Plan { get; set; }

        public IList<InteractiveEvidenceItem> Evidence { get; set; }

        public IList<CoverageGapItem> Gaps { get; set; }

        public string AnswerText { get; set; }

        public bool UsedExternalProvider { get; set; }

        public string ExternalProviderName { get; set; }

        public long DurationMs { get; set; }

        public string Error { get; set; }
    }

    public sealed class InteractiveAcceptanceQuestion
    {
        public int QuestionNo { get; set; }

        public string SectionName { get; set; }

        public string LevelCode { get; set; }

        public string QuestionText { get; set; }

        public string IntentCode { get; set; }
    }

    /// <summary>
    /// Copies the five fields of InteractiveAcceptanceQuestion and adds the outcome.
    /// MissingCapabilities is one string for the whole question, whereas each CoverageGapItem has
    /// its own MissingCapability.
    /// </summary>
    public sealed class InteractiveAcceptanceResult
    {
        public int QuestionNo { get; set; }

        public string SectionName { get; set; }

        public string LevelCode { get; set; }

        public string QuestionText { get; set; }

        public string IntentCode { get; set; }

        public InteractiveQueryStatus Status { get; set; }

        public decimal Confidence { get; set; }

        public int EvidenceCount { get; set; }

        public int GapCount { get; set; }

        public string MissingCapabilities { get; set; }

        public long DurationMs { get; set; }

        public string AnswerText { get; set; }

        public string Error { get; set; }
    }
}
