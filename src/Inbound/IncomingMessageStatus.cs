namespace Melteria.Integration.Inbound;

/// <summary>Processing state of an inbound message; a new message starts Pending.</summary>
public enum IncomingMessageStatus
{
    Pending = 0,
    Processing,
    Processed,
    Failed,
    Ignored,
    AwaitingRemote
}
