/*
 * Tests the inbound message entity: creating and storing it through the repository under a tenant,
 * rejecting blank required fields, counting attempts across claims and retries, and its allowed
 * and refused state transitions. Two dictionaries name start states and transitions by string so
 * that one theory can combine them, and every refused pair must throw a BusinessException with the
 * same error code. Only the first test goes to the database; the rest work on entities in memory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melteria.Integration.Args.Inbound;
using Melteria.Integration.Inbound;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Melteria.Integration.Tests;

public class IncomingMessageTests : IClassFixture<IntegrationTestApp>
{
    /// <summary>
    /// A fixed UTC time lets the tests compare stored and computed timestamps exactly.
    /// </summary>
    private static readonly DateTime Now = new(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

    private readonly IntegrationTestApp _app;

    public IncomingMessageTests(IntegrationTestApp app) => _app = app;

    private static CreateIncomingMessageArgs Args(Guid? tenantId = null) => new()
    {
        Id = Guid.NewGuid(),
        TenantId = tenantId,
        Partner = "lab",
        EventType = IncomingEventType.OrderService,
        MessageControlId = "MSG-1",
        OrderingKey = "O-1",
        OrderServiceId = "S-1",
        Payload = "{}",
        ReceivedAt = Now
    };

    /// <summary>
    /// Returns a fresh message already in Processing with one attempt, which is the starting point
    /// for most transitions.
    /// </summary>
    private static IncomingMessageEntity Claimed()
    {
        var message = IncomingMessageEntity.Create(Args());
        message.Claim(Now, "worker");
        return message;
    }

    [Fact]
    public async Task Create_store_claim_and_mark_processed()
    {
        var tenantId = Guid.NewGuid();
        var repository = _app.Get<IRepository<IncomingMessageEntity, Guid>>();
        var message = IncomingMessageEntity.Create(Args(tenantId));

        // Each repository call runs with the message's tenant as the current tenant, matching the
        // TenantId it was created with.
        await _app.AsTenantAsync(tenantId, () => repository.InsertAsync(message, autoSave: true));
        var loaded = await _app.AsTenantAsync(tenantId, () => repository.GetAsync(message.Id));
        loaded.Claim(Now, "worker-1");
        loaded.MarkProcessed(Now.AddSeconds(1));
        await _app.AsTenantAsync(tenantId, () => repository.UpdateAsync(loaded, autoSave: true));

        var stored = await _app.AsTenantAsync(tenantId, () => repository.GetAsync(message.Id));
        // One claim means one attempt. The claim time becomes LockedAt, and the processed time,
        // one second later, becomes ProcessedAt.
        Assert.Equal((IncomingMessageStatus.Processed, 1, "worker-1", Now, Now.AddSeconds(1)),
            (stored.Status, stored.Attempts, stored.LockedBy, stored.LockedAt.Value, stored.ProcessedAt.Value));
        Assert.Equal(("lab", "MSG-1", "O-1", "S-1", "{}", Now), (stored.Partner, stored.MessageControlId, stored.OrderingKey, stored.OrderServiceId, stored.Payload, stored.ReceivedAt));
    }

    [Theory]
    [InlineData(nameof(CreateIncomingMessageArgs.Partner))]
    [InlineData(nameof(CreateIncomingMessageArgs.MessageControlId))]
    [InlineData(nameof(CreateIncomingMessageArgs.OrderingKey))]
    [InlineData(nameof(CreateIncomingMessageArgs.Payload))]
    public void Create_rejects_a_blank_required_field(string field)
    {
        var args = Args();
        // Reflection sets the named property to a single space. Create must throw with that
        // property's name as ParamName, so whitespace counts as blank.
        typeof(CreateIncomingMessageArgs).GetProperty(field).SetValue(args, " ");

        Assert.Equal(field, Assert.Throws<ArgumentException>(() => IncomingMessageEntity.Create(args)).ParamName);
    }

    [Fact]
    public void Attempts_add_up_across_retries_and_reprocess_resets_them()
    {
        var message = Claimed();
        message.ScheduleRetry(Now.AddMinutes(1), "busy");
        message.Claim(Now.AddMinutes(1), "worker");
        // The second claim raises attempts to 2, and NextAttemptAt keeps the retry time, one
        // minute after Now.
        Assert.Equal((IncomingMessageStatus.Processing, 2, Now.AddMinutes(1)), (message.Status, message.Attempts, message.NextAttemptAt.Value));

        message.MarkFailed("broken");
        message.Reprocess();

        // Reprocess returns the message to Pending, resets attempts to 0 and clears NextAttemptAt,
        // but keeps the last error text.
        Assert.Equal((IncomingMessageStatus.Pending, 0, null, "broken"), (message.Status, message.Attempts, message.NextAttemptAt, message.LastError));
    }

    [Fact]
    public void Remote_callbacks_resolve_awaiting_remote()
    {
        var completed = Claimed();
        completed.MarkAwaitingRemote();
        // CompleteRemote takes the time to record as ProcessedAt. FailRemote records its reason as
        // LastError and ends in Failed.
        completed.CompleteRemote(Now.AddHours(1));
        var failed = Claimed();
        failed.MarkAwaitingRemote();
        failed.FailRemote("rejected");

        Assert.Equal((IncomingMessageStatus.Processed, Now.AddHours(1)), (completed.Status, completed.ProcessedAt.Value));
        Assert.Equal((IncomingMessageStatus.Failed, "rejected"), (failed.Status, failed.LastError));
    }

    [Fact]
    public void MarkIgnored_records_the_error_and_Ignore_keeps_it()
    {
        var marked = Claimed();
        marked.MarkIgnored("not ours");
        var ignored = Claimed();
        ignored.MarkFailed("broken");
        // Ignore from Failed keeps the earlier error, while MarkIgnored from Processing replaces
        // it with its own reason.
        ignored.Ignore();

        Assert.Equal((IncomingMessageStatus.Ignored, "not ours"), (marked.Status, marked.LastError));
        Assert.Equal((IncomingMessageStatus.Ignored, "broken"), (ignored.Status, ignored.LastError));
    }

    /// <summary>
    /// Each entry drives a new Pending message into the named state using only allowed transitions.
    /// </summary>
    private static readonly Dictionary<string, Action<IncomingMessageEntity>> States = new()
    {
        ["Pending"] = _ => { },
        ["Processing"] = m => m.Claim(Now, "worker"),
        ["Processed"] = m => { m.Claim(Now, "worker"); m.MarkProcessed(Now); },
        ["Failed"] = m => { m.Claim(Now, "worker"); m.MarkFailed("broken"); },
        ["Ignored"] = m => { m.Claim(Now, "worker"); m.MarkIgnored("not ours"); },
        ["AwaitingRemote"] = m => { m.Claim(Now, "worker"); m.MarkAwaitingRemote(); }
    };

    private static readonly Dictionary<string, Action<IncomingMessageEntity>> Transitions = new()
    {
        ["Claim"] = m => m.Claim(Now, "worker"),
        ["MarkProcessed"] = m => m.MarkProcessed(Now),
        ["MarkFailed"] = m => m.MarkFailed("broken"),
        ["MarkIgnored"] = m => m.MarkIgnored("not ours"),
        ["MarkAwaitingRemote"] = m => m.MarkAwaitingRemote(),
        ["CompleteRemote"] = m => m.CompleteRemote(Now),
        ["FailRemote"] = m => m.FailRemote("rejected"),
        ["ScheduleRetry"] = m => m.ScheduleRetry(Now, "busy"),
        ["Reprocess"] = m => m.Reprocess(),
        ["Ignore"] = m => m.Ignore()
    };

    /// <summary>
    /// Each row pairs a start state with a transition the entity must refuse. Pairs not listed here
    /// are not checked by this theory.
    /// </summary>
    [Theory]
    [InlineData("Failed", "Claim")]
    [InlineData("Processed", "Claim")]
    [InlineData("Ignored", "Claim")]
    [InlineData("Pending", "MarkProcessed")]
    [InlineData("AwaitingRemote", "MarkFailed")]
    [InlineData("Pending", "MarkIgnored")]
    [InlineData("AwaitingRemote", "MarkAwaitingRemote")]
    [InlineData("Processing", "CompleteRemote")]
    [InlineData("Failed", "FailRemote")]
    [InlineData("Pending", "ScheduleRetry")]
    [InlineData("Processing", "Reprocess")]
    [InlineData("Processed", "Reprocess")]
    [InlineData("Pending", "Ignore")]
    [InlineData("Ignored", "Ignore")]
    public void Disallowed_transition_throws_the_integration_error(string state, string transition)
    {
        var message = IncomingMessageEntity.Create(Args());
        States[state](message);

        var error = Assert.Throws<BusinessException>(() => Transitions[transition](message));

        // All refused transitions share this one error code.
        Assert.Equal("ErrorCode:Integration:101", error.Code);
    }
}
