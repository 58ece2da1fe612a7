namespace Melteria.Integration.Outbox;

/// <summary>The kind of record an outgoing message carries.</summary>
public enum OutgoingEventType
{
    Patient,
    Order
}
