/*
 * Declares async operations on stored partner links, each scoped by a nullable tenant id and a
 * partner string; single-link lookup and removal also key on entity type and entity id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melteria.Integration.Args.PartnerLinks;

namespace Melteria.Integration.PartnerLinks;

/// <summary>
/// Domain service for reading and writing partner links; the tenant is passed in by the caller.
/// </summary>
public interface IPartnerLinkStore
{
    /// <summary>Current link for a local entity, or null when none is recorded.</summary>
    Task<PartnerLinkEntity> GetAsync(Guid? tenantId, string partner, PartnerLinkEntityType entityType, Guid entityId);

    /// <summary>
    /// Links whose parent is <paramref name="parentId"/>.
    /// Children are matched by parent id alone, with no entity type filter.
    /// </summary>
    Task<List<PartnerLinkEntity>> GetChildrenAsync(Guid? tenantId, string partner, Guid parentId);

    /// <summary>Insert or refresh. Idempotent on (tenant, partner, type, local id).</summary>
    Task<PartnerLinkEntity> UpsertAsync(UpsertPartnerLinkArgs args);

    /// <summary>True when a link was marked removed, false when none existed.</summary>
    Task<bool> MarkRemovedAsync(Guid? tenantId, string partner, PartnerLinkEntityType entityType, Guid entityId);
}
