/*
 * Takes a request, its route, an evidence plan and existing evidence items, and returns a list of
 * evidence items.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IDeterministicEvidenceEngine
    {
        IReadOnlyList<InteractiveEvidenceItem> Execute(InteractiveQuestionRequest request, InteractiveRoute route, EvidencePlan plan, IReadOnlyList<InteractiveEvidenceItem> evidence);
    }
}
