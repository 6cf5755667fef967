/*
 * Declares synchronization of a list of company database contexts, returning a sync result.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Data.Config
{
    public interface IAgentContextRepository
    {
        ContextSyncResult Synchronize(IReadOnlyList<CompanyDatabaseContext> contexts);
    }
}
