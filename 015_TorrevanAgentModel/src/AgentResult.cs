/*
 * Collects the outcome of one agent run: a success flag, a message, findings, proposed actions and
 * metrics. The constructor creates both lists and the metrics object, and their setters are
 * private, so they are never null and callers add to them in place. Metrics.FindingsCount is a
 * plain property, so nothing here keeps it equal to Findings.Count.
 */
using System.Collections.Generic;

namespace Torrevan.Agent.Model
{
    public sealed class AgentResult
    {
        public AgentResult()
        {
            Findings = new List<AgentFinding>();
            Actions = new List<AgentActionProposal>();
            Metrics = new AgentExecutionMetrics();
        }

        public bool Success { get; set; }

        public string Message { get; set; }

        public List<AgentFinding> Findings { get; private set; }

        public List<AgentActionProposal> Actions { get; private set; }

        public AgentExecutionMetrics Metrics { get; private set; }
    }
}
