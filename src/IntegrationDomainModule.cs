/*
 * ABP domain module for integration, loaded after the three modules it depends on.
 */
using Melteria.Shared;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace Melteria.Integration;

[DependsOn(typeof(SharedDomainModule), typeof(AbpDddDomainModule), typeof(IntegrationDomainSharedModule))]
public class IntegrationDomainModule : AbpModule
{
}
