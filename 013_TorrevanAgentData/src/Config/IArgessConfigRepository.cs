/*
 * Declares a read of the available company database contexts.
 */
using System.Collections.Generic;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Data.Config
{
    public interface IJalnovoConfigRepository
    {
        IReadOnlyList<CompanyDatabaseContext> GetDatabaseContexts();
    }
}
