/*
 * Describes one action an agent proposes: its type, a JSON payload, a risk byte, an approval flag,
 * a DedupKey and an optional FindingId link.
 */
using System;

namespace Torrevan.Agent.Model
{
    public sealed class AgentActionProposal
    {
        public Guid? FindingId { get; set; }

        public string ActionType { get; set; }

        public string DedupKey { get; set; }

        public string PayloadJson { get; set; }

        public byte RiskLevel { get; set; }

        public bool NeedApproval { get; set; }
    }
}
