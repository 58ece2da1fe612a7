/*
 * Tests IIntegrationOutbox.EnqueueAsync against the SQLite database. It covers what a stored row
 * holds, deduplication by tenant, partner and event key, joining the caller's unit of work, null
 * versus empty payloads, blank key validation, and the unique index underneath. All tests share
 * one database per class, so each one makes its own tenant and reads back only that tenant's rows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melteria.Integration.Args.Outbox;
using Melteria.Integration.Outbox;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using Xunit;

namespace Melteria.Integration.Tests;

public class OutboxTests : IClassFixture<IntegrationTestApp>
{
    private readonly IntegrationTestApp _app;

    public OutboxTests(IntegrationTestApp app) => _app = app;

    private IIntegrationOutbox Outbox => _app.Get<IIntegrationOutbox>();

    /// <summary>
    /// Every call gets the same partner and event key, and BuildError is always set, so whether
    /// LastError is filled depends only on the payload.
    /// </summary>
    private static EnqueueArgs Args(Guid? tenantId, string payload = "{}") => new()
    {
        TenantId = tenantId,
        Partner = "lab",
        EventType = OutgoingEventType.Order,
        Action = "create",
        EventKey = "order-1",
        OrderingKey = "O-1",
        PatientCode = "P-1",
        OrderCode = "O-1",
        Payload = payload,
        BuildError = "no services"
    };

    private Task<List<OutgoingMessageEntity>> RowsAsync(Guid tenantId)
        => _app.AsTenantAsync(tenantId, () => _app.Get<IRepository<OutgoingMessageEntity, Guid>>().GetListAsync());

    [Fact]
    public async Task Enqueue_stores_the_message()
    {
        var tenantId = Guid.NewGuid();

        var result = await Outbox.EnqueueAsync(Args(tenantId));

        Assert.True(result.Created);
        var row = Assert.Single(await RowsAsync(tenantId));
        Assert.Equal(result.Id, row.Id);
        Assert.Equal((tenantId, "lab", OutgoingEventType.Order, "create", "order-1", "O-1", "P-1", "O-1", "{}"),
            (row.TenantId.Value, row.Partner, row.EventType, row.Action, row.EventKey, row.OrderingKey, row.PatientCode, row.OrderCode, row.Payload));
        Assert.Equal(1, row.SchemaVersion);
        // The arguments give no PayloadHash, and the row holds an empty string rather than null.
        Assert.Equal("", row.PayloadHash);
        Assert.Equal(OutgoingMessageStatus.Pending, row.Status);
        Assert.Null(row.LastError);
    }

    [Fact]
    public async Task Repeated_key_returns_the_first_row_and_another_tenant_gets_its_own()
    {
        var tenantId = Guid.NewGuid();
        var otherTenantId = Guid.NewGuid();
        var first = await Outbox.EnqueueAsync(Args(tenantId));

        // This call uses the same tenant and key with a changed payload. The result carries the
        // first row's id with Created false, and the stored payload stays {}.
        var repeat = await Outbox.EnqueueAsync(Args(tenantId, "{\"changed\":true}"));
        var other = await Outbox.EnqueueAsync(Args(otherTenantId));

        Assert.Equal(new EnqueueResult(first.Id, false), repeat);
        Assert.Equal("{}", Assert.Single(await RowsAsync(tenantId)).Payload);
        Assert.True(other.Created);
        Assert.NotEqual(first.Id, other.Id);
        Assert.Single(await RowsAsync(otherTenantId));
    }

    [Fact]
    public async Task Enqueue_joins_the_callers_transaction()
    {
        var tenantId = Guid.NewGuid();
        var unitOfWorkManager = _app.Get<IUnitOfWorkManager>();

        // This unit of work is disposed without CompleteAsync, so its transaction rolls back and
        // the enqueued row is gone. The second unit of work completes and keeps its row.
        using (unitOfWorkManager.Begin(requiresNew: true, isTransactional: true))
        {
            await Outbox.EnqueueAsync(Args(tenantId));
        }
        Assert.Empty(await RowsAsync(tenantId));

        using (var uow = unitOfWorkManager.Begin(requiresNew: true, isTransactional: true))
        {
            await Outbox.EnqueueAsync(Args(tenantId));
            await uow.CompleteAsync();
        }
        Assert.Single(await RowsAsync(tenantId));
    }

    [Fact]
    public async Task Null_payload_is_stored_as_error_and_empty_payload_as_pending()
    {
        var tenantId = Guid.NewGuid();
        var empty = Args(tenantId, "");
        empty.EventKey = "order-2";

        // A null payload gives an Error row with BuildError as LastError. An empty string counts
        // as a payload, so that row is Pending with no error.
        await Outbox.EnqueueAsync(Args(tenantId, null));
        await Outbox.EnqueueAsync(empty);

        var rows = await RowsAsync(tenantId);
        var error = rows.Find(x => x.EventKey == "order-1");
        Assert.Equal((OutgoingMessageStatus.Error, "no services"), (error.Status, error.LastError));
        var pending = rows.Find(x => x.EventKey == "order-2");
        Assert.Equal((OutgoingMessageStatus.Pending, null), (pending.Status, pending.LastError));
    }

    [Theory]
    [InlineData(nameof(EnqueueArgs.Partner))]
    [InlineData(nameof(EnqueueArgs.EventKey))]
    [InlineData(nameof(EnqueueArgs.OrderingKey))]
    public async Task Blank_key_field_throws_and_stores_nothing(string field)
    {
        var tenantId = Guid.NewGuid();
        var args = Args(tenantId);
        // A single space must be refused with an ArgumentException naming the property, and
        // nothing may reach the table.
        typeof(EnqueueArgs).GetProperty(field).SetValue(args, " ");

        var error = await Assert.ThrowsAsync<ArgumentException>(() => Outbox.EnqueueAsync(args));

        Assert.Equal(field, error.ParamName);
        Assert.Empty(await RowsAsync(tenantId));
    }

    [Fact]
    public async Task Unique_index_rejects_a_second_row_with_the_same_key()
    {
        var tenantId = Guid.NewGuid();
        var repository = _app.Get<IRepository<OutgoingMessageEntity, Guid>>();
        // Entities made directly and inserted through the repository reach the database with no
        // earlier lookup. The second insert is therefore stopped by the unique index on tenant,
        // partner and event key.
        OutgoingMessageEntity New() => OutgoingMessageEntity.Create(new CreateOutgoingMessageArgs { Id = Guid.NewGuid(), Source = Args(tenantId) });

        await _app.AsTenantAsync(tenantId, () => repository.InsertAsync(New(), autoSave: true));

        await Assert.ThrowsAsync<DbUpdateException>(() => _app.AsTenantAsync(tenantId, () => repository.InsertAsync(New(), autoSave: true)));
    }
}
