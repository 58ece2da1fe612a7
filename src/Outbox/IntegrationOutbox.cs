/*
 * Queues an outbound message at most once per tenant, partner and event key. EnqueueAsync first
 * looks for an existing row and, if it finds one, returns its id with Created false. Otherwise it
 * builds the entity and inserts it in a transactional unit of work that joins the caller's one, if
 * any. If that insert fails with a database update error, it looks again and returns the row that
 * another caller stored.
 */
using System;
using System.Threading.Tasks;
using Melteria.Integration.Args.Outbox;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Melteria.Integration.Outbox;

/// <summary>
/// Implements <see cref="IIntegrationOutbox"/> over the EF repository, scoped by the current tenant.
/// </summary>
public class IntegrationOutbox : IIntegrationOutbox, ITransientDependency
{
    private readonly IRepository<OutgoingMessageEntity, Guid> _repository;
    private readonly IGuidGenerator _guidGenerator;
    private readonly ICurrentTenant _currentTenant;
    private readonly IUnitOfWorkManager _unitOfWorkManager;

    public IntegrationOutbox(
        IRepository<OutgoingMessageEntity, Guid> repository,
        IGuidGenerator guidGenerator,
        ICurrentTenant currentTenant,
        IUnitOfWorkManager unitOfWorkManager)
    {
        _repository = repository;
        _guidGenerator = guidGenerator;
        _currentTenant = currentTenant;
        _unitOfWorkManager = unitOfWorkManager;
    }

    /// <inheritdoc />
    public async Task<EnqueueResult> EnqueueAsync(EnqueueArgs args)
    {
        Check.NotNull(args, nameof(args));
        Check.NotNullOrWhiteSpace(args.Partner, nameof(args.Partner));
        // OrderingKey is not checked here; OutgoingMessageEntity.Create rejects a blank one before
        // any insert.
        Check.NotNullOrWhiteSpace(args.EventKey, nameof(args.EventKey));

        using (_currentTenant.Change(args.TenantId))
        {
            var existing = await FindAsync(args);
            if (existing != null)
            {
                return new EnqueueResult(existing.Id, Created: false);
            }

            var entity = OutgoingMessageEntity.Create(new CreateOutgoingMessageArgs
            {
                Id = _guidGenerator.Create(),
                Source = args
            });

            try
            {
                // The insert joins the caller's transaction, so it commits or rolls back with the
                // business change; autoSave flushes it inside this try, so a constraint failure is
                // thrown here where the catch can handle it.
                using (var uow = _unitOfWorkManager.Begin(requiresNew: false, isTransactional: true))
                {
                    await _repository.InsertAsync(entity, autoSave: true);
                    await uow.CompleteAsync();
                    return new EnqueueResult(entity.Id, Created: true);
                }
            }
            catch (DbUpdateException)
            {
                // A concurrent enqueue won the unique (TenantId, Partner, EventKey) — return the existing row.
                var raced = await FindAsync(args);
                // No matching row means the failure was not a duplicate, so the original exception
                // is rethrown.
                if (raced == null)
                {
                    throw;
                }

                return new EnqueueResult(raced.Id, Created: false);
            }
        }
    }

    private Task<OutgoingMessageEntity> FindAsync(EnqueueArgs args)
        => _repository.FindAsync(x => x.TenantId == args.TenantId && x.Partner == args.Partner && x.EventKey == args.EventKey);
}
