/*
 * Input to IIntegrationOutbox.EnqueueAsync and then to OutgoingMessageEntity. Partner, EventKey
 * and OrderingKey must be non-blank, and the other fields may be null.
 */
using System;
using Melteria.Integration.Outbox;

namespace Melteria.Integration.Args.Outbox;

/// <summary>
/// Everything needed to queue one outbound message. The payload is serialized by the caller
/// with the partner's own serializer — this holds the finished JSON, not an object to re-serialize.
/// </summary>
public class EnqueueArgs
{
    public Guid? TenantId { get; set; }
    public string Partner { get; set; }
    public OutgoingEventType EventType { get; set; }
    public string Action { get; set; }
    public string EventKey { get; set; }
    public string OrderingKey { get; set; }
    public string PatientCode { get; set; }
    public string OrderCode { get; set; }
    /// <summary>
    /// Defaults to 1 when the caller does not set it.
    /// </summary>
    public int SchemaVersion { get; set; } = 1;
    public string Payload { get; set; }
    /// <summary>
    /// Stored as given, except that a null hash becomes an empty string on the entity.
    /// </summary>
    public string PayloadHash { get; set; }

    /// <summary>A build failure is still recorded (status Error) when no payload is given.</summary>
    public string BuildError { get; set; }
}
