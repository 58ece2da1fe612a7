/*
 * Tests IPartnerLinkStore on the SQLite database. It covers upsert by tenant, partner, entity type
 * and entity id, single lookups, child queries by parent entity id, and marking links removed.
 * Each test uses new tenant and entity GUIDs, so rows left by other tests in the shared database
 * never match its queries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Melteria.Integration.Args.PartnerLinks;
using Melteria.Integration.PartnerLinks;
using Xunit;

namespace Melteria.Integration.Tests;

public class PartnerLinkStoreTests : IClassFixture<IntegrationTestApp>
{
    private readonly IPartnerLinkStore _store;

    public PartnerLinkStoreTests(IntegrationTestApp app) => _store = app.Get<IPartnerLinkStore>();

    /// <summary>
    /// ExternalKey is built from the entity id so each link's key can be checked, while the
    /// fingerprint and sequence are fixed.
    /// </summary>
    private static UpsertPartnerLinkArgs Args(Guid? tenantId, PartnerLinkEntityType type, Guid entityId, Guid? parentId = null, string partner = "lab") => new()
    {
        TenantId = tenantId,
        Partner = partner,
        EntityType = type,
        EntityId = entityId,
        ExternalKey = "KEY-" + entityId,
        ParentId = parentId,
        Fingerprint = "fp-1",
        LastSequence = 7
    };

    [Fact]
    public async Task Upsert_get_children_and_mark_removed()
    {
        var tenantId = Guid.NewGuid();
        var orderId = Guid.NewGuid();
        var serviceId = Guid.NewGuid();

        var order = await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.Order, orderId));
        var service = await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.OrderService, serviceId, orderId));

        var found = await _store.GetAsync(tenantId, "lab", PartnerLinkEntityType.Order, orderId);
        // A fresh link is Active and keeps the fingerprint and sequence passed in.
        Assert.Equal((order.Id, "KEY-" + orderId, PartnerLinkState.Active, "fp-1", 7L), (found.Id, found.ExternalKey, found.State, found.Fingerprint, found.LastSequence));
        Assert.Equal(service.Id, Assert.Single(await _store.GetChildrenAsync(tenantId, "lab", orderId)).Id);

        Assert.True(await _store.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.OrderService, serviceId));
        var removed = await _store.GetAsync(tenantId, "lab", PartnerLinkEntityType.OrderService, serviceId);
        // Removal only changes the state. The external key and fingerprint stay, and GetAsync
        // still finds the link.
        Assert.Equal((PartnerLinkState.Removed, "KEY-" + serviceId, "fp-1"), (removed.State, removed.ExternalKey, removed.Fingerprint));
    }

    [Fact]
    public async Task Second_upsert_refreshes_the_same_row_and_reactivates_it()
    {
        var tenantId = Guid.NewGuid();
        var orderId = Guid.NewGuid();
        var first = await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.Order, orderId));
        // The link is marked removed first so the next upsert can be seen bringing it back to
        // Active.
        await _store.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.Order, orderId);
        var again = Args(tenantId, PartnerLinkEntityType.Order, orderId);
        again.ExternalKey = "KEY-2";
        again.Fingerprint = "fp-2";

        var second = await _store.UpsertAsync(again);

        // With the same tenant, partner, type and entity id, the upsert returns the existing row's
        // id and overwrites the key and fingerprint.
        Assert.Equal(first.Id, second.Id);
        var found = await _store.GetAsync(tenantId, "lab", PartnerLinkEntityType.Order, orderId);
        Assert.Equal((first.Id, "KEY-2", "fp-2", PartnerLinkState.Active), (found.Id, found.ExternalKey, found.Fingerprint, found.State));
    }

    [Fact]
    public async Task Children_match_parent_alone_within_tenant_and_partner()
    {
        var tenantId = Guid.NewGuid();
        var parentId = Guid.NewGuid();
        // Only the first two links should match. The patient link counts even though it is removed
        // and of another type, while the links under another partner, another tenant or another
        // parent do not.
        var service = await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.OrderService, Guid.NewGuid(), parentId));
        var patient = await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.Patient, Guid.NewGuid(), parentId));
        await _store.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.Patient, patient.EntityId);
        await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.OrderService, Guid.NewGuid(), parentId, partner: "pacs"));
        await _store.UpsertAsync(Args(Guid.NewGuid(), PartnerLinkEntityType.OrderService, Guid.NewGuid(), parentId));
        await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.OrderService, Guid.NewGuid(), Guid.NewGuid()));

        var children = await _store.GetChildrenAsync(tenantId, "lab", parentId);

        // Ids are sorted on both sides because the store's order is not part of what is checked.
        Assert.Equal(new[] { service.Id, patient.Id }.OrderBy(x => x), children.Select(x => x.Id).OrderBy(x => x));
    }

    [Fact]
    public async Task Missing_links_give_false_or_null()
    {
        var tenantId = Guid.NewGuid();
        var orderId = Guid.NewGuid();
        await _store.UpsertAsync(Args(tenantId, PartnerLinkEntityType.Order, orderId));

        // An unknown entity gives false, and a known entity asked for under another tenant gives
        // null.
        Assert.False(await _store.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.Order, Guid.NewGuid()));
        Assert.Null(await _store.GetAsync(Guid.NewGuid(), "lab", PartnerLinkEntityType.Order, orderId));
    }

    [Fact]
    public async Task Blank_partner_throws()
    {
        // A single-space partner is refused with an ArgumentException naming Partner.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => _store.UpsertAsync(Args(Guid.NewGuid(), PartnerLinkEntityType.Order, Guid.NewGuid(), partner: " ")));

        Assert.Equal(nameof(UpsertPartnerLinkArgs.Partner), error.ParamName);
    }
}
