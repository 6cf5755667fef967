/*
 * Pairs an agent with its default run interval, raising any interval under one minute to exactly
 * one minute, so 30 seconds becomes 1 minute.
 */
using System;

namespace Torrevan.Agent.Core.Runtime
{
    public sealed class AgentRegistration
    {
        public AgentRegistration(ITorrevanAgent agent, TimeSpan defaultInterval)
        {
            Agent = agent ?? throw new ArgumentNullException(nameof(agent));
            DefaultInterval = defaultInterval < TimeSpan.FromMinutes(1) ? TimeSpan.FromMinutes(1) : defaultInterval;
        }

        public ITorrevanAgent Agent { get; private set; }
        public TimeSpan DefaultInterval { get; private set; }
    }
}
