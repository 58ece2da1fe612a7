/*
 * Declares one async operation that queues an outgoing message and returns an EnqueueResult.
 * Queueing contract; its implementation returns the existing row for a repeated tenant, partner
 * and event key instead of adding another.
 */
using System.Threading.Tasks;
using Melteria.Integration.Args.Outbox;

namespace Melteria.Integration.Outbox;

/// <summary>
/// Queues outbound partner messages. Call this in the same business transaction as the action that
/// produced the event, so the change and the queued message are stored together.
/// </summary>
public interface IIntegrationOutbox
{
    Task<EnqueueResult> EnqueueAsync(EnqueueArgs args);
}
