namespace Melteria.Integration.Outbox;

/// <summary>State of an outgoing message: queued for delivery, or stored with its build error.</summary>
public enum OutgoingMessageStatus
{
    Pending,
    Error
}
