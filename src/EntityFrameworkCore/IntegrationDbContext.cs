/*
 * EF Core context for the integration tables, on the "Ris" connection string. Each table is named
 * with IntegrationDbProperties' prefix and schema; the unique (TenantId, Partner, EventKey) index is
 * what makes a concurrent duplicate enqueue fail with DbUpdateException.
 */
using Melteria.Integration.Inbound;
using Melteria.Integration.Outbox;
using Melteria.Integration.PartnerLinks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace Melteria.Integration.EntityFrameworkCore;

[ConnectionStringName(IntegrationDbProperties.ConnectionStringName)]
public class IntegrationDbContext : AbpDbContext<IntegrationDbContext>
{
    public DbSet<OutgoingMessageEntity> OutgoingMessages { get; set; }
    public DbSet<PartnerLinkEntity> PartnerLinks { get; set; }
    public DbSet<IncomingMessageEntity> IncomingMessages { get; set; }

    public IntegrationDbContext(DbContextOptions<IntegrationDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        builder.Entity<OutgoingMessageEntity>(b =>
        {
            b.ToTable(IntegrationDbProperties.DbTablePrefix + "OutgoingMessages", IntegrationDbProperties.DbSchema);
            b.ConfigureByConvention();
            b.HasIndex(x => new { x.TenantId, x.Partner, x.EventKey }).IsUnique();
        });

        builder.Entity<PartnerLinkEntity>(b =>
        {
            b.ToTable(IntegrationDbProperties.DbTablePrefix + "PartnerLinks", IntegrationDbProperties.DbSchema);
            b.ConfigureByConvention();
        });

        builder.Entity<IncomingMessageEntity>(b =>
        {
            b.ToTable(IntegrationDbProperties.DbTablePrefix + "IncomingMessages", IntegrationDbProperties.DbSchema);
            b.ConfigureByConvention();
        });
    }
}
