/*
 * Input for IncomingMessageEntity.Create: Partner, MessageControlId, OrderingKey and Payload must
 * be non-blank there, while the code fields may be null. Every value, ReceivedAt included, is
 * copied unchanged.
 */
using System;
using Melteria.Integration.Inbound;

namespace Melteria.Integration.Args.Inbound;

public class CreateIncomingMessageArgs
{
    /// <summary>Caller-supplied. The tenant comes from <see cref="TenantId"/>.</summary>
    public Guid Id { get; set; }

    public Guid? TenantId { get; set; }
    public string Partner { get; set; }
    public IncomingEventType EventType { get; set; }
    public string MessageControlId { get; set; }
    public string OrderingKey { get; set; }
    public string PatientCode { get; set; }
    public string OrderCode { get; set; }
    public string OrderServiceId { get; set; }
    public string Payload { get; set; }
    public DateTime ReceivedAt { get; set; }
}
