/*
 * Declares one cancellable asynchronous operation turning an AiRequest into an AiResponse.
 */
using System.Threading.Tasks;

namespace Torrevan.Agent.Core.AI
{
    public interface IAiProvider
    {
        Task<AiResponse> GenerateAsync(AiRequest request, System.Threading.CancellationToken cancellationToken);
    }
}
