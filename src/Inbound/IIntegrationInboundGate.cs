/*
 * Per-tenant switch, asked asynchronously, for whether inbound side effects run.
 */
using System;
using System.Threading.Tasks;

namespace Melteria.Integration.Inbound;

/// <summary>The integration inbound side-effect master switch.</summary>
public interface IIntegrationInboundGate
{
    Task<bool> IsEnabledAsync(Guid? tenantId);
}
