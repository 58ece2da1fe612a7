/*
 * ABP application for the tests, started with the example's module: the integration EF module on
 * SQLite, one fresh database file per test class (used as an xunit class fixture).
 */
using System;
using System.Threading.Tasks;
using Melteria.Integration.Example;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace Melteria.Integration.Tests;

public class IntegrationTestApp : IAsyncLifetime
{
    private IAbpApplicationWithInternalServiceProvider _application;

    public T Get<T>() => _application.ServiceProvider.GetRequiredService<T>();

    /// <summary>Runs <paramref name="action"/> with <paramref name="tenantId"/> as the current tenant.</summary>
    public async Task<T> AsTenantAsync<T>(Guid? tenantId, Func<Task<T>> action)
    {
        using (Get<ICurrentTenant>().Change(tenantId))
        {
            return await action();
        }
    }

    public async Task InitializeAsync()
    {
        _application = await AbpApplicationFactory.CreateAsync<ExampleModule>(options => options.UseAutofac());
        await _application.InitializeAsync();
    }

    public async Task DisposeAsync()
    {
        await _application.ShutdownAsync();
        _application.Dispose();
    }
}
