/*
 * Contract for inbound handlers: a dispatcher can pick one by partner and event type through
 * CanHandle, then pass it the stored message and read back an InboundHandleResult.
 */
using System.Threading.Tasks;

namespace Melteria.Integration.Inbound;

/// <summary>
/// Handles one persisted inbound message. One handler per <b>(partner, event type)</b>.
/// <para/>
/// Two partners can both publish the same event type, so the event type alone is ambiguous;
/// the always-populated <see cref="IncomingMessageEntity.Partner"/> disambiguates.
/// </summary>
public interface IIntegrationInboundHandler
{
    /// <summary>Whether this handler serves a message from <paramref name="partner"/> of <paramref name="eventType"/>.</summary>
    bool CanHandle(string partner, IncomingEventType eventType);

    Task<InboundHandleResult> HandleAsync(IncomingMessageEntity message);
}
