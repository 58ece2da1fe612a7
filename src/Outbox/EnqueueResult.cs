using System;

namespace Melteria.Integration.Outbox;

/// <summary>
/// What enqueueing returns. <see cref="Created"/> false means the same (partner, event key) was already
/// queued — enqueueing is idempotent and the caller gets back the existing row rather than a duplicate.
/// </summary>
public record EnqueueResult(Guid Id, bool Created);
