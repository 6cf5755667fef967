/*
 * Reads catalog data: aliases per locale, intent definitions, an intent's metric requirements and
 * the acceptance questions. It also writes a query log keyed by the Guid that StartQuery returns,
 * recording completion status, answer, error and duration, evidence items and coverage gaps, where
 * each gap is returned as a CoverageGapItem.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IInteractiveCatalogRepository
    {
        IReadOnlyList<InteractiveIntentAlias> GetAliases(string locale);
        InteractiveIntentDefinition GetIntent(string intentCode);
        IReadOnlyList<MetricRequirement> GetIntentMetrics(string intentCode);
        IReadOnlyList<InteractiveAcceptanceQuestion> GetAcceptanceQuestions();
        Guid StartQuery(InteractiveQuestionRequest request, InteractiveRoute route);
        void CompleteQuery(Guid queryId, InteractiveQueryStatus status, string answerText, string error, long durationMs);
        void AddEvidence(Guid queryId, InteractiveEvidenceItem evidence);
        CoverageGapItem AddGap(Guid queryId, InteractiveQuestionRequest request, string intentCode, string metricCode, string missingCapability);
    }
}
