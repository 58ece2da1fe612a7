/*
 * Declares one async operation that queues an outgoing message and returns an EnqueueResult.
 */
using System.Threading.Tasks;
using Melteria.Integration.Args.Outbox;

namespace Melteria.Integration.Outbox
{
    public interface IIntegrationOutbox
    {
        Task<EnqueueResult> EnqueueAsync(EnqueueArgs args);
    }
}
