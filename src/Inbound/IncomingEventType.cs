namespace Melteria.Integration.Inbound;

/// <summary>The kind of record an inbound message carries.</summary>
public enum IncomingEventType
{
    Patient,
    Order,
    OrderService
}
