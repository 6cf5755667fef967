/*
 * Hands out SqlConnections that the callers shown open, use and dispose themselves.
 */
using System.Data.SqlClient;

namespace Torrevan.Agent.Data
{
    public interface ISqlConnectionFactory
    {
        SqlConnection CreateAgentDatabaseConnection();
        SqlConnection Create();
    }
}
