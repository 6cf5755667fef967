/*
 * Holds one detected finding: its type, severity, the entity it concerns, display text, a JSON
 * payload and detection time, plus a Fingerprint to tell repeats apart.
 */
using System;

namespace Torrevan.Agent.Model
{
    public sealed class AgentFinding
    {
        /// <summary>
        /// Key for recognising a repeat of the same finding.
        /// </summary>
        public string Fingerprint { get; set; }

        public string FindingType { get; set; }

        public FindingSeverity Severity { get; set; }

        public string EntityType { get; set; }

        public string EntityId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string DataJson { get; set; }

        public DateTime DetectedDate { get; set; }
    }
}
