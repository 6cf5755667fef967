/*
 * Maps a question to a catalog intent by scoring it against every alias for the request's locale,
 * which defaults to fa-IR. An exact normalized match scores 1. Otherwise the score is word overlap
 * divided by word union, raised to at least 0.78 when one normalized text contains the other, plus
 * a priority bonus of at most 0.05, capped at 1. The top alias wins only if it reaches the minimum
 * confidence and its intent exists and is enabled; parameters are then taken from the raw question
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public sealed class RuleBasedQuestionRouter : IQuestionRouter
    {
        private readonly IInteractiveCatalogRepository _catalog;
        /// <summary>
        /// Any best score below this value, 0.34 by default, produces no route.
        /// </summary>
        private readonly decimal _minimumConfidence;

        public RuleBasedQuestionRouter(IInteractiveCatalogRepository catalog, decimal minimumConfidence = 0.34M)
        {
            _catalog = catalog ?? throw new ArgumentNullException("catalog");
            _minimumConfidence = minimumConfidence;
        }

        public InteractiveRoute Route(InteractiveQuestionRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (string.IsNullOrWhiteSpace(request.QuestionText)) return null;

            var locale = string.IsNullOrWhiteSpace(request.Locale) ? "fa-IR" : request.Locale;
            var aliases = _catalog.GetAliases(locale);
            var normalizedQuestion = PersianQuestionNormalizer.Normalize(request.QuestionText);
            var questionTokens = PersianQuestionNormalizer.Tokens(request.QuestionText);

            InteractiveIntentAlias bestAlias = null;
            var bestScore = 0M;

            foreach (var alias in aliases)
            {
                if (alias == null || string.IsNullOrWhiteSpace(alias.AliasText)) continue;
                var normalizedAlias = PersianQuestionNormalizer.Normalize(alias.AliasText);
                decimal score;
                if (string.Equals(normalizedQuestion, normalizedAlias, StringComparison.Ordinal))
                {
                    score = 1M;
                }
                else
                {
                    var aliasTokens = PersianQuestionNormalizer.Tokens(alias.AliasText);
                    if (aliasTokens.Count == 0 || questionTokens.Count == 0) continue;
                    // Example: question words {a,b,c} and alias words {b,c,d} share 2 words out of
                    // a union of 4, giving 0.5. Priority 40 adds min(0.05, 40/2000) = 0.02, for a
                    // score of 0.52.
                    var common = questionTokens.Count(t => aliasTokens.Contains(t));
                    var total = questionTokens.Union(aliasTokens).Count();
                    score = total == 0 ? 0M : (decimal)common / total;
                    // Containment is checked on the normalized strings, so a short alias inside a
                    // long question lifts the score to 0.78 even when word overlap is low.
                    if (normalizedQuestion.Contains(normalizedAlias) || normalizedAlias.Contains(normalizedQuestion)) score = Math.Max(score, 0.78M);
                    score += Math.Min(0.05M, (decimal)alias.Priority / 2000M);
                    score = Math.Min(score, 1M);
                }

                // Because the comparison is strict, a tie keeps the alias that came first in the
                // catalog's order.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestAlias = alias;
                }
            }

            if (bestAlias == null || bestScore < _minimumConfidence) return null;
            var intent = _catalog.GetIntent(bestAlias.IntentCode);
            if (intent == null || !intent.IsEnabled) return null;
            var parameters = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            // Value is the first number in the raw question, in any of the mapped digit forms.
            // When there is no number, the key is absent.
            var number = PersianQuestionNormalizer.ExtractFirstNumber(request.QuestionText);
            if (number.HasValue) parameters["Value"] = number.Value;
            // The flags are checked on the raw text and set to 1 only when found; otherwise they
            // are absent rather than 0. A fixed Persian word or either percent sign sets
            // IsPercent, and another fixed word sets IsDays.
            if (request.QuestionText.IndexOf("درصد", StringComparison.OrdinalIgnoreCase) >= 0 || request.QuestionText.Contains("٪") || request.QuestionText.Contains("%")) parameters["IsPercent"] = 1M;
            if (request.QuestionText.IndexOf("روز", StringComparison.OrdinalIgnoreCase) >= 0) parameters["IsDays"] = 1M;

            return new InteractiveRoute
            {
                IntentCode = intent.IntentCode,
                IntentName = intent.IntentName,
                CategoryCode = intent.CategoryCode,
                QuestionClass = intent.QuestionClass,
                EngineKey = intent.EngineKey,
                Confidence = bestScore,
                MatchedAlias = bestAlias.AliasText,
                ScenarioParameters = parameters
            };
        }
    }
}
