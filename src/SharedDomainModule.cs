/*
 * The larger program's shared domain module, as IntegrationDomainModule names it; it adds nothing
 * here.
 */
using Volo.Abp.Modularity;

namespace Melteria.Shared;

public class SharedDomainModule : AbpModule
{
}
