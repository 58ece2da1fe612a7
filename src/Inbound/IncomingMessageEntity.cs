/*
 * Inbound message row and the state machine that governs its processing. Create requires a
 * non-blank Partner, MessageControlId, OrderingKey and Payload. Claim moves the message into
 * Processing, and each attempt ends with MarkProcessed, MarkFailed, MarkIgnored,
 * MarkAwaitingRemote or ScheduleRetry. CompleteRemote or FailRemote resolve AwaitingRemote, and
 * Reprocess and Ignore act on failed or awaiting messages. Every transition from a disallowed
 * state throws the same BusinessException, and no method leads out of Processed or Ignored.
 */
using System;
using Melteria.Integration.Args.Inbound;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace Melteria.Integration.Inbound;

/// <summary>
/// Inbound partner message. Persisted once, then applied by a background worker — never inline, so
/// ingestion can't be blocked by a partner's schema or by local processing. Scoped by tenant.
/// </summary>
public class IncomingMessageEntity : Entity<Guid>, IMultiTenant
{
    public long Sequence { get; internal set; }
    public Guid? TenantId { get; internal set; }
    public string Partner { get; internal set; }
    public IncomingEventType EventType { get; internal set; }
    public string MessageControlId { get; internal set; }
    public string OrderingKey { get; internal set; }
    public string PatientCode { get; internal set; }
    public string OrderCode { get; internal set; }
    public string OrderServiceId { get; internal set; }
    public string Payload { get; internal set; }
    public IncomingMessageStatus Status { get; internal set; }
    public int Attempts { get; internal set; }
    public DateTime? NextAttemptAt { get; internal set; }
    public DateTime? LockedAt { get; internal set; }
    public DateTime? ProcessedAt { get; internal set; }
    public string LockedBy { get; internal set; }
    public string LastError { get; internal set; }
    public DateTime ReceivedAt { get; internal set; }

    private IncomingMessageEntity()
    {
    }

    /// <summary>
    /// Status, Attempts, Sequence and the lock and timing fields are not set here, so they start at
    /// their type defaults.
    /// </summary>
    private IncomingMessageEntity(CreateIncomingMessageArgs args) : base(args.Id)
    {
        TenantId = args.TenantId;
        Partner = args.Partner;
        EventType = args.EventType;
        MessageControlId = args.MessageControlId;
        OrderingKey = args.OrderingKey;
        PatientCode = args.PatientCode;
        OrderCode = args.OrderCode;
        OrderServiceId = args.OrderServiceId;
        Payload = args.Payload;
        ReceivedAt = args.ReceivedAt;
    }

    public static IncomingMessageEntity Create(CreateIncomingMessageArgs args)
    {
        Check.NotNull(args, nameof(args));
        Check.NotNullOrWhiteSpace(args.Partner, nameof(args.Partner));
        Check.NotNullOrWhiteSpace(args.MessageControlId, nameof(args.MessageControlId));
        Check.NotNullOrWhiteSpace(args.OrderingKey, nameof(args.OrderingKey));
        Check.NotNullOrWhiteSpace(args.Payload, nameof(args.Payload));

        return new IncomingMessageEntity(args);
    }

    /// <summary>Replaces the stored payload.</summary>
    public void SetPayload(string payload)
    {
        // Allowed in any state, unlike the transitions below.
        Check.NotNullOrWhiteSpace(payload, nameof(payload));
        Payload = payload;
    }

    public void Claim(DateTime now, string lockedBy)
    {
        // A message already in Processing can be claimed again; that adds another attempt and
        // overwrites the lock time and owner.
        if (Status is not (IncomingMessageStatus.Pending or IncomingMessageStatus.Processing))
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        Status = IncomingMessageStatus.Processing;
        // Attempts counts claims, so a message sent back twice through ScheduleRetry and claimed a
        // third time reads 3. NextAttemptAt is not cleared here.
        Attempts += 1;
        LockedAt = now;
        LockedBy = lockedBy;
    }

    public void MarkProcessed(DateTime now)
    {
        if (Status != IncomingMessageStatus.Processing)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // LockedAt and LockedBy are left as they were.
        Status = IncomingMessageStatus.Processed;
        ProcessedAt = now;
    }

    public void MarkFailed(string error)
    {
        if (Status != IncomingMessageStatus.Processing)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // Reached from Processing, whereas FailRemote reaches the same Failed state from
        // AwaitingRemote.
        Status = IncomingMessageStatus.Failed;
        LastError = error;
    }

    public void MarkIgnored(string error)
    {
        if (Status != IncomingMessageStatus.Processing)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        Status = IncomingMessageStatus.Ignored;
        LastError = error;
    }

    /// <summary>Hand the message to a remote system. It waits until the callback resolves it.</summary>
    public void MarkAwaitingRemote()
    {
        if (Status != IncomingMessageStatus.Processing)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // No error or time is recorded; the message stays here until CompleteRemote, FailRemote,
        // Reprocess or Ignore.
        Status = IncomingMessageStatus.AwaitingRemote;
    }

    /// <summary>The remote system's callback says the action succeeded.</summary>
    public void CompleteRemote(DateTime now)
    {
        if (Status != IncomingMessageStatus.AwaitingRemote)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // ProcessedAt takes the callback's time, as MarkProcessed does for a direct success.
        Status = IncomingMessageStatus.Processed;
        ProcessedAt = now;
    }

    /// <summary>The remote system's callback says the action failed or was not done.</summary>
    public void FailRemote(string error)
    {
        if (Status != IncomingMessageStatus.AwaitingRemote)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        Status = IncomingMessageStatus.Failed;
        LastError = error;
    }

    public void ScheduleRetry(DateTime nextAttemptAt, string error)
    {
        if (Status != IncomingMessageStatus.Processing)
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // Returns the message to Pending with NextAttemptAt set; Attempts is kept, so attempt
        // counts add up across retries.
        Status = IncomingMessageStatus.Pending;
        NextAttemptAt = nextAttemptAt;
        LastError = error;
    }

    /// <summary>
    /// Send a failed or awaiting-remote message through the pipeline once more, from the top.
    /// Allowed only from those two states.
    /// </summary>
    public void Reprocess()
    {
        if (Status is not (IncomingMessageStatus.Failed or IncomingMessageStatus.AwaitingRemote))
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // Unlike ScheduleRetry, this resets Attempts to 0 and clears NextAttemptAt, while
        // LastError is kept. Example: a message that failed after 3 attempts becomes Pending with
        // Attempts 0, and its next Claim sets it to 1.
        Status = IncomingMessageStatus.Pending;
        Attempts = 0;
        NextAttemptAt = null;
    }

    /// <summary>
    /// Close a failed or awaiting-remote message without running it. Allowed only from those two states.
    /// </summary>
    public void Ignore()
    {
        if (Status is not (IncomingMessageStatus.Failed or IncomingMessageStatus.AwaitingRemote))
        {
            throw new BusinessException("ErrorCode:Integration:101");
        }

        // Unlike MarkIgnored, this leaves LastError unchanged.
        Status = IncomingMessageStatus.Ignored;
    }
}
