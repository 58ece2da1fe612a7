/*
 * Declares async operations on stored partner links, each scoped by a nullable tenant id and a
 * partner string; single-link lookup and removal also key on entity type and entity id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melteria.Integration.Args.PartnerLinks;

namespace Melteria.Integration.PartnerLinks
{
    public interface IPartnerLinkStore
    {
        Task<PartnerLinkEntity> GetAsync(
            Guid? tenantId,
            string partner,
            PartnerLinkEntityType entityType,
            Guid entityId
        );

        /// <summary>
        /// Children are matched by parent id alone, with no entity type filter.
        /// </summary>
        Task<List<PartnerLinkEntity>> GetChildrenAsync(
            Guid? tenantId,
            string partner,
            Guid parentId
        );

        Task<PartnerLinkEntity> UpsertAsync(UpsertPartnerLinkArgs args);

        Task<bool> MarkRemovedAsync(
            Guid? tenantId,
            string partner,
            PartnerLinkEntityType entityType,
            Guid entityId
        );
    }
}
