/*
 * Keeps one registration per AgentCode, with codes compared ordinally and ignoring case. Register
 * rejects a null agent or a blank code, and the stored registration applies the one-minute
 * interval floor. TryGet looks registrations up by code.
 */
using System;
using System.Collections.Generic;

namespace Torrevan.Agent.Core.Runtime
{
    public sealed class AgentRegistry
    {
        private readonly Dictionary<string, AgentRegistration> _items = new Dictionary<string, AgentRegistration>(StringComparer.OrdinalIgnoreCase);

        public void Register(ITorrevanAgent agent, TimeSpan defaultInterval)
        {
            if (agent == null) throw new ArgumentNullException(nameof(agent));
            if (string.IsNullOrWhiteSpace(agent.AgentCode)) throw new InvalidOperationException("AgentCode is required.");
            // A second agent with the same code, in any casing, is refused.
            if (_items.ContainsKey(agent.AgentCode)) throw new InvalidOperationException("Duplicate AgentCode: " + agent.AgentCode);
            _items[agent.AgentCode] = new AgentRegistration(agent, defaultInterval);
        }

        public bool TryGet(string agentCode, out AgentRegistration registration)
        {
            registration = null;
            // Null, empty or whitespace codes return false without a lookup; on any miss
            // registration stays null.
            return !string.IsNullOrWhiteSpace(agentCode) && _items.TryGetValue(agentCode, out registration);
        }
    }
}
