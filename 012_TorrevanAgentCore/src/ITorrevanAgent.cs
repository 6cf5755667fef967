/*
 * Agents expose an identifying code and run asynchronously over an AgentContext, producing an
 * AgentResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Model;

namespace Torrevan.Agent.Core
{
    public interface ITorrevanAgent
    {
        string AgentCode { get; }
        Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken);
    }
}
