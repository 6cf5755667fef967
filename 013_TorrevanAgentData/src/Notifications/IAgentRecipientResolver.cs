/*
 * Declares how the recipients for a runtime agent item are resolved.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.Notifications
{
    public interface IAgentRecipientResolver
    {
        IReadOnlyList<AgentRecipient> ResolveRecipients(AgentRuntimeItem item);
    }
}
