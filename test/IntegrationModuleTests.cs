/*
 * Checks that starting the example's module resolves the outbox and the partner link store to
 * their concrete classes and also provides a repository for inbound messages.
 */
using System;
using Melteria.Integration.Inbound;
using Melteria.Integration.Outbox;
using Melteria.Integration.PartnerLinks;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Melteria.Integration.Tests;

public class IntegrationModuleTests : IClassFixture<IntegrationTestApp>
{
    private readonly IntegrationTestApp _app;

    public IntegrationModuleTests(IntegrationTestApp app) => _app = app;

    [Fact]
    public void Module_start_resolves_the_services()
    {
        Assert.IsType<IntegrationOutbox>(_app.Get<IIntegrationOutbox>());
        Assert.IsType<PartnerLinkStore>(_app.Get<IPartnerLinkStore>());
        Assert.NotNull(_app.Get<IRepository<IncomingMessageEntity, Guid>>());
    }
}
