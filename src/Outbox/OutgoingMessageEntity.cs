/*
 * Outbound message row holding its routing keys, serialized payload, hash and delivery
 * bookkeeping. Create checks that Partner, EventKey and OrderingKey are non-blank, and the
 * constructor then copies the enqueue input. A message without a payload is still stored, but in
 * the Error state with its build error kept. Delivery fields such as Attempts and the claim and
 * ack details start at their defaults and are not changed in this class.
 */
using System;
using Melteria.Integration.Args.Outbox;
using Volo.Abp;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Melteria.Integration.Outbox;

/// <summary>
/// Outbound integration message. Written in the same business transaction as the action that produced
/// it, then delivered asynchronously by a worker over a partner-specific transport. Scoped by tenant.
/// </summary>
public class OutgoingMessageEntity : CreationAuditedAggregateRoot<Guid>, IMultiTenant
{
    public long Sequence { get; private set; }
    public Guid? TenantId { get; internal set; }
    public string Partner { get; internal set; }
    public OutgoingEventType EventType { get; internal set; }
    public string Action { get; internal set; }
    public string EventKey { get; internal set; }
    public string OrderingKey { get; internal set; }
    public string PatientCode { get; internal set; }
    public string OrderCode { get; internal set; }
    public int SchemaVersion { get; internal set; }
    public string Payload { get; internal set; }
    public string PayloadHash { get; internal set; }
    public OutgoingMessageStatus Status { get; internal set; }
    public int Attempts { get; internal set; }
    public DateTime? ClaimedAt { get; internal set; }
    public string ClaimedBy { get; internal set; }
    public DateTime? SentAt { get; internal set; }
    public DateTime? CompletedAt { get; internal set; }
    public string MessageControlId { get; internal set; }
    public string AckCode { get; internal set; }
    public string AckMessage { get; internal set; }
    public string LastError { get; internal set; }

    public DateTime? LastModificationTime { get; internal set; }

    /// <summary>
    /// Builds an empty instance; it is private so that other code creates messages through Create.
    /// </summary>
    private OutgoingMessageEntity()
    {
    }

    private OutgoingMessageEntity(CreateOutgoingMessageArgs args) : base(args.Id)
    {
        var source = args.Source;

        TenantId = source.TenantId;
        Partner = source.Partner;
        EventType = source.EventType;
        Action = source.Action;
        EventKey = source.EventKey;
        OrderingKey = source.OrderingKey;
        PatientCode = source.PatientCode;
        OrderCode = source.OrderCode;
        SchemaVersion = source.SchemaVersion;
        Payload = source.Payload;
        // A missing hash is stored as an empty string rather than null.
        PayloadHash = source.PayloadHash ?? string.Empty;
        // Only a null payload selects Error; an empty string still yields Pending. Example:
        // Payload null with BuildError set gives Status Error and LastError equal to that build
        // error, while any payload gives Pending with LastError null.
        Status = source.Payload == null ? OutgoingMessageStatus.Error : OutgoingMessageStatus.Pending;
        LastError = source.Payload == null ? source.BuildError : null;
    }

    public static OutgoingMessageEntity Create(CreateOutgoingMessageArgs args)
    {
        Check.NotNull(args, nameof(args));
        Check.NotNull(args.Source, nameof(args.Source));
        Check.NotNullOrWhiteSpace(args.Source.Partner, nameof(args.Source.Partner));
        Check.NotNullOrWhiteSpace(args.Source.EventKey, nameof(args.Source.EventKey));
        Check.NotNullOrWhiteSpace(args.Source.OrderingKey, nameof(args.Source.OrderingKey));

        return new OutgoingMessageEntity(args);
    }
}
