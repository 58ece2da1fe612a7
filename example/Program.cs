/*
 * Runs each job of the integration library once on SQLite and prints what the calls return.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Melteria.Integration;
using Melteria.Integration.Args.Inbound;
using Melteria.Integration.Args.Outbox;
using Melteria.Integration.Args.PartnerLinks;
using Melteria.Integration.Example;
using Melteria.Integration.Hashing;
using Melteria.Integration.Inbound;
using Melteria.Integration.Outbox;
using Melteria.Integration.PartnerLinks;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

// InitializeAsync runs ExampleModule's start step, which creates the tables in a new temp SQLite
// file, so it must finish before any service is used.
using var app = await AbpApplicationFactory.CreateAsync<ExampleModule>(options => options.UseAutofac());
await app.InitializeAsync();
var services = app.ServiceProvider;
var tenantId = Guid.NewGuid();

// Canonical JSON: the same JSON with keys in another order hashes the same.
var payload = new { PatientCode = "P-1", Order = new { Code = "O-1", Services = new[] { "CT", "MR" } } };
// Keys come out camelCased and sorted, with arrays in order, giving
// {"order":{"code":"O-1","services":["CT","MR"]},"patientCode":"P-1"}. The reordered text parsed
// next serializes to the same text, so both printed hashes match.
var hash = CanonicalJson.Hash(payload);
var reordered = JsonNode.Parse("""{"order":{"services":["CT","MR"],"code":"O-1"},"patientCode":"P-1"}""");
Console.WriteLine($"canonical: {CanonicalJson.Serialize(payload)} hash {hash}");
Console.WriteLine($"reordered: {CanonicalJson.Serialize(reordered)} hash {CanonicalJson.Hash(reordered)}");

// Outbox
var outbox = services.GetRequiredService<IIntegrationOutbox>();
// Builds outbox arguments that differ only in event key and payload. The hash is taken from the
// parsed payload and is null when the payload is null.
EnqueueArgs Enqueue(string key, string json) => new()
{
    TenantId = tenantId, Partner = "lab", EventType = OutgoingEventType.Order, Action = "create",
    EventKey = key, OrderingKey = "O-1", OrderCode = "O-1", Payload = json, PayloadHash = json == null ? null : CanonicalJson.Hash(JsonNode.Parse(json))
};
var first = await outbox.EnqueueAsync(Enqueue("order-1", CanonicalJson.Serialize(payload)));
Console.WriteLine($"enqueue order-1: {first}");
Console.WriteLine($"enqueue order-2: {await outbox.EnqueueAsync(Enqueue("order-2", "{}"))}");
// This call reuses the first call's event key with another payload. The outbox returns the first
// row's id with Created false and keeps the payload it stored first.
Console.WriteLine($"enqueue order-1 again: {await outbox.EnqueueAsync(Enqueue("order-1", "{}"))}");
// A null payload with BuildError set is still stored, as an Error row whose LastError is the build
// error.
var broken = Enqueue("order-3", null);
broken.BuildError = "order has no services";
Console.WriteLine($"enqueue order-3 without payload: {await outbox.EnqueueAsync(broken)}");
try
{
    // A blank event key throws ArgumentException and stores nothing.
    await outbox.EnqueueAsync(Enqueue(" ", "{}"));
}
catch (ArgumentException e)
{
    Console.WriteLine($"enqueue blank key: {e.Message}");
}

var currentTenant = services.GetRequiredService<ICurrentTenant>();
// Repository reads are filtered by the current tenant, so this switch is needed to list the three
// rows stored above: order-1, order-2 and order-3.
using (currentTenant.Change(tenantId))
{
    foreach (var row in await services.GetRequiredService<IRepository<OutgoingMessageEntity, Guid>>().GetListAsync())
    {
        Console.WriteLine($"  row {row.Id} {row.EventKey} {row.Status} hash '{row.PayloadHash}' error '{row.LastError}'");
    }
}

// Partner links
var links = services.GetRequiredService<IPartnerLinkStore>();
var orderId = Guid.NewGuid();
var serviceIds = new[] { Guid.NewGuid(), Guid.NewGuid() };
// Every link gets the payload hash as its fingerprint. ParentId holds the parent's local entity
// id, not the parent's link row id.
UpsertPartnerLinkArgs Link(PartnerLinkEntityType type, Guid id, string key, Guid? parentId) => new()
{
    TenantId = tenantId, Partner = "lab", EntityType = type, EntityId = id, ExternalKey = key, ParentId = parentId, Fingerprint = hash
};
var order = await links.UpsertAsync(Link(PartnerLinkEntityType.Order, orderId, "LAB-O-1", null));
Console.WriteLine($"upsert order: {order.Id} {order.ExternalKey} fingerprint {order.Fingerprint}");
foreach (var serviceId in serviceIds)
{
    var child = await links.UpsertAsync(Link(PartnerLinkEntityType.OrderService, serviceId, "LAB-S-" + serviceId.ToString()[..4], orderId));
    Console.WriteLine($"upsert order service: {child.Id} {child.ExternalKey} parent {child.ParentId}");
}
// Upserting the same tenant, partner, type and entity updates the existing row. The id stays the
// same and the external key becomes LAB-O-2, which GetAsync returns next.
var again = await links.UpsertAsync(Link(PartnerLinkEntityType.Order, orderId, "LAB-O-2", null));
Console.WriteLine($"upsert order again: {again.Id} {again.ExternalKey} (same row: {again.Id == order.Id})");
var found = await links.GetAsync(tenantId, "lab", PartnerLinkEntityType.Order, orderId);
Console.WriteLine($"get order: {found.Id} {found.ExternalKey} {found.State}");
// Children are matched on parent entity id within tenant and partner, whatever their type or
// state; here that gives the two service links.
var children = await links.GetChildrenAsync(tenantId, "lab", orderId);
Console.WriteLine($"children: {string.Join(", ", children.Select(c => c.ExternalKey))}");
// Returns true for an existing link, which keeps its key and is only flagged Removed. An entity
// with no link gives false.
Console.WriteLine($"mark removed child: {await links.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.OrderService, serviceIds[0])}");
Console.WriteLine($"mark removed unknown: {await links.MarkRemovedAsync(tenantId, "lab", PartnerLinkEntityType.OrderService, Guid.NewGuid())}");

// Inbound
var inbound = services.GetRequiredService<IRepository<IncomingMessageEntity, Guid>>();
using (currentTenant.Change(tenantId))
{
    IncomingMessageEntity Receive(string controlId) => IncomingMessageEntity.Create(new CreateIncomingMessageArgs
    {
        Id = Guid.NewGuid(), TenantId = tenantId, Partner = "lab", EventType = IncomingEventType.OrderService,
        MessageControlId = controlId, OrderingKey = "O-1", OrderCode = "O-1", Payload = "{}", ReceivedAt = DateTime.UtcNow
    });

    var message = await inbound.InsertAsync(Receive("MSG-1"), autoSave: true);
    message = await inbound.GetAsync(message.Id);
    // Claim moves Pending to Processing with one attempt. After the message waits on the remote
    // side, CompleteRemote sets Processed and ProcessedAt, so this prints Processed with 1
    // attempt.
    message.Claim(DateTime.UtcNow, "worker-1");
    message.MarkAwaitingRemote();
    message.CompleteRemote(DateTime.UtcNow);
    await inbound.UpdateAsync(message, autoSave: true);
    message = await inbound.GetAsync(message.Id);
    Console.WriteLine($"inbound MSG-1: {message.Status} attempts {message.Attempts} processed at {message.ProcessedAt:O}");

    var second = await inbound.InsertAsync(Receive("MSG-2"), autoSave: true);
    second = await inbound.GetAsync(second.Id);
    // Attempts run as follows: this Claim makes 1, Reprocess resets them to 0 and returns the
    // message to Pending, and the next Claim makes 1 again. ScheduleRetry then sets the next try
    // five minutes ahead.
    second.Claim(DateTime.UtcNow, "worker-1");
    second.MarkFailed("order not found");
    second.Reprocess();
    second.Claim(DateTime.UtcNow, "worker-2");
    second.ScheduleRetry(DateTime.UtcNow.AddMinutes(5), "database busy");
    await inbound.UpdateAsync(second, autoSave: true);
    second = await inbound.GetAsync(second.Id);
    Console.WriteLine($"inbound MSG-2: {second.Status} attempts {second.Attempts} next {second.NextAttemptAt:O} error '{second.LastError}'");

    try
    {
        // message is already Processed here. The call only changes the object in memory, since
        // nothing is saved after it.
        message.MarkFailed("too late");
    }
    catch (BusinessException e)
    {
        Console.WriteLine($"MarkFailed on a processed message: {e.Code}");
    }
}

await app.ShutdownAsync();
