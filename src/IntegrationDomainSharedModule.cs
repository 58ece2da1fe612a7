/*
 * ABP module for the integration types shared across layers; IntegrationDomainModule depends on it.
 */
using Volo.Abp.Modularity;

namespace Melteria.Integration;

public class IntegrationDomainSharedModule : AbpModule
{
}
