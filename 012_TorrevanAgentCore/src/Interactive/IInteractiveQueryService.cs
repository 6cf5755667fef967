/*
 * Single asynchronous entry point, with one question request in and one InteractiveQueryResult
 * out, cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Core.Interactive
{
    public interface IInteractiveQueryService
    {
        Task<InteractiveQueryResult> AskAsync(InteractiveQuestionRequest request, CancellationToken cancellationToken);
    }
}
