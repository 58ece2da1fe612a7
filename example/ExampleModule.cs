/*
 * Host module for the example: SQLite on a fresh temp file for the "Ris" connection string, with
 * the tables created on start.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melteria.Integration.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.Sqlite;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Melteria.Integration.Example;

/// <summary>
/// AbpAutofacModule is needed because the example and the tests start the app with UseAutofac. The
/// SQLite module provides the UseSqlite call below.
/// </summary>
[DependsOn(typeof(IntegrationEntityFrameworkCoreModule), typeof(AbpEntityFrameworkCoreSqliteModule), typeof(AbpAutofacModule))]
public class ExampleModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // A new GUID in the file name gives each application start its own empty database file, so
        // separate runs and test classes share no rows.
        var file = Path.Combine(Path.GetTempPath(), "melteria-integration-" + Guid.NewGuid() + ".db");
        Configure<AbpDbConnectionOptions>(options => options.ConnectionStrings[IntegrationDbProperties.ConnectionStringName] = "Data Source=" + file);
        Configure<AbpDbContextOptions>(options => options.UseSqlite());
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        // The DbContext provider only works inside a unit of work, so one is opened here.
        // EnsureCreatedAsync then builds every table and index from the model before any store is
        // used.
        using var uow = context.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin();
        var db = await context.ServiceProvider.GetRequiredService<IDbContextProvider<IntegrationDbContext>>().GetDbContextAsync();
        await db.Database.EnsureCreatedAsync();
        await uow.CompleteAsync();
    }
}
