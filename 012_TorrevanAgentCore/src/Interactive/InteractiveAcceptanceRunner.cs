/*
 * Runs the catalog's acceptance questions through the interactive query service, one at a time in
 * ascending question number, and turns each answer into one InteractiveAcceptanceResult row. Every
 * request copies the template's company, year, database, locale and narrative settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public sealed class InteractiveAcceptanceRunner
    {
        private readonly IInteractiveCatalogRepository _catalog;
        private readonly IInteractiveQueryService _service;
        public InteractiveAcceptanceRunner(IInteractiveCatalogRepository catalog, IInteractiveQueryService service)
        {
            _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        public async Task<IReadOnlyList<InteractiveAcceptanceResult>> RunAsync(InteractiveQuestionRequest template, int? questionNo, CancellationToken cancellationToken)
        {
            if (template == null) throw new ArgumentNullException(nameof(template));
            var questions = _catalog.GetAcceptanceQuestions();
            // Only questions with that number remain; if none match, the loop never runs and an
            // empty list is returned.
            if (questionNo.HasValue) questions = questions.Where(x => x.QuestionNo == questionNo.Value).ToList();
            var output = new List<InteractiveAcceptanceResult>();
            foreach (var question in questions.OrderBy(x => x.QuestionNo))
            {
                // Checked before each question, so a cancel throws between questions and the rows
                // gathered so far are not returned.
                cancellationToken.ThrowIfCancellationRequested();
                // A fresh request per question leaves the template untouched; only QuestionText
                // comes from the catalog.
                var request = new InteractiveQuestionRequest
                {
                    GuCode = template.GuCode,
                    GCompanyId = template.GCompanyId,
                    CompanyId = template.CompanyId,
                    FinancialYear = template.FinancialYear,
                    DatabaseName = template.DatabaseName,
                    Locale = template.Locale,
                    AllowExternalNarrative = template.AllowExternalNarrative,
                    QuestionText = question.QuestionText
                };
                var result = await _service.AskAsync(request, cancellationToken).ConfigureAwait(false);
                output.Add(new InteractiveAcceptanceResult
                {
                    QuestionNo = question.QuestionNo,
                    SectionName = question.SectionName,
                    LevelCode = question.LevelCode,
                    QuestionText = question.QuestionText,
                    IntentCode = result.Route?.IntentCode ?? question.IntentCode,
                    Status = result.Status,
                    Confidence = result.Route?.Confidence ?? 0,
                    EvidenceCount = result.Evidence?.Count ?? 0,
                    GapCount = result.Gaps?.Count ?? 0,
                    MissingCapabilities = result.Gaps == null ? null : string.Join("; ", result.Gaps.Select(x => x.MissingCapability).Distinct().ToArray()),
                    DurationMs = result.DurationMs,
                    AnswerText = result.AnswerText,
                    Error = result.Error
                });
            }
            return output;
        }
    }
}
