/*
 * Contract for handing a worker its due inbound messages, taking the same time and worker name
 * that IncomingMessageEntity.Claim records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melteria.Integration.Inbound;

/// <summary>
/// Claims due inbound messages for a background worker.
/// </summary>
public interface IIncomingMessageClaimer
{
    Task<List<IncomingMessageEntity>> ClaimAsync(DateTime now, string lockedBy);
}
