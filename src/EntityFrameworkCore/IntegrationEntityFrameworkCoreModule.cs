/*
 * Registers IntegrationDbContext with a repository for every entity, so the stores and callers get
 * IRepository<T, Guid> for the three tables. The host picks the database provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Melteria.Integration.EntityFrameworkCore;

[DependsOn(typeof(IntegrationDomainModule), typeof(AbpEntityFrameworkCoreModule))]
public class IntegrationEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<IntegrationDbContext>(options => options.AddDefaultRepositories(includeAllEntities: true));
    }
}
