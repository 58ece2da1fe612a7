/*
 * Reads and writes partner links for a given tenant. Each public method switches the ambient
 * tenant to the one passed in for the length of the call, and also filters on TenantId explicitly.
 * Every lookup of a single link goes through FindAsync on tenant, partner, entity type and local
 * id. Writes are saved immediately with autoSave.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melteria.Integration.Args.PartnerLinks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;

namespace Melteria.Integration.PartnerLinks;

/// <summary>
/// Implements <see cref="IPartnerLinkStore"/> over the EF repository, scoped by the current tenant.
/// </summary>
public class PartnerLinkStore : IPartnerLinkStore, ITransientDependency
{
    private readonly IRepository<PartnerLinkEntity, Guid> _repository;
    private readonly IGuidGenerator _guidGenerator;
    private readonly ICurrentTenant _currentTenant;

    public PartnerLinkStore(
        IRepository<PartnerLinkEntity, Guid> repository,
        IGuidGenerator guidGenerator,
        ICurrentTenant currentTenant)
    {
        _repository = repository;
        _guidGenerator = guidGenerator;
        _currentTenant = currentTenant;
    }

    /// <inheritdoc />
    public async Task<PartnerLinkEntity> GetAsync(Guid? tenantId, string partner, PartnerLinkEntityType entityType, Guid entityId)
    {
        using (_currentTenant.Change(tenantId))
        {
            return await FindAsync(tenantId, partner, entityType, entityId);
        }
    }

    /// <inheritdoc />
    public async Task<List<PartnerLinkEntity>> GetChildrenAsync(Guid? tenantId, string partner, Guid parentId)
    {
        using (_currentTenant.Change(tenantId))
        {
            // Matches on parent only, not on entity type or state, so removed children are
            // returned too.
            return await _repository.GetListAsync(x => x.TenantId == tenantId && x.Partner == partner && x.ParentId == parentId);
        }
    }

    /// <inheritdoc />
    public async Task<PartnerLinkEntity> UpsertAsync(UpsertPartnerLinkArgs args)
    {
        Check.NotNull(args, nameof(args));
        Check.NotNullOrWhiteSpace(args.Partner, nameof(args.Partner));

        using (_currentTenant.Change(args.TenantId))
        {
            // An existing link is refreshed in place, so a repeated call with the same key updates
            // rather than inserts, and a link previously marked removed becomes Active again.
            var link = await FindAsync(args.TenantId, args.Partner, args.EntityType, args.EntityId);
            if (link == null)
            {
                // The new link's id comes from the ABP GUID generator; the tenant and identity
                // fields come from args.
                link = PartnerLinkEntity.Create(new CreatePartnerLinkArgs { Id = _guidGenerator.Create(), Source = args });
                return await _repository.InsertAsync(link, autoSave: true);
            }

            link.Refresh(args);
            return await _repository.UpdateAsync(link, autoSave: true);
        }
    }

    /// <inheritdoc />
    public async Task<bool> MarkRemovedAsync(Guid? tenantId, string partner, PartnerLinkEntityType entityType, Guid entityId)
    {
        using (_currentTenant.Change(tenantId))
        {
            var link = await FindAsync(tenantId, partner, entityType, entityId);
            // No link means nothing to mark, which is reported as false rather than as an
            // exception.
            if (link == null)
            {
                return false;
            }

            link.MarkRemoved();
            await _repository.UpdateAsync(link, autoSave: true);
            return true;
        }
    }

    /// <summary>
    /// Returns null when no row matches.
    /// </summary>
    private Task<PartnerLinkEntity> FindAsync(Guid? tenantId, string partner, PartnerLinkEntityType entityType, Guid entityId)
        => _repository.FindAsync(x => x.TenantId == tenantId && x.Partner == partner && x.EntityType == entityType && x.EntityId == entityId);
}
